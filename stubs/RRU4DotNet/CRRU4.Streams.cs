// Stand-in for the reader SDK (a device), used so that the program runs without the hardware.
// The TCP streams two apps on the simulated reader send to whoever connects. They are served only while
// the reader is connected at an address of this machine (not over COM), only while the app runs (the
// configurator's installed apps), and only on the loopback address of the family the reader was connected
// at (IPv4 for a name); a port in use is not served. Each text goes out in one write, 50 ms after the last,
// as the pages list each read as one entry. Every 100 ms the stream looks at the field (the tags the
// reader's current settings see): a tag comes when first seen on a connection and goes when no longer seen.
//   - TagBlower, at the port its SetPort keeps (code 2): its enabled datagram texts (code 5, On="True"),
//     ASCII as its page reads: StartText when a client connects, ComingText / GoingText per tag,
//     HeartbeatText at its interval, StopText when the stream ends. A magic word is written {Word} or
//     {Word:Value}: {EPC}, {Antenna}, {RSSI} (dBm; empty outside coming / going), {Time} or {Time:UTC}
//     (yyyy-MM-dd HH:mm:ss, Local: the Linux's time zone), {Interval} (heartbeat seconds, 1-3600, default 60,
//     set by {Interval:N} in the heartbeat text). Other text, unknown words included, goes as written.
//   - MoBiLE Garrino, at port 12345: a UTF-8 text per tag coming or going with the device the app keeps for it
//     (the one whose ID is the tag's EPC, as hex text or as its bytes; any other tag: no ID, the default's):
//     "Coming; ID=Forklift 1; EPC=300000000000000000000001; Antenna=1; RSSI=-48; Color=00FF00; Time=500".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace RRU4DotNet
{
    public partial class CRRU4
    {
        const int GarrinoPort = 12345;
        CancellationTokenSource _streams;

        record struct Sighting(string Key, string Epc, byte Antenna, int Rssi);

        // hook of ConnectReaderEx (the address is of this machine): a name or IPv4 is served on 127.0.0.1, IPv6 on ::1
        void StartStreams(tCommunicationConfigData c)
        {
            StopStreams();
            if (c.enCommunicationType == tCommunicationType.COM) return;
            var loopback = IPEndPoint.TryParse(c.stEthernet.sNetworkName?.Trim() ?? "", out var e) && e.Address.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Loopback : IPAddress.Loopback;
            var run = _streams = new CancellationTokenSource();
            _ = Task.Run(() => Streams(loopback, run.Token));
        }

        // hook of DisconnectReader; the listeners close at once
        void StopStreams() => Interlocked.Exchange(ref _streams, null)?.Cancel();

        // every 200 ms each stream listens at the port it should (0: none); a changed port starts anew, one in use is left
        async Task Streams(IPAddress loopback, CancellationToken token)
        {
            var served = new Dictionary<string, (int Port, CancellationTokenSource Stop)>();
            while (!token.IsCancellationRequested)
            {
                foreach (var (app, port, serve) in Wanted())
                {
                    if (served.TryGetValue(app, out var was) && was.Port == port) continue;
                    was.Stop?.Cancel();
                    served[app] = (port, port == 0 ? null : Listen(loopback, port, serve, token));
                }
                await Task.Delay(200, token).ContinueWith(_ => { });
            }
        }

        (string App, int Port, Func<Socket, CancellationToken, Task> Serve)[] Wanted()
        {
            lock (_lock) return
            [
                ("TagBlower", Running("TagBlower") && ushort.TryParse(Kept(ReaderAppClientID.TagBlower, 2)?.SelectSingleNode("TagBlowerConfiguration/Port")?.InnerText, out var port) ? port : 0, TagBlowerStream),
                ("MoBiLE Garrino", Running("MoBiLE Garrino") ? GarrinoPort : 0, GarrinoStream),
            ];
        }

        bool Running(string app) => _linuxApps.Exists(a => a.Name == app && a.Running);

        // what an app keeps under a code, as a document (whitespace kept: it belongs to the texts); null: none or no XML
        XmlDocument Kept(ushort clientID, ushort code)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            try
            {
                lock (_lock) document.Load(new MemoryStream(_apps[clientID].GetValueOrDefault(code, [])));
                return document;
            }
            catch (XmlException) { return null; }
        }

        // null when the port is in use; the listener and its clients stop with the returned source
        static CancellationTokenSource Listen(IPAddress address, int port, Func<Socket, CancellationToken, Task> serve, CancellationToken streams)
        {
            var listener = new TcpListener(address, port);
            try { listener.Start(); }
            catch (SocketException) { return null; }
            var stop = CancellationTokenSource.CreateLinkedTokenSource(streams);
            stop.Token.Register(listener.Stop);
            _ = Task.Run(async () =>
            {
                try
                {
                    while (true) _ = Client(await listener.AcceptSocketAsync(stop.Token), serve, stop.Token);
                }
                catch (Exception) { }   // stopped
            });
            return stop;
        }

        static async Task Client(Socket socket, Func<Socket, CancellationToken, Task> serve, CancellationToken stop)
        {
            using (socket)
                try { await serve(socket, stop); }
                catch (Exception) { }   // the client went away
        }

        // false once the client has closed its end
        static bool IsOpen(Socket socket) => !(socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);

        static async Task Send(Socket socket, byte[] text)
        {
            if (text is not { Length: > 0 }) return;
            await socket.SendAsync(text);
            await Task.Delay(50);
        }

        // text(kind, tag) with kind Start, Coming, Going, Round (after each look) or Stop; an empty text is not sent
        async Task Stream(Socket socket, CancellationToken stop, Func<string, Sighting?, byte[]> text)
        {
            var present = new Dictionary<string, Sighting>();
            await Send(socket, text("Start", null));
            while (!stop.IsCancellationRequested && IsOpen(socket))
            {
                Sighting[] seen;
                lock (_lock) seen = Field().Select(t => new Sighting($"{t.Port}:{t.Epc}", t.Epc.ToString(), t.Port, t.Rssi + Rnd.Next(-2, 3))).ToArray();
                var going = present.Values.Where(p => seen.All(s => s.Key != p.Key)).ToList();
                foreach (var tag in seen.Where(s => present.TryAdd(s.Key, s))) await Send(socket, text("Coming", tag));
                foreach (var tag in going)
                {
                    present.Remove(tag.Key);
                    await Send(socket, text("Going", tag));
                }
                await Send(socket, text("Round", null));
                await Task.Delay(100, stop).ContinueWith(_ => { });
            }
            if (IsOpen(socket)) await Send(socket, text("Stop", null));
        }

        #region TagBlower
        static readonly Regex MagicWord = new(@"\{(\w+)(?::([^{}]*))?\}");

        Task TagBlowerStream(Socket socket, CancellationToken stop)
        {
            var beat = Stopwatch.StartNew();
            return Stream(socket, stop, (kind, tag) =>
            {
                var texts = (Kept(ReaderAppClientID.TagBlower, 5)?.SelectNodes("TagBlowerConfiguration/Datagrams/*")?.OfType<XmlElement>() ?? [])
                    .Where(e => IsTrue(e.GetAttributeNode("On")) && e.InnerText != "").DistinctBy(e => e.Name).ToDictionary(e => e.Name, e => e.InnerText);
                var interval = texts.TryGetValue("HeartbeatText", out var h) && MagicWord.Matches(h).FirstOrDefault(m => m.Groups[1].Value.Equals("Interval", StringComparison.OrdinalIgnoreCase)) is { } w
                    && int.TryParse(w.Groups[2].Value, out var seconds) ? Math.Clamp(seconds, 1, 3600) : 60;
                if (kind == "Round")
                {
                    if (beat.Elapsed.TotalSeconds < interval) return [];
                    beat.Restart();
                    kind = "Heartbeat";
                }
                return texts.TryGetValue(kind + "Text", out var text) ? Encoding.ASCII.GetBytes(Fill(text, tag, interval)) : [];
            });
        }

        string Fill(string text, Sighting? tag, int interval) => MagicWord.Replace(text, m => m.Groups[1].Value.ToUpperInvariant() switch
        {
            "EPC" => tag?.Epc ?? "",
            "ANTENNA" => tag?.Antenna.ToString() ?? "",
            "RSSI" => tag?.Rssi.ToString(CultureInfo.InvariantCulture) ?? "",
            "TIME" => (m.Groups[2].Value.Trim().ToUpperInvariant() is "UTC" or "1" ? LinuxTime : LinuxLocalTime()).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            "INTERVAL" => interval.ToString(CultureInfo.InvariantCulture),
            _ => m.Value,
        });

        DateTime LinuxLocalTime()
        {
            string zone;
            lock (_lock) zone = _linuxConfig.DocumentElement["TimeZone"]?.InnerText.Trim() ?? "";
            return TimeZoneInfo.ConvertTimeFromUtc(LinuxTime, TimeZoneInfo.TryFindSystemTimeZoneById(zone, out var z) ? z : TimeZoneInfo.Local);
        }
        #endregion

        #region MoBiLE Garrino
        Task GarrinoStream(Socket socket, CancellationToken stop) => Stream(socket, stop, (kind, tag) =>
            tag is { } t ? Encoding.UTF8.GetBytes(GarrinoText(kind, t)) : []);

        // the device's ID is kept as hex of its UTF-8 bytes, colour as hex RRGGBB, time in decimal (missing: 0000FF, 500 as the page reads)
        string GarrinoText(string kind, Sighting tag)
        {
            var config = Kept(ReaderAppClientID.MoBiLEGarrino, 2)?.DocumentElement;
            var device = config?.SelectNodes("Devices/*").OfType<XmlElement>().FirstOrDefault(d =>
                tag.Epc.Equals(d["ID"]?.InnerText.Trim(), StringComparison.OrdinalIgnoreCase) || tag.Epc.Equals(Regex.Replace(DeviceID(d), @"[\s:-]", ""), StringComparison.OrdinalIgnoreCase));
            var id = device == null ? "" : DeviceID(device);
            device ??= config?.SelectSingleNode("Default/Device") as XmlElement;
            string Value(string name, string missing) => device?[name]?.InnerText.Trim() is { Length: > 0 } v ? v : missing;
            return $"{kind}; ID={id}; EPC={tag.Epc}; Antenna={tag.Antenna}; RSSI={tag.Rssi}; Color={Value("Color", "0000FF")}; Time={Value("Time", "500")}";
        }

        static string DeviceID(XmlElement device) => device["ID"]?.InnerText.Trim() is { } hex && hex.Length % 2 == 0 && hex.All(char.IsAsciiHexDigit)
            ? Encoding.UTF8.GetString(Convert.FromHexString(hex)) : "";
        #endregion
    }
}
