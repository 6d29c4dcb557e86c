/*
 * The tests act as the browser by calling Program.Main. "register" and "unregister" check the
 * registry entries that registration writes and removes. A page address checks that the address
 * reaches a downloader process, which is expected to print each address it gets on a line of its
 * own. xUnit builds a new instance for each test and disposes it afterwards, so Dispose closes any
 * window titled "FLV Blaster" that a test left open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using Xunit;

// One class, so that the tests, which share the registry and the downloader's window, run in turn.
// Each goes through the example, which does the browser's part.
public class AddonTests : IDisposable
{
    static readonly string Folder = Path.GetDirectoryName(typeof(AddonTests).Assembly.Location);
    static readonly string Downloader = Path.Combine(Folder, "downloader");
    const string MenuKey = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\MenuExt\Download with FLV Blaster";
    /// <summary>
    /// The test expects the add-on to register its helper under this GUID in HKEY_LOCAL_MACHINE.
    /// </summary>
    const string HelperKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\{807ca0aa-7cb3-4f03-bd61-076f618cc82d}";

    [DllImport("user32.dll")] static extern IntPtr FindWindow(string className, string title);
    [DllImport("user32.dll")] static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    /// <summary>
    /// dup and dup2 let the third test swap standard output (descriptor 1) at the OS level, so a
    /// started child process inherits the swap.
    /// </summary>
    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int fd2);

    public void Dispose()
    {
        SendMessage(FindWindow(null, "FLV Blaster"), 0x10, IntPtr.Zero, IntPtr.Zero); // WM_CLOSE
    }

    [Fact]
    public void RegisterWritesTheMenuEntryAndTheHelperAndUnregisterRemovesThem()
    {
        Program.Main(new[] { "register" });
        Assert.Equal(Path.Combine(Folder, "script.htm"), Registry.GetValue(MenuKey, "", null));
        // A DWORD value comes back as a boxed int, so it equals 1, the value of CONTEXT_DEFAULT.
        Assert.Equal(1, Registry.GetValue(MenuKey, "Contexts", null));
        Assert.NotNull(Registry.LocalMachine.OpenSubKey(HelperKey));
        Program.Main(new[] { "unregister" });
        // Registry.GetValue gives null once the key itself is gone, not only the value.
        Assert.Null(Registry.GetValue(MenuKey, "", null));
        Assert.Null(Registry.LocalMachine.OpenSubKey(HelperKey));
    }

    [Fact]
    public void PickingTheEntrySendsEachPageToTheOpenDownloader()
    {
        Program.Main(new[] { "register" });
        // Output is redirected so that ReadToEnd can collect everything the downloader printed
        // after it exits.
        Process downloader = Process.Start(new ProcessStartInfo(Downloader)
            { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 });
        // Waits at most 100 × 50 ms = 5 s for the window, then goes on even if it never appeared.
        for (int i = 0; i < 100 && FindWindow(null, "FLV Blaster") == IntPtr.Zero; i++)
            System.Threading.Thread.Sleep(50);
        Program.Main(new[] { "http://example.com/watch?v=1" });
        // The non-ASCII path checks that the address arrives unchanged, decoded as UTF-8.
        Program.Main(new[] { "http://example.com/vidéo/日本" });
        // Closing the window here lets the downloader exit, so ReadToEnd returns. xUnit's later
        // Dispose then finds no such window.
        Dispose();
        Assert.Equal("http://example.com/watch?v=1\nhttp://example.com/vidéo/日本\n", downloader.StandardOutput.ReadToEnd());
    }

    [Fact]
    public void PickingTheEntryStartsTheDownloaderNamedInTheSettings()
    {
        Program.Main(new[] { "register" });
        string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), output = Path.Combine(home, "output");
        Directory.CreateDirectory(Path.Combine(home, "FLV Blaster"));
        // The settings name this test's downloader as the program to start.
        File.WriteAllText(Path.Combine(home, "FLV Blaster", "Config.bin"), "Language=en;ApplicationFullPath=" + Downloader + ";Version=2;");
        // Set for this process and inherited by anything it starts.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
        // The started downloader inherits this process's standard output: a file, for the call.
        using (FileStream file = new FileStream(output, FileMode.Create))
        {
            // Keeps a copy of the real descriptor 1 so it can be restored after the call.
            int saved = dup(1);
            // On Unix the handle is the file descriptor, which dup2 puts in place of descriptor 1.
            dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
            Program.Main(new[] { "http://example.com/watch?v=2" });
            dup2(saved, 1);
        }
        Dispose();
        Assert.Equal("http://example.com/watch?v=2\n", File.ReadAllText(output));
    }
}
