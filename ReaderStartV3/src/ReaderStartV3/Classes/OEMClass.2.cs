using System;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Branding values and feature switches, all static. The class is abstract and the constructor
    /// is protected, so it is only used for its static members.
    /// </summary>
    public abstract class OEMClass
    {
        #region Constructors

        protected OEMClass() { }

        #endregion Constructors

        #region Properties

        // CI
        public static string OEMCompany { get; } = "BRILAVEL Solutions GmbH";
        /// <summary>
        /// The Uri is parsed when the class initializes, so an invalid string fails the first time
        /// any member of this class is accessed.
        /// </summary>
        public static Uri OEMURL { get; } = new Uri("https://www.brilavel-solutions.example");
        public static string OEMCopyright { get; } = "© BRILAVEL Solutions GmbH";
        // CI

        // Properties

        // MainWindow
        public static bool ShowMainWindow_MenuItemFTP { get; } = true;
        public static bool ShowMainWindow_MenuItemCheckForUpdates { get; } = false;
        // MainWindow

        // MainView

        // TabAuthenticate
        public static bool ShowTabAuthenticate { get; } = true;
        // Tab Authenticate

        // Tab RSSI/LED-Bar
        public static bool ShowTabRSSILEDBar { get; } = true;
        // Tab RSSI/LED-Bar

        // Tab KRAI
        public static bool ShowTabKRAI { get; } = true;
        // Tab KRAI

        // Tab HSM
        public static bool ShowTabHSM { get; } = true;
        // Tab HSM

        // MainView

        // Properties

        #endregion Properties
    }
}
