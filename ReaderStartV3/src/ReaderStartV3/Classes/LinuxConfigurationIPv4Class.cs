/*
 * Holds static IPv4 settings both as text, which is what XML serialization stores, and as parsed
 * IPAddress values with per-field error flags for the UI. Setting an address string parses it.
 * When the text is valid or DHCP is on, the parsed value is replaced; otherwise only the error
 * flag is raised. The constructor loads the defaults and sets DHCP first.
 */
using System.Net;
using System.Xml.Serialization;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    public class LinuxConfigurationIPv4Class : PropertyChangedBase
    {
        private bool _dhcp;

        private string _ipAddressAsString;

        private bool _ipAddressHasError;

        private string _subnetMaskAsString;

        private bool _subnetMaskHasError;

        private string _gatewayAsString;

        private bool _gatewayHasError;

        public bool DHCP
        {
            get => _dhcp;
            set => Set(ref _dhcp, value);
        }

        [XmlIgnore]
        public IPAddress IPAddress { get; private set; }

        [XmlElement("IPv4Address")]
        public string IPAddressAsString
        {
            get => _ipAddressAsString;
            set
            {
                // Set returns false for an unchanged string, so assigning the same text again
                // neither revalidates nor notifies.
                if (Set(ref _ipAddressAsString, value))
                {
                    IPAddress iPAddress = null;
                    IPAddressHasError = ((_ipAddressAsString == null) || (!IPAddress.TryParse(_ipAddressAsString, out iPAddress))) && !_dhcp;
                    if (!IPAddressHasError)
                        IPAddress = iPAddress;
                }
            }
        }

        [XmlIgnore]
        public bool IPAddressHasError
        {
            get => _ipAddressHasError;
            private set => Set(ref _ipAddressHasError, value);
        }

        [XmlIgnore]
        public IPAddress SubnetMask { get; private set; }

        [XmlElement("SubnetMask")]
        public string SubnetMaskAsString
        {
            get => _subnetMaskAsString;
            set
            {
                if (Set(ref _subnetMaskAsString, value))
                {
                    IPAddress iPAddress = null;
                    SubnetMaskHasError = ((_subnetMaskAsString == null) || (!IPAddress.TryParse(_subnetMaskAsString, out iPAddress))) && !_dhcp;
                    if (!SubnetMaskHasError)
                        SubnetMask = iPAddress;
                }
            }
        }

        [XmlIgnore]
        public bool SubnetMaskHasError
        {
            get => _subnetMaskHasError;
            private set => Set(ref _subnetMaskHasError, value);
        }

        [XmlIgnore]
        public IPAddress Gateway { get; private set; }

        [XmlElement("Gateway")]
        public string GatewayAsString
        {
            get => _gatewayAsString;
            set
            {
                if (Set(ref _gatewayAsString, value))
                {
                    IPAddress iPAddress = null;
                    GatewayHasError = ((_gatewayAsString == null) || (!IPAddress.TryParse(_gatewayAsString, out iPAddress))) && !_dhcp;
                    if (!GatewayHasError)
                        Gateway = iPAddress;
                }
            }
        }

        [XmlIgnore]
        public bool GatewayHasError
        {
            get => _gatewayHasError;
            private set => Set(ref _gatewayHasError, value);
        }

        public LinuxConfigurationIPv4Class()
        {
            // DHCP goes first because the string setters read it, and the explicit parsed
            // assignments that follow reuse the shared default instances.
            DHCP = Default.DHCP;
            IPAddressAsString = Default.IPAddress.ToString();
            IPAddress = Default.IPAddress;
            SubnetMaskAsString = Default.SubnetMask.ToString();
            SubnetMask = Default.SubnetMask;
            GatewayAsString = Default.Gateway.ToString();
            Gateway = Default.Gateway;
        }

        internal static class Default
        {
            public static bool DHCP = false;
            public static readonly IPAddress IPAddress = new IPAddress(new byte[] { 192, 168, 0, 1 });
            public static readonly IPAddress SubnetMask = new IPAddress(new byte[] { 255, 255, 255, 0 });
            public static readonly IPAddress Gateway = new IPAddress(new byte[] { 0, 0, 0, 0 });
        }
    }
}
