using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Caliburn.Micro;
using RRU4DotNet;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// One reader found by the SDK's search, as the search flyout lists it. A reader found on two
    /// interfaces of this computer gives two entries. The highlight and factory-default actions are
    /// the flyout's; they act on the flyout's selected reader.
    /// </summary>
    public class SearchForReaderClass : PropertyChangedBase
    {
        private readonly Action _highlightRRU;
        private readonly Action _unhighlightRRU;
        private readonly Func<Task> _loadFactoryDefaultsOnReaderWithIPAddress;
        private bool _highlight;
        private bool _newReader;

        public SearchForReaderClass(tFoundReaderIP foundReaderIP, Action highlightRRU, Action unhighlightRRU, Func<Task> loadFactoryDefaultsOnReaderWithIPAddress)
        {
            _highlightRRU = highlightRRU;
            _unhighlightRRU = unhighlightRRU;
            _loadFactoryDefaultsOnReaderWithIPAddress = loadFactoryDefaultsOnReaderWithIPAddress;

            MACAddress = foundReaderIP.rgubMACAddress;
            // Same form as ReaderWithoutIPAddressClass, e.g. "00:1A:2B:3C:4D:5E"; the highlighted
            // readers are stored in the settings in this form.
            MACAddressAsString = MACAddress is null ? string.Empty : string.Join(":", MACAddress.Select(c => c.ToString("X2")));
            IPAddrAsString = AddressAsString(foundReaderIP.rgubIPAddr);
            IPv6Addr1AsString = AddressAsString(foundReaderIP.rgubIPv6Addr1);
            IPv6Addr2AsString = AddressAsString(foundReaderIP.rgubIPv6Addr2);
            Connectable = foundReaderIP.enConnectable;
            IPv6Connectable_1 = foundReaderIP.enIPv6Connectable1;
            IPv6Connectable_2 = foundReaderIP.enIPv6Connectable2;
            Hostname = foundReaderIP.sHostname ?? string.Empty;
            SerialNumber = foundReaderIP.sSerialNumber ?? string.Empty;
            Interface = foundReaderIP.sInterface ?? string.Empty;
        }

        /// <summary>
        /// An address the reader does not have (missing, wrong length or all zero) gives an empty
        /// string, which the flyout treats as no address.
        /// </summary>
        private static string AddressAsString(byte[] address)
        {
            return address is { Length: 4 or 16 } && address.Any(c => c != 0) ? new IPAddress(address).ToString() : string.Empty;
        }

        public byte[] MACAddress { get; }
        public string MACAddressAsString { get; }
        public string IPAddrAsString { get; }
        public string IPv6Addr1AsString { get; }
        public string IPv6Addr2AsString { get; }
        public tConnectable Connectable { get; }
        public tConnectable IPv6Connectable_1 { get; }
        public tConnectable IPv6Connectable_2 { get; }
        public string Hostname { get; }
        public string SerialNumber { get; }

        /// <summary>
        /// The network interface of this computer on which the reader answered.
        /// </summary>
        public string Interface { get; }

        public bool Highlight
        {
            get => _highlight;
            set => Set(ref _highlight, value);
        }

        /// <summary>
        /// Set when the reader was not in the previous search's list.
        /// </summary>
        public bool NewReader
        {
            get => _newReader;
            set => Set(ref _newReader, value);
        }

        public void HighlightRRU() => _highlightRRU?.Invoke();

        public void UnhighlightRRU() => _unhighlightRRU?.Invoke();

        /// <summary>
        /// Fire-and-forget, like ReaderWithoutIPAddressClass.LoadFactoryDefaultsOnReaderWithoutIPAddress.
        /// </summary>
        public async void LoadFactoryDefaultsOnReaderWithIPAddress()
        {
            if (_loadFactoryDefaultsOnReaderWithIPAddress is not null)
            {
                await _loadFactoryDefaultsOnReaderWithIPAddress();
            }
        }
    }
}
