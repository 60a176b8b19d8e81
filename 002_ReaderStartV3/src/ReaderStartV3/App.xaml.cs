using System.Text;
using System.Windows;
using System.Xml;

namespace ReaderStartV3
{
    public partial class App : Application
    {
        /// <summary>
        /// XML sent to the reader: UTF-8 without byte order mark, not indented.
        /// </summary>
        public static XmlWriterSettings XmlWriterSettingsReader { get; } = new XmlWriterSettings { Async = true, Encoding = new UTF8Encoding(false) };

        /// <summary>
        /// XML files of the user: indented.
        /// </summary>
        public static XmlWriterSettings XmlWriterSettingsUser { get; } = new XmlWriterSettings { Async = true, Indent = true };
    }
}
