using System;
using System.IO;

namespace ReaderStartV3.Globals
{
    /// <summary>
    /// Fixed names and paths of the program.
    /// </summary>
    public static class GlobalStrings
    {
        public static class Paths
        {
            /// <summary>
            /// The user's writable folder of the program; it is created on first use.
            /// </summary>
            public static string Root { get; } = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ReaderStart v4")).FullName;

            /// <summary>
            /// The settings file in Root.
            /// </summary>
            public static string ApplicationSettings { get; } = Path.Combine(Root, "ApplicationSettings.xml");
        }
    }
}
