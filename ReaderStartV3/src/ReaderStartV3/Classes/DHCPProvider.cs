using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ReaderStartV3.Enums;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// The program's own DHCP responder for readers that have no address. While started it listens
    /// on UDP port 67 of this computer and counts the DISCOVERs of each client (by MAC address). It
    /// answers only a client to which the user has given an address (IPAddressToAssign): an OFFER
    /// to its DISCOVER, then an ACK to its REQUEST. The reply is broadcast to port 68 on the subnet
    /// of this computer's interface that holds the address; with no such interface nothing is
    /// sent, since the reader could not be reached there.
    /// </summary>
    public class DHCPProvider
    {
        private const int ServerPort = 67;
        private const int ClientPort = 68;
        private const byte BootRequest = 1, BootReply = 2;
        private const byte Discover = 1, Offer = 2, Request = 3, Ack = 5;
        private static readonly byte[] LeaseTime = { 0x00, 0x01, 0x51, 0x80 }; // 86400 s

        private readonly Func<Task> _loadFactoryDefaultsOnReaderWithoutIPAddress;
        private readonly Dictionary<string, ReaderWithoutIPAddressClass> _readers = new Dictionary<string, ReaderWithoutIPAddressClass>();
        private UdpClient _udpClient;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Raised on the receiving thread for every DISCOVER, always with the same object per MAC
        /// address, so an address assigned to it is seen by the next DISCOVER.
        /// </summary>
        public event EventHandler<ReaderWithoutIPAddressClass> DiscoverCountChanged;

        /// <summary>
        /// Raised on the receiving thread once the reader has been sent its ACK.
        /// </summary>
        public event EventHandler<ReaderWithoutIPAddressClass> ACKSent;

        /// <summary>
        /// The callback is handed to every reader entry, for its factory-defaults action.
        /// </summary>
        public DHCPProvider(Func<Task> loadFactoryDefaultsOnReaderWithoutIPAddress)
        {
            _loadFactoryDefaultsOnReaderWithoutIPAddress = loadFactoryDefaultsOnReaderWithoutIPAddress;
        }

        /// <summary>
        /// Does nothing if already started, or if port 67 cannot be opened (e.g. another DHCP
        /// server on this computer); the reader search works without it.
        /// </summary>
        public void Start()
        {
            if (_udpClient != null)
                return;

            try
            {
                _udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, ServerPort)) { EnableBroadcast = true };
            }
            catch (SocketException)
            {
                return;
            }

            _cancellationTokenSource = new CancellationTokenSource();
            var udpClient = _udpClient;
            var cancellationToken = _cancellationTokenSource.Token;
            Task.Run(() => ReceiveAsync(udpClient, cancellationToken));
        }

        /// <summary>
        /// Closes the port and forgets the readers and their assigned addresses.
        /// </summary>
        public void Stop()
        {
            _cancellationTokenSource?.Cancel();
            _udpClient?.Dispose();
            _udpClient = null;

            lock (_readers)
                _readers.Clear();
        }

        private async Task ReceiveAsync(UdpClient udpClient, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                byte[] data;
                try
                {
                    data = (await udpClient.ReceiveAsync(cancellationToken)).Buffer;
                }
                catch (SocketException exception) when (exception.SocketErrorCode == SocketError.ConnectionReset)
                {
                    // Windows reports an ICMP "port unreachable" of an earlier send this way.
                    continue;
                }
                catch (Exception)
                {
                    // Stopped (cancelled or disposed) or the socket failed.
                    break;
                }

                Handle(udpClient, data);
            }
        }

        private void Handle(UdpClient udpClient, byte[] data)
        {
            var packet = new ReaderWithoutIPAddressClass(data, _loadFactoryDefaultsOnReaderWithoutIPAddress);

            if (packet.Op != BootRequest || packet.Options is null || !packet.Options.TryGetValue(EnumDHCPOption.MessageType, out var messageType) || messageType.Length != 1)
                return;

            ReaderWithoutIPAddressClass reader;
            lock (_readers)
            {
                if (!_readers.TryGetValue(packet.MACAddressAsString, out reader))
                {
                    if (messageType[0] != Discover)
                        return;

                    _readers[packet.MACAddressAsString] = reader = packet;
                }
            }

            if (messageType[0] == Discover)
            {
                if (reader.DiscoverCount < byte.MaxValue)
                    reader.DiscoverCount++;

                DiscoverCountChanged?.Invoke(this, reader);

                if (reader.IPAddressToAssign != null && Send(udpClient, packet, reader.IPAddressToAssign, Offer))
                    reader.OfferSent = true;
            }
            else if (messageType[0] == Request && reader.OfferSent && reader.IPAddressToAssign != null)
            {
                // A REQUEST that names another server has chosen that server's offer.
                var localAddress = GetLocalAddress(reader.IPAddressToAssign);
                if (packet.Options.TryGetValue(EnumDHCPOption.ServerIdentifier, out var serverIdentifier) && (localAddress == null || !serverIdentifier.SequenceEqual(localAddress.Value.address)))
                    return;

                if (Send(udpClient, packet, reader.IPAddressToAssign, Ack))
                {
                    lock (_readers)
                        _readers.Remove(reader.MACAddressAsString);

                    ACKSent?.Invoke(this, reader);
                }
            }
        }

        /// <summary>
        /// The reply is the client's packet turned round: BOOTREPLY, the address in yiaddr, this
        /// computer's address in siaddr, and the server's options only.
        /// </summary>
        private static bool Send(UdpClient udpClient, ReaderWithoutIPAddressClass packet, byte[] ipAddress, byte messageType)
        {
            var localAddress = GetLocalAddress(ipAddress);
            if (localAddress == null)
                return false;

            var (address, mask) = localAddress.Value;

            packet.Op = BootReply;
            packet.YIAddr = ipAddress;
            packet.SIAddr = address;
            packet.Options = new Dictionary<EnumDHCPOption, byte[]>();
            packet.SetOption(EnumDHCPOption.MessageType, messageType);
            packet.SetOption(EnumDHCPOption.ServerIdentifier, address);
            packet.SetOption(EnumDHCPOption.LeaseTime, LeaseTime);
            packet.SetOption(EnumDHCPOption.SubnetMask, mask);

            var data = packet.GetDataToSend();
            if (data == null)
                return false;

            // BOOTP clients may drop messages shorter than 300 bytes; the rest is pad options (0).
            if (data.Length < 300)
                Array.Resize(ref data, 300);

            var broadcast = new IPAddress(address.Select((c, i) => (byte)(c | ~mask[i])).ToArray());

            try
            {
                udpClient.Send(data, data.Length, new IPEndPoint(broadcast, ClientPort));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The IPv4 address and mask of this computer's running interface whose subnet holds the
        /// given address, or null.
        /// </summary>
        private static (byte[] address, byte[] mask)? GetLocalAddress(byte[] ipAddress)
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(c => c.OperationalStatus == OperationalStatus.Up && c.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(c => c.GetIPProperties().UnicastAddresses)
                    .Where(c => c.Address.AddressFamily == AddressFamily.InterNetwork && c.IPv4Mask != null)
                    .Select(c => ((byte[] address, byte[] mask)?)(c.Address.GetAddressBytes(), c.IPv4Mask.GetAddressBytes()))
                    .FirstOrDefault(c => ipAddress.Length == 4 && Enumerable.Range(0, 4).All(i => (c.Value.address[i] & c.Value.mask[i]) == (ipAddress[i] & c.Value.mask[i])));
            }
            catch (NetworkInformationException)
            {
                return null;
            }
        }
    }
}
