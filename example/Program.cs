// Does Internet Explorer's part for the add-on: registration as regasm does it, and the pick of
// the add-on's right-click menu entry on a page.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using FLVBlaster;
using FLVBlaster.ContextMenus;
using Microsoft.Win32;

public static class Program
{
    const string MenuExt = @"Software\Microsoft\Internet Explorer\MenuExt";

    /// <summary>register | unregister | the address of the page the menu entry is picked on</summary>
    public static int Main(string[] args)
    {
        Assembly addon = typeof(FLVBlasterIEAddon).Assembly;
        if (args[0] == "register" || args[0] == "unregister")
        {
            Type attribute = args[0] == "register" ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
            foreach (Type type in addon.GetTypes())
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (method.IsDefined(attribute))
                        method.Invoke(null, new object[] { type });
            using (RegistryKey menus = Registry.CurrentUser.CreateSubKey(MenuExt))
                foreach (string name in menus.GetSubKeyNames())
                    using (RegistryKey menu = menus.OpenSubKey(name))
                        Console.WriteLine(name + " -> " + menu.GetValue(""));
            return 0;
        }
        string script = (string)Registry.GetValue(@"HKEY_CURRENT_USER\" + MenuExt + @"\" + new FLVBlasterContextMenu().MenuText, "", null);
        if (script == null || !File.Exists(script))
        {
            Console.Error.WriteLine("The add-on's menu entry or its script is missing: run register first.");
            return 1;
        }
        // What script.htm does: creates the add-on by its ProgId and hands it the page's address.
        Type progId = addon.GetTypes().First(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == "FLVBlasterIEAddon");
        progId.GetMethod("DownloadWithFLVBlaster").Invoke(Activator.CreateInstance(progId), new object[] { args[0] });
        return 0;
    }
}
