/*
 * Holds one reader search result (name, IP address text and a direct-connect flag) as public
 * writable fields.
 */
namespace ReaderStartV3.Classes
{
    public class SearchForReaderResultClass
    {
        public string Name;
        public string IPAddress;
        public bool DirectConnect;

        /// <summary>
        /// Takes the IP address before the name, the reverse of the field order.
        /// </summary>
        public SearchForReaderResultClass(string ipAddress, string name, bool directConnect)
        {
            Name = name;
            IPAddress = ipAddress;
            DirectConnect = directConnect;
        }
    }
}
