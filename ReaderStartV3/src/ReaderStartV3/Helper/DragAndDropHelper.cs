using System.IO;
using System.Windows;

namespace ReaderStartV3.Helper
{
    internal static class DragAndDropHelper
    {
        /// <summary>
        /// Returns the path only when exactly one existing file is dropped; several files, a
        /// folder, or a non-file drop all give null.
        /// </summary>
        internal static string GetSingleFilePath(DragEventArgs args)
        {
            string filePath = null;

            // Check for files in the hovering data object.
            if (args.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                var fileNames = args.Data.GetData(DataFormats.FileDrop, true) as string[];
                // A dropped folder also yields one entry, but File.Exists rejects it below.
                if (fileNames != null && fileNames.Length == 1) // operates on any single file    
                {
                    // At this point we know there is a single file.
                    if (File.Exists(fileNames[0]))
                    {
                        filePath = fileNames[0];
                    }
                }
            }

            return filePath;
        }
    }
}
