/*
 * View model for the About dialog, exported for MEF with a non-shared creation policy. Each
 * request therefore builds a new instance, with the OEM settings injected through the private
 * importing constructor. It gives the view static, read-only text: the application's assembly
 * version, the reader library version, the build date of the assembly file, and name/license-text
 * pairs for bundled components. CloseDialog closes the dialog.
 */
using ReaderStartV3.Caliburn;
using ReaderStartV3.OEM;
using ReaderStartV3.Properties;
using System;
using System.Reflection;
using System.Windows;
using System.ComponentModel.Composition;
using ToolsLibrary;
using RRU4DotNet;

namespace ReaderStartV3.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(WindowAboutViewModel))]
    internal class WindowAboutViewModel : DialogViewModel
    {
        #region Construction
        [ImportingConstructor]
        private WindowAboutViewModel(OEMSettings oemSettings)
        {
            OEMSettings = oemSettings;
        }
        #endregion

        #region Properties
        /// <summary>
        /// OEM settings
        /// </summary>
        public OEMSettings OEMSettings { get; }

        private static readonly Assembly _assembly = Assembly.GetExecutingAssembly();

        public static string AssemblyVersionAsString => _assembly.GetName().Version is var version ? string.Format($"{version.Major}.{version.Minor}.{version.Build}") : "?.?.?";

        /// <summary>
        /// The reader library is asked for its version each time this property is read. A non-blank
        /// note is appended after a dash: 3, 1, 7 with note "rc" gives "3.1.7-rc", while a null
        /// note gives "3.1.7".
        /// </summary>
        public static string DLLVersionAsString
        {
            get
            {
                ushort major = 0, minor = 0, sub = 0;
                string note = null;
                CRRU4.GetLibraryVersionEx(ref major, ref minor, ref sub, ref note);
                if (!string.IsNullOrWhiteSpace(note))
                {
                    note = $"-{note}";
                }
                return string.Format("{0}.{1}.{2}{3}", major, minor, sub, note);
            }
        }

        /// <summary>
        /// This is read once when the type is initialized, from the linker timestamp of the file at
        /// the assembly's location, and formatted with the resource culture.
        /// </summary>
        private static readonly DateTime _buildDate = Tools.RetrieveLinkerTimestamp(_assembly.Location);
        public static string AssemblyBuildDateAsString => _buildDate.ToString(Resources.Culture);

        public static Tuple<string, string> LicenseInnoSetup { get; } =
            new Tuple<string, string>("Inno Setup", Resources.fileLicenseInnoSetup);
        public static Tuple<string, string> LicenseCaliburnMicro { get; } =
            new Tuple<string, string>("Caliburn.Micro", Resources.fileLicenseCaliburnMicro);
        public static Tuple<string, string> LicenseControlzEx { get; } =
            new Tuple<string, string>("ControlzEx", Resources.fileLicenseControlzEx);
        public static Tuple<string, string> LicenseMahAppsMetro { get; } =
            new Tuple<string, string>("MahApps.Metro", Resources.fileLicenseMahAppsMetro);
        public static Tuple<string, string> LicenseMahAppsMetroIconPacks { get; } =
            new Tuple<string, string>("MahApps.Metro.IconPacks", Resources.fileLicenseMahAppsMetroIconPacks);
        public static Tuple<string, string> LicenseNLog { get; } =
            new Tuple<string, string>("NLog", Resources.fileLicenseNLog);

        #endregion

        #region Commands

        public void CloseDialog()
        {
            TryClose();
        }
        #endregion
    }
}
