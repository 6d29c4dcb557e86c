/*
 * Registers a COM-visible SpicIE browser host and hands a page URL to a separate desktop window
 * titled "FLV Blaster". DownloadWithFLVBlaster looks for that window, and if it is missing, reads
 * the program path through LoadConfigurations, launches it and polls until the window appears. It
 * then brings the window to the front and sends the URL in a WM_COPYDATA message, freeing the
 * unmanaged buffers once the blocking send returns. Registration and unregistration both build
 * their control list through RunOnceCOMRegistration, so both cover the same single context menu.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SpicIE;

namespace FLVBlaster
{
    [Guid(PLUGIN_GUID), ComVisible(true),
     ProgId(PLUGIN_PROGID), ClassInterface(ClassInterfaceType.AutoDual)]
    public class FLVBlasterIEAddon : SpicIE.Host
    {
        public const string PLUGIN_GUID             = "807ca0aa-7cb3-4f03-bd61-076f618cc82d";
        public const string PLUGIN_PROGID           = "FLVBlasterIEAddon";
        /// <summary>
        /// Static, so each new host instance overwrites it and it refers to the most recently
        /// constructed one.
        /// </summary>
        public static FLVBlasterIEAddon HostInstance = null;

        #region API Definitions
            [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = false)]
            static extern IntPtr FindWindow(string strClassName, string strWindowName);

            [DllImport("user32.dll")]
            static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

            [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
            static extern IntPtr
            ShellExecute(IntPtr hWnd,
                                string lpOperation,
                                string lpFile,
                                string lpParameters,
                                string lpDirectory,
                                int nShowCmd);

            [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("User32.dll", EntryPoint = "SetForegroundWindow")]
            private static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("User32.dll", EntryPoint = "GetWindowThreadProcessId")]
            private static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

            [DllImport("user32.dll", EntryPoint = "AttachThreadInput")]
            private static extern IntPtr AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, int fAttach);

            // API Variables
            public struct COPYDATASTRUCT
            {
                public IntPtr dwData;
                public int cbData;
                public IntPtr lpData;
            }

            static uint WM_COPYDATA = 0x0000004A;
        #endregion

        #region Class Definitions

            /// <summary>
            /// Set only by LoadConfigurations and read only as the file ShellExecute opens, so it
            /// is meaningful only after that call returns true.
            /// </summary>
            string m_sFLVBlasterPath;

        #endregion

        public FLVBlasterIEAddon()
        {
            HostInstance = this;
        }

        public void DownloadWithFLVBlaster(string sWebpageURL)
        {
            // A null class name matches any window class, so any top-level window with exactly
            // this title is taken.
            IntPtr nhWnd = FindWindow(null, "FLV Blaster");
            if (nhWnd.Equals(IntPtr.Zero)) // start the application first and then download
            {
                if (!LoadConfigurations())
                {
                    MessageBox.Show("Please start FLV Blaster first, then try again");
                    return;
                }
                else
                {
                    // The "open" verb with show command 5 (SW_SHOW) launches the configured
                    // program with no parameters or working directory.
                    IntPtr nret = ShellExecute(IntPtr.Zero, "open", m_sFLVBlasterPath, null, null, 5);
                    // ShellExecute returns a value greater than 32 on success, so 32 or less means
                    // the launch failed.
                    if (nret.ToInt32() <= 32)
                    {
                        MessageBox.Show("FLV Blaster cannot be started.");
                        return;
                    }
                    // Polls every 100 ms for up to 5000 ms. If the window never appears, the user
                    // is told, as when the start fails.
                    int nTimeout = 5000;
                    while (nTimeout > 0)
                    {
                        nhWnd = FindWindow(null, "FLV Blaster");
                        if (!nhWnd.Equals(IntPtr.Zero))
                        {
                            // Waits a further 200 ms after the window appears before going on to
                            // send the URL.
                            System.Threading.Thread.Sleep(200);
                            break;
                        }
                        nTimeout -= 100; // in ms
                        System.Threading.Thread.Sleep(100);
                    }
                    if (nhWnd.Equals(IntPtr.Zero))
                    {
                        MessageBox.Show("FLV Blaster cannot be started.");
                        return;
                    }
                }
            }

COPYDATASTRUCT oCopyDataInfo = new COPYDATASTRUCT();
oCopyDataInfo.dwData = (IntPtr)1; // if the receiver is an Interface object, then assign 1 to dwData
// Example: "ab" becomes "ab\0", 3 chars, so cbData is 3 * 2 + 1 = 7.
sWebpageURL += '\0';
oCopyDataInfo.cbData = sWebpageURL.Length * 2 + 1;
// The Auto variant allocates the string in the platform's wide form, which is why the length above
// is doubled; this buffer must be freed with FreeCoTaskMem.
oCopyDataInfo.lpData = Marshal.StringToCoTaskMemAuto(sWebpageURL);

// The struct is copied into unmanaged memory so its address can travel as the message's lParam.
Int32 nStructureSize = Marshal.SizeOf(oCopyDataInfo);
IntPtr pCopyDataInfo = Marshal.AllocCoTaskMem(nStructureSize);
Marshal.StructureToPtr(oCopyDataInfo, pCopyDataInfo, true);
IntPtr hOldWindow = FLVBlasterIEAddon.GetForegroundWindow();

// Passing IntPtr.Zero for the process id pointer makes the call return only the thread id.
IntPtr idForegroundThread = FLVBlasterIEAddon.GetWindowThreadProcessId(hOldWindow, IntPtr.Zero);
IntPtr idBlasterThread = FLVBlasterIEAddon.GetWindowThreadProcessId(nhWnd, IntPtr.Zero);
// Windows limits which threads may change the foreground window, so the current foreground
// thread's input is joined to the downloader's before SetForegroundWindow and detached right
// after.
FLVBlasterIEAddon.AttachThreadInput(idForegroundThread, idBlasterThread, 1);
FLVBlasterIEAddon.SetForegroundWindow(nhWnd);
FLVBlasterIEAddon.AttachThreadInput(idForegroundThread, idBlasterThread, 0);

// SendMessage blocks until the receiver handles the message, which keeps both buffers valid for
// it; wParam carries the window that was in front before the switch.
SendMessage(nhWnd, FLVBlasterIEAddon.WM_COPYDATA, hOldWindow, pCopyDataInfo);

// Both buffers are freed, the string first and then the struct that pointed to it.
Marshal.FreeCoTaskMem(oCopyDataInfo.lpData);
Marshal.FreeCoTaskMem(pCopyDataInfo);
        }

        /// <summary>
        /// Reads the downloader path from Config.bin under the roaming AppData "FLV Blaster"
        /// folder. Returns false when the folder, the file or the path in it is missing.
        /// </summary>
        bool LoadConfigurations()
        {
            // Roaming per-user application data folder, with the "FLV Blaster" subfolder added
            // below.
            string sConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            sConfigPath = sConfigPath + "\\" + "FLV Blaster";
            DirectoryInfo directoryInfo = new DirectoryInfo(sConfigPath);
            if (!directoryInfo.Exists)
                return false;
            else
            {
                sConfigPath = sConfigPath + "\\" + "Config.bin";
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(sConfigPath);
                if (!fileInfo.Exists)
                    return false;
                else
                {
                    // Example: "ApplicationFullPath=C:\App\a.exe;" gives nStartPos just past the
                    // 20-character key and nEndPos at the ";", so the path is "C:\App\a.exe"; only
                    // the first occurrence of the key counts.
                    string sContent = System.IO.File.ReadAllText(sConfigPath);
                    string sPathKey = "ApplicationFullPath=";
                    // The path is the text between "ApplicationFullPath=" and the next ";". Without
                    // the key or the ";" there is no path.
                    if (sContent.IndexOf(sPathKey) < 0)
                        return false;
                    int nStartPos = sContent.IndexOf(sPathKey) + sPathKey.Length;
                    int nEndPos = sContent.IndexOf(";", nStartPos);
                    if (nEndPos < 0)
                        return false;
                    m_sFLVBlasterPath = sContent.Substring(nStartPos, nEndPos - nStartPos);
                }
                return true;
            }
        }

        /// <summary>
        /// Each call builds a fresh list holding one new context-menu instance, so registration and
        /// unregistration pass equivalent lists to the host.
        /// </summary>
        internal static List<SpicIE.Controls.IControlBase> RunOnceCOMRegistration()
        {
            // Enable trace message for debugging
            Host.TraceSink.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                  0,
                                  "RunOnceRegisterCOMControls");

            List<SpicIE.Controls.IControlBase> controlList = new List<SpicIE.Controls.IControlBase>();

            controlList.Add(new ContextMenus.FLVBlasterContextMenu());

            return controlList;
        }

        #region Public COM Registration/Unregistration Methods
        /// <summary>
        /// Called by COM registration of the assembly: the host's GUID and ProgID are registered
        /// first, then its controls.
        /// </summary>
        [ComRegisterFunction]
        internal static void RegisterControls(Type typeToRegister)
        {
            Host.RegisterHost(typeToRegister, PLUGIN_GUID, PLUGIN_PROGID);
            Host.RegisterControls(RunOnceCOMRegistration());
        }

        /// <summary>
        /// Mirrors RegisterControls, removing the host entry and then the same control list.
        /// </summary>
        [ComUnregisterFunction]
        internal static void UnregisterControls(Type typeToRegister)
        {
            Host.UnregisterHost(typeToRegister, PLUGIN_GUID);
            Host.UnregisterControls(RunOnceCOMRegistration());
        }
        #endregion
    }
}
