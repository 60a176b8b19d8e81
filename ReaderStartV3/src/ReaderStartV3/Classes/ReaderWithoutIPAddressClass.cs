/*
 * Parses a DHCP packet, keeps its header fields and options, and can serialize them back into a
 * packet. The constructor reads the fixed 240-byte header and hands the remaining bytes to
 * ParseOptions. Callers can then change fields, set IPAddressToAssign, call SetOption and call
 * GetDataToSend, which rebuilds the bytes in the same field order. Identity rests on the MAC
 * address text built from CHAddr and HLen, and that text drives Equals, GetHashCode and both
 * operators. DiscoverCount, OfferSent and IPAddressToAssign raise change notifications for
 * binding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;
using ReaderStartV3.Enums;

// ReSharper disable InconsistentNaming

namespace ReaderStartV3.Classes
{
    [SuppressMessage("ReSharper", "NotAccessedField.Local")]
    [SuppressMessage("ReSharper", "CommentTypo")]
    [SuppressMessage("ReSharper", "ParameterOnlyUsedForPreconditionCheck.Local")]
    [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]
    [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
    [SuppressMessage("ReSharper", "UseObjectOrCollectionInitializer")]
    public class ReaderWithoutIPAddressClass : PropertyChangedBase
    {
        #region Properties

        public byte Op { get; set; }
        public byte HType { get; set; }
        public byte HLen { get; set; }
        public byte Hops { get; set; }
        public byte[] XID { get; set; }
        public byte[] Secs { get; set; }
        public byte[] Flags { get; set; }
        public byte[] CIAddr { get; set; }
        public byte[] YIAddr { get; set; }
        public byte[] SIAddr { get; set; }
        public byte[] GIAddr { get; set; }
        public byte[] CHAddr { get; set; }
        public byte[] SName { get; set; }
        public byte[] File { get; set; }
        public byte[] Cookie { get; set; }
        public Dictionary<EnumDHCPOption, byte[]> Options { get; set; }

        #endregion

        #region Private fields

        private byte _discoverCount;
        private bool _offerSent;
        private byte[] _ipAddressToAssign;
        private string _name;
        /// <summary>
        /// Supplied at construction and may be null, in which case
        /// LoadFactoryDefaultsOnReaderWithoutIPAddress does nothing.
        /// </summary>
        private readonly Func<Task> _loadFactoryDefaultsOnReaderWithoutIPAddress;

        #endregion

        public byte DiscoverCount
        {
            get => _discoverCount;
            set => Set(ref _discoverCount, value);
        }

        public string Name
        {
            // Prefers the Hostname option, then FQDN, and caches the first non-empty result in
            // _name; after that, later option changes no longer affect the value. With no options,
            // or with neither option present, it returns an empty string.
            get
            {
                var name = string.Empty;

                if (Options is not null)
                {
                    if (Options.TryGetValue(EnumDHCPOption.Hostname, out var value))
                    {
                        name = Encoding.UTF8.GetString(value);
                    }
                    else if (Options.TryGetValue(EnumDHCPOption.FQDN, out value))
                    {
                        // Remove first three bytes.
                        name = Encoding.UTF8.GetString(value.Skip(3).ToArray());
                    }
                }

                if (string.IsNullOrEmpty(_name))
                {
                    _name = name;
                }

                return _name;
            }
        }

        public byte[] MACAddress => CHAddr;

        public string MACAddressAsString
        {
            get
            {
                var text = string.Empty;

                // Only the first HLen bytes of the 16-byte CHAddr are used. A null CHAddr makes
                // the comparison false and the text empty. For example, HLen 6 gives six uppercase
                // hex pairs such as 00:1A:2B:3C:4D:5E.
                if (CHAddr?.Length >= HLen)
                {
                    text = string.Join(":", CHAddr.Select(c => c.ToString("X2")).ToArray(), 0, HLen);
                }

                return text;
            }
        }

        public string IPAddressToAssignAsString
        {
            get
            {
                var text = string.Empty;

                // IPAddress throws for a null array or for one that is not 4 or 16 bytes long, and
                // those cases yield an empty string.
                try
                {
                    text = new IPAddress(_ipAddressToAssign).ToString();
                }
                catch
                {
                    // ignored
                }

                return text;
            }
        }

        public byte[] IPAddressToAssign
        {
            get => _ipAddressToAssign;
            set
            {
                // Set returns true only on a change, and only then is the dependent string
                // property announced so that bindings refresh it.
                if (Set(ref _ipAddressToAssign, value))
                {
                    NotifyOfPropertyChange(nameof(IPAddressToAssignAsString));
                }
            }
        }

        public bool OfferSent
        {
            get => _offerSent;
            set => Set(ref _offerSent, value);
        }

        public ReaderWithoutIPAddressClass(byte[] data, Func<Task> loadFactoryDefaultsOnReaderWithoutIPAddress)
        {
            _loadFactoryDefaultsOnReaderWithoutIPAddress = loadFactoryDefaultsOnReaderWithoutIPAddress;

            try
            {
                // The 240 bytes are the fixed header: four single bytes, XID 4, Secs 2, Flags 2,
                // four 4-byte addresses, CHAddr 16, SName 64 and File 128 make 236, plus the
                // 4-byte cookie. Shorter or null data leaves every field and Options null, so
                // GetDataToSend then returns null and SetOption does nothing.
                if ((data is not null) && (data.Length >= 240))
                {
                    using var binaryReader = new BinaryReader(new MemoryStream(data, 0, data.Length));

                    Op = binaryReader.ReadByte();
                    HType = binaryReader.ReadByte();
                    HLen = binaryReader.ReadByte();
                    Hops = binaryReader.ReadByte();
                    XID = binaryReader.ReadBytes(4);
                    Secs = binaryReader.ReadBytes(2);
                    Flags = binaryReader.ReadBytes(2);
                    CIAddr = binaryReader.ReadBytes(4);
                    YIAddr = binaryReader.ReadBytes(4);
                    SIAddr = binaryReader.ReadBytes(4);
                    GIAddr = binaryReader.ReadBytes(4);
                    CHAddr = binaryReader.ReadBytes(16);
                    SName = binaryReader.ReadBytes(64);
                    File = binaryReader.ReadBytes(128);
                    Cookie = binaryReader.ReadBytes(4);
                    // Everything after the cookie is the option area, which may be empty.
                    ParseOptions(binaryReader.ReadBytes(data.Length - 240));
                }
            }
            catch
            {
                // Parse failures are swallowed, and any fields read so far are kept; only an
                // attached debugger is alerted.
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
            }
        }

        /// <summary>
        /// Reads each option as a code, a length byte and a value, copying each value into its own
        /// array. A repeated code overwrites the earlier entry. Parsing stops at the End option or
        /// when fewer than three bytes remain. It also stops when a declared length runs past the
        /// data, and the options parsed before that point are kept.
        /// </summary>
        private void ParseOptions(byte[] data)
        {
            Options = new Dictionary<EnumDHCPOption, byte[]>();

            var position = 0;
            var length = data.Length;

            while (length >= 3)
            {
                var option = (EnumDHCPOption)data[position++];
                length--;

                if (option == EnumDHCPOption.EndOption)
                {
                    break;
                }

                // A pad option is a single byte with no length or value.
                if ((byte)option == 0)
                {
                    continue;
                }

                var optionLength = data[position++];
                length--;

                if (length >= optionLength)
                {
                    var item = new byte[optionLength];
                    Array.Copy(data, position, item, 0, optionLength);

                    position += optionLength;
                    length -= optionLength;

                    Options[option] = item;
                }
                else
                {
                    // A truncated option ends the loop here, so its partial bytes are not stored.
                    length = 0;
                }
            }
        }

        public void SetOption(EnumDHCPOption dhcpOption, params byte[] value)
        {
            // Before a successful parse Options is null and the value is dropped; otherwise an
            // existing entry for the code is replaced.
            if (Options is not null)
            {
                Options[dhcpOption] = value;
            }
        }

        public byte[] GetDataToSend()
        {
            List<byte> list = null;

            // Every header array must be present, as it is after a successful parse; otherwise the
            // method returns null.
            if ((XID is not null) && (Secs is not null) && (Flags is not null) && (CIAddr is not null) && (YIAddr is not null) && (SIAddr is not null) && (GIAddr is not null) && (CHAddr is not null) && (SName is not null) && (File is not null) && (Cookie is not null))
            {
                list = new List<byte>(4)
                {
                    Op,
                    HType,
                    HLen,
                    Hops
                };
                list.AddRange(XID);
                list.AddRange(Secs);
                list.AddRange(Flags);
                list.AddRange(CIAddr);
                list.AddRange(YIAddr);
                list.AddRange(SIAddr);
                list.AddRange(GIAddr);
                list.AddRange(CHAddr);
                list.AddRange(SName);
                list.AddRange(File);
                list.AddRange(Cookie);

                // Without an options dictionary, the output holds only the header fields, with no
                // End byte.
                if (Options is not null)
                {
                    // Any stored End option is skipped, so exactly one End byte goes last. Each
                    // option is written as its code, one length byte, then the value.
                    foreach (var option in Options.Where(option => option.Key != EnumDHCPOption.EndOption))
                    {
                        list.Add((byte)option.Key);
                        list.Add((byte)option.Value.Length);
                        list.AddRange(option.Value);
                    }

                    list.Add((byte)EnumDHCPOption.EndOption);
                }
            }

            return list?.ToArray();
        }

        public async void LoadFactoryDefaultsOnReaderWithoutIPAddress()
        {
            // Awaits the action given to the constructor. Because the method is async void, its
            // caller cannot await completion.
            if (_loadFactoryDefaultsOnReaderWithoutIPAddress is not null)
            {
                await _loadFactoryDefaultsOnReaderWithoutIPAddress();
            }
        }

        private bool Equals(ReaderWithoutIPAddressClass other)
        {
            // Readers match on the MAC text alone, so two objects whose parse failed both have
            // empty text and compare equal.
            return (MACAddressAsString == other?.MACAddressAsString);
        }

        public override bool Equals(object other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            return Equals((ReaderWithoutIPAddressClass)other);
        }

        public override int GetHashCode()
        {
            // Uses the same MAC text as Equals, so equal readers hash alike.
            return MACAddressAsString.GetHashCode();
        }

        public static bool operator ==(ReaderWithoutIPAddressClass left, ReaderWithoutIPAddressClass right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(ReaderWithoutIPAddressClass left, ReaderWithoutIPAddressClass right)
        {
            return !object.Equals(left, right);
        }
    }
}
