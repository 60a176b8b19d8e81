/*
 * Exposes the name, product, and version of the process's entry assembly, along with the folder
 * that holds the assembly containing this class. Both assemblies are captured once, when the class
 * is first used.
 */
using System.IO;
using System.Reflection;

namespace ReaderStartV3.Classes
{
    public static class AssemblyInformationClass
    {
        private static readonly Assembly _entryAssembly = Assembly.GetEntryAssembly();
        private static readonly Assembly _executingAssembly = Assembly.GetExecutingAssembly();

        public static string Name
        {
            get { return _entryAssembly.GetName(true).Name; }
        }
        public static string Product
        {
            get
            {
                object[] attributes = _entryAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                // Returns an empty string when the assembly declares no product attribute.
                return attributes.Length == 0 ? string.Empty : ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }
        public static string Version => _entryAssembly.GetName().Version.ToString();
        /// <summary>
        /// Gives the directory rather than the file path, taken from the executing assembly, which
        /// can differ from the entry assembly.
        /// </summary>
        public static string Location => Path.GetDirectoryName(_executingAssembly.Location);
    }
}
