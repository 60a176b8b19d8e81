/*
 * Holds IPv6 settings for XML serialization and binding. The address and gateway travel as strings
 * in the IPv6Address and IPv6Gateway elements, while the parsed IPAddress objects and the error
 * flags are ignored by the serializer and rebuilt inside the string setters. Parsing happens only
 * when a string changes, and it reads the DHCP value at that moment, so DHCP should be set before
 * the strings; changing DHCP later does not re-evaluate the error flags. The constructor starts
 * DHCP from Default.
 */
using System;
using System.Net;
using System.Xml.Serialization;

using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    public class LinuxConfigurationIPv6Class : PropertyChangedBase
    {
        #region Fields

        private Boolean _dhcp;
        private String _ipAddressAsString;
        private Boolean _ipAddressHasError;
        private Byte _subnetPrefixLength;
        private String _gatewayAsString;
        private Boolean _gatewayHasError;

        #endregion

        #region Properties

        public Boolean DHCP
        {
            get => _dhcp;
            set => Set(ref _dhcp, value);
        }

        /// <summary>
        /// Updated only when the string setter reports no error, so a failed parse with DHCP off
        /// keeps the previous address.
        /// </summary>
        [XmlIgnore] public IPAddress IPAddress { get; private set; }

        [XmlElement("IPv6Address")]
        public String IPAddressAsString
        {
            get => _ipAddressAsString;
            set
            {
                if (Set(ref _ipAddressAsString, value))
                {
                    IPAddress tmpIp = null;

                    // A missing or unparseable string counts as an error only while DHCP is off.
                    // For example, with DHCP on, "abc" fails TryParse, the flag becomes true and
                    // false, which is false, and IPAddress is set to the still-null tmpIp.
                    IPAddressHasError =
                        (_ipAddressAsString == null || !IPAddress.TryParse(_ipAddressAsString, out tmpIp)) &&
                        !_dhcp;

                    if (!IPAddressHasError)
                    {
                        IPAddress = tmpIp;
                    }
                }
            }
        }

        [XmlIgnore]
        public Boolean IPAddressHasError
        {
            get => _ipAddressHasError;
            private set => Set(ref _ipAddressHasError, value);
        }

        /// <summary>
        /// Stored as a byte, so null becomes 0 and the getter never returns null.
        /// </summary>
        public Byte? SubnetPrefixLength
        {
            get => _subnetPrefixLength;
            set => Set(ref _subnetPrefixLength, value ?? 0);
        }

        [XmlIgnore] public IPAddress Gateway { get; private set; }

        [XmlElement("IPv6Gateway")]
        public String GatewayAsString
        {
            get => _gatewayAsString;

            set
            {
                if (Set(ref _gatewayAsString, value))
                {
                    IPAddress tmpIp = null;

                    // Follows the same rule as the address: an error requires a bad or missing
                    // string while DHCP is off.
                    GatewayHasError =
                        (_gatewayAsString == null || !IPAddress.TryParse(_gatewayAsString, out tmpIp)) &&
                        !_dhcp;

                    if (!GatewayHasError)
                    {
                        // With DHCP on and an unparseable string, this assigns null.
                        Gateway = tmpIp;
                    }
                }
            }
        }

        [XmlIgnore]
        public Boolean GatewayHasError
        {
            get => _gatewayHasError;
            private set => Set(ref _gatewayHasError, value);
        }
        #endregion

        #region Constructor

        public LinuxConfigurationIPv6Class()
        {
            // Assigned through the property, so the initial value follows the same notifying path
            // as later changes.
            DHCP = Default.DHCP;
        }

        #endregion

        #region Default Values

        /// <summary>
        /// Holds the starting value that the constructor copies into DHCP.
        /// </summary>
        internal static class Default
        {
            // ReSharper disable once RedundantDefaultMemberInitializer
            public static Boolean DHCP = false;
        }
        #endregion
    }
}
