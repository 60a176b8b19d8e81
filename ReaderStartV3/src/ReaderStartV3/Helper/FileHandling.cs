/*
 * Wraps System.IO file operations so that each public method catches any exception and returns it
 * instead of throwing, with null meaning success. CreateFile is the shared first step: every write
 * method, and ExecuteFile when asked, calls it to make sure the parent directory and the file
 * exist, and stops when it returns an exception. ExecuteFile then opens the file either in Notepad
 * or with the shell's associated program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace ReaderStartV3.Helper
{
    static class FileHandling
    {
        public static Exception CreateFile(string file, bool createNewIfExists = false)
        {
            Exception result = null;
            try
            {
                // The non-short-circuit & evaluates File.Exists even when createNewIfExists is
                // false; only when both are true is the old file deleted, so that it is recreated
                // empty below.
                if (File.Exists(file) & createNewIfExists)
                {
                    File.Delete(file);
                }
                // An existing file is left untouched here, so callers keep its content unless they
                // asked for a new one.
                if (!File.Exists(file))
                {
                    string directory = Path.GetDirectoryName(file);
                    // A bare file name such as "log.txt" has an empty directory part, so no
                    // directory is created and the file lands in the current directory.
                    if (!string.IsNullOrWhiteSpace(directory))
                    {
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }
                    }
                    // Closing the returned stream at once releases the handle so the later write
                    // calls can open the file.
                    File.Create(file).Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an invalid or null path, is handed back to the caller
                // rather than thrown.
                result = ex;
            }
            return result;
        }

        public static Exception ExecuteFile(string file, bool createIfNotExists = false, bool openInEditor = false)
        {
            Exception result = null;
            try
            {
                if (createIfNotExists)
                {
                    // Passes createNewIfExists as false, so an existing file is opened as is; a
                    // failure here skips the launch and is returned.
                    result = CreateFile(file);
                }
                if (result == null)
                {
                    string notepad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "notepad.exe");
                    // Notepad is used only when it exists under the Windows folder and
                    // openInEditor is true; otherwise the file goes to the shell below.
                    if (File.Exists(notepad) & openInEditor)
                    {
                        Process.Start(notepad, file);
                    }
                    else
                    {
                        Process cmdLine = new Process();
                        cmdLine.StartInfo.FileName = file;
                        // UseShellExecute lets Windows start whatever program is associated with
                        // the file's extension.
                        cmdLine.StartInfo.UseShellExecute = true;
                        cmdLine.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex;
            }
            return result;
        }

        public static Exception AppendText(string file, string text)
        {
            Exception result;
            try
            {
                result = CreateFile(file);
                if (result == null)
                {
                    // Text is added after any current content, encoded as UTF-8.
                    File.AppendAllText(file, text, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                result = ex;
            }
            return result;
        }

        public static Exception WriteAllText(string file, string text)
        {
            Exception result;
            try
            {
                result = CreateFile(file);
                if (result == null)
                {
                    // Replaces any existing content, so the CreateFile call above matters mainly
                    // for creating a missing directory.
                    File.WriteAllText(file, text, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                result = ex;
            }
            return result;
        }

        public static Exception WriteAllLines(string file, IEnumerable<string> lines)
        {
            Exception result;
            try
            {
                result = CreateFile(file);
                if (result == null)
                {
                    // Called without an encoding argument, unlike AppendText and WriteAllText.
                    File.WriteAllLines(file, lines);
                }
            }
            catch (Exception ex)
            {
                result = ex;
            }
            return result;
        }

        public static Exception WriteAllBytes(string file, byte[] data)
        {
            Exception result;
            try
            {
                result = CreateFile(file);
                if (result == null)
                {
                    File.WriteAllBytes(file, data);
                }
            }
            catch (Exception ex)
            {
                result = ex;
            }
            return result;
        }

        public static Exception DeleteFile(string file)
        {
            Exception result = null;
            try
            {
                if (File.Exists(file))
                {
                    // A file that is already missing counts as success and returns null.
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                result = ex;
            }
            return result;
        }
    }
}
