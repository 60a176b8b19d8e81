/*
 * Derives from the empty OEMClass and exposes one read-only static flag that is always true.
 */
using ReaderStartV3.Classes;

namespace ReaderStartV3.OEM
{
    public class OEMSettings : OEMClass
    {
        public OEMSettings() : base()
        {
        }

        public static bool ShowMainWindow_MenuItemCheckForUpdates { get; } = true;
    }
}
