using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Parses INI text held in memory. Every read rescans from the start, so reads can come in any
    /// order and be repeated.
    /// </summary>
    public class INIParser : IDisposable
    {
        private readonly StreamReader _streamReader;

        public INIParser(byte[] data)
        {
            // If the reader cannot be built, the exception is swallowed and _streamReader stays
            // null, so every read then returns null.
            try
            {
                _streamReader = new StreamReader(new MemoryStream(data));
            }
            catch
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
        }

        public INIParser(string data)
        {
            try
            {
                // ASCII encoding turns any non-ASCII character into '?' before parsing.
                _streamReader = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(data)));
            }
            catch
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Dispose(false) never touches the reader, so finalization releases nothing.
        /// </summary>
        ~INIParser()
        {
            Dispose(false);
        }

        /// <summary>
        /// Reads integer with the specified key from the specified section of the ini-file.
        /// If the specified section or the specified key do not exist, or the value is not an integer, then null is returned
        /// </summary>
        /// <param name="section">Section of the INI-file</param>
        /// <param name="key">Key</param>
        /// <returns></returns>
        public int? ReadInteger(string section, string key)
        {
            int? readValue = null;
            // A missing key, an empty value or non-numeric text all make TryParse fail, which
            // yields null.
            if (int.TryParse(ReadString(section, key), out int result))
            {
                readValue = result;
            }
            return readValue;
        }

        /// <summary>
        /// Reads the string with the specified key from the specified section of the ini-file.
        /// Comments starting with # or ; are removed from the lines before parsing.
        /// If the specified section or the specified key do not exist, then null is returned.
        /// </summary>
        /// <param name="section">section of the INI-file</param>
        /// <param name="key">key</param>
        /// <returns></returns>
        public string ReadString(string section, string key)
        {
            bool sectionFound = false;
            bool keyFound = false;
            string readValue = null; ;

            if (_streamReader != null)
            {
                // Buffered characters must be dropped before rewinding, or the next ReadLine would
                // go on from the old buffer.
                _streamReader.DiscardBufferedData();
                _streamReader.BaseStream.Position = 0;

                //read until the sections are available
                while (!_streamReader.EndOfStream && !keyFound)
                {
                    string currentLine = _streamReader.ReadLine();

                    if (currentLine != null)
                    {
                        // A ';' or '#' anywhere cuts off the rest of the line, so neither can
                        // appear inside a value.
                        int index = currentLine.IndexOfAny(new char[] { ';', '#' });

                        if (index != -1)
                        {
                            currentLine = currentLine.Substring(0, index);
                        }

                        // A section name cannot hold whitespace and is compared case-sensitively.
                        // Only trailing whitespace may follow the closing bracket.
                        Match match = Regex.Match(currentLine, @"^\[(?<section>\S*)\]\s*\t*$");
                        if (match.Groups["section"].Success)
                        {
                            //the section has been found
                            if (section == match.Groups["section"].Value)
                            {
                                sectionFound = true;
                            }
                            else if (sectionFound)
                            {
                                // Reaching the next section ends the search without a value, so a
                                // repeated section with the same name is never read.
                                keyFound = true;
                            }
                        }
                        //we need to look for the key and value pair
                        else if (sectionFound)
                        {
                            // Keys and values cannot hold whitespace, so a line like "a = b c" is
                            // skipped. "a=" matches and returns an empty string.
                            match = Regex.Match(currentLine, @"^(?<key>\S*)\s*=\s*(?<value>\S*)\s*\t*$");

                            if (match.Groups["key"].Success && match.Groups["value"].Success)
                            {
                                // The first matching key wins; later duplicates are ignored.
                                if (key == match.Groups["key"].Value)
                                {
                                    readValue = match.Groups["value"].Value;
                                    keyFound = true;
                                }
                            }
                        }
                    }
                }
            }
            return readValue;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _streamReader?.Dispose();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Members
    }
}
