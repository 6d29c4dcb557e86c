// Stand-in for SpicIE, Microsoft's Internet Explorer add-on framework, which no registry serves:
// only the members the add-on calls, writing the registry entries the browser reads.
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace SpicIE
{
    public class Host
    {
        const string BrowserHelperObjects = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\{";
        const string MenuExt = @"Software\Microsoft\Internet Explorer\MenuExt\";

        public static TraceSource TraceSink = new TraceSource("SpicIE");

        public static void RegisterHost(System.Type type, string guid, string progId)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(BrowserHelperObjects + guid + "}"))
                key.SetValue("", progId);
        }

        public static void UnregisterHost(System.Type type, string guid)
        {
            Registry.LocalMachine.DeleteSubKey(BrowserHelperObjects + guid + "}", false);
        }

        public static void RegisterControls(List<Controls.IControlBase> controls)
        {
            foreach (Controls.ContextMenu menu in controls)
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(MenuExt + menu.MenuText))
                {
                    key.SetValue("", menu.MenuCommand);
                    key.SetValue("Contexts", (int)menu.MenuContext, RegistryValueKind.DWord);
                }
        }

        public static void UnregisterControls(List<Controls.IControlBase> controls)
        {
            foreach (Controls.ContextMenu menu in controls)
                Registry.CurrentUser.DeleteSubKey(MenuExt + menu.MenuText, false);
        }

        /// <summary>Reads an appSettings value from the calling add-on's own .dll.config.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ReadConfigKey(string key)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetCallingAssembly().Location);
            return config.AppSettings.Settings[key].Value;
        }

        /// <summary>The folder the calling add-on's assembly lies in.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetActivePath()
        {
            return Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
        }
    }
}

namespace SpicIE.Controls
{
    public interface IControlBase
    {
    }

    public abstract class ContextMenu : IControlBase
    {
        public enum ContextEnum
        {
            CONTEXT_DEFAULT = 0x1
        }

        public string MenuText { get; set; }
        public string MenuCommand { get; set; }
        public ContextEnum MenuContext { get; set; }
        public abstract string PluginGuid { get; }
        public abstract string PluginProgID { get; }

        protected ContextMenu(string menuText, string menuCommand, ContextEnum menuContext)
        {
            MenuText = menuText;
            MenuCommand = menuCommand;
            MenuContext = menuContext;
        }
    }
}
