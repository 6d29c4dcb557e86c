/*
 * Defines a browser context-menu entry for the SpicIE host. Its caption comes from the
 * "ContextMenuName" config key, its command is script.htm in the add-on's active folder, and it
 * shows in the default context; the constructor sets these through the base call and the
 * properties.
 */
using System.IO;

namespace FLVBlaster.ContextMenus
{
    public class FLVBlasterContextMenu : SpicIE.Controls.ContextMenu
    {
        public override string PluginGuid { get { return "DCE3D4D1-91E3-4E05-B169-CF6660EA30EC"; } }
        public override string PluginProgID { get { return "FLVBlasterIEAddon.FLVBlasterContextMenu"; } }

        public FLVBlasterContextMenu() :
            base(SpicIE.Host.ReadConfigKey("ContextMenuName"),
                 Path.Combine(SpicIE.Host.GetActivePath(), "script.htm"),
                 ContextEnum.CONTEXT_DEFAULT)
        {
            MenuText    = SpicIE.Host.ReadConfigKey("ContextMenuName");
            MenuCommand = Path.Combine(SpicIE.Host.GetActivePath(), "script.htm");
            MenuContext = ContextEnum.CONTEXT_DEFAULT;
        }
    }
}
