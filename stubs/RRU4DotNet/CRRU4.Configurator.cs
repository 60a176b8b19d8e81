// Stand-in for the reader SDK (a device), used so that the program runs without the hardware.
// The configurator app on the simulated reader's Linux (KBRPTInterProcComm client 1). It keeps:
//   - one configuration document (root RRU4Configuration). A get answers the parts its query names,
//     an empty element standing for all below it (no query: the whole document); a set merges its
//     elements in (same-named elements pair up in order, those a set leaves out of a list it names
//     are dropped; <X On="True" /> sets only the attribute). Interface state is computed from it.
//     Its interfaces: eth0, usb0, mpi0 and, switched off at first, wlan0, gsm0 (modem) and hci0
//     (Bluetooth); after a reboot these three are on as their General/AutoStart says. The simulated
//     air holds one access point (SSID "reader-sim", password "simulated"), a SIM (PIN 1234) on a
//     test-network cell that takes any APN, and no Bluetooth device (see InterfaceStatus).
//   - the Linux clock (seconds since 1970, UTC) and uptime; the NTP servers of the simulated
//     network all tell this machine's time, and the first configured one answers a sync.
//   - the users' MD5-crypt password hashes (root: "root", user: "user"), the FTP server, the log
//     (while Log/Enable is True every configurator command is logged; GetLogs answers a tar).
//   - a Linux update or an app file in transfer (prepare with length, data blocks, flash), and the
//     installed apps with their running and autostart state. An app file is a tar archive with an
//     "app.info" entry of lines UUID=..., Name=..., Version=....
// A refused command answers RCP_ERR_NON_SPEC with the reason as ASCII text.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace RRU4DotNet
{
    public partial class CRRU4
    {
        enum ConfiguratorCommand : ushort
        {
            GetLinuxVersion, GetKernelVersion, GetConfig, SetConfig, GetSalt, SetPassword, StartFTPServer, StopFTPServer,
            GetVersion, GetAllApps, InstallApp, UninstallApp, StartApp, StopApp, GetAutoStartApp, SetAutoStartApp, IsAppAlive,
            FirmwareUpdatePrepare, FirmwareUpdateTransmitData, FirmwareUpdateFlash, Reboot, GetSecureConnectionStatus,
            SetSecureConnectionStatus, GetTime, SetTime, SetTimeViaNTP, GetNTPServer, SetNTPServer, GetNTPInterval, SetNTPInterval,
            GetUptime, GetTemperature, GetDNSServer, SetDNSServer, GetLinuxStatus, InstallAppPrepare, InstallAppTransmitData,
            InstallAppFlash, GetInterfaceStatus, SetInterfaceStatus, GetPasswordHashMethod, GetLogs, ClearOldLogs,
        }

        sealed class LinuxApp
        {
            public string UUID, Name, Version = "1.0.0";
            public bool Running = true, AutoStart = true;
        }

        sealed class Upload(uint length)
        {
            public readonly uint Length = length;
            public readonly MemoryStream Data = new();
        }

        const string LinuxVersion = "3.1.0";

        readonly XmlDocument _linuxConfig = Xml(Encoding.UTF8.GetBytes("""
            <RRU4Configuration>
              <Hostname>reader</Hostname>
              <Network>
                <eth0>
                  <IPv4><DHCP>False</DHCP><IPAddress>192.168.0.100</IPAddress><SubnetMask>255.255.255.0</SubnetMask><Gateway>192.168.0.1</Gateway><KeepAliveTime>7200</KeepAliveTime></IPv4>
                  <IPv6><DHCP>True</DHCP><IPAddress /><SubnetPrefixLength>64</SubnetPrefixLength><Gateway /></IPv6>
                </eth0>
                <usb0><Mode>0</Mode></usb0>
                <mpi0><Mode>0</Mode><RS485TerminationResistor>0</RS485TerminationResistor></mpi0>
                <wlan0 On="False">
                  <IPv4><DHCP>False</DHCP><IPAddress>192.168.4.100</IPAddress><SubnetMask>255.255.255.0</SubnetMask><Gateway>192.168.4.1</Gateway></IPv4>
                  <IPv6><DHCP>True</DHCP><IPAddress /><SubnetPrefixLength>64</SubnetPrefixLength><Gateway /></IPv6>
                  <General><AutoStart>False</AutoStart></General><AccessPoints />
                </wlan0>
                <gsm0 On="False">
                  <General><AutoStart>False</AutoStart></General><PIN /><Log><Enable>False</Enable></Log>
                  <DialConfigs><DialConfig><APN /><Username /><Password /></DialConfig></DialConfigs>
                </gsm0>
                <hci0 On="False"><General><AutoStart>False</AutoStart></General><Visibility>False</Visibility><PIN>0000</PIN></hci0>
              </Network>
              <DNS><NameServer>192.168.0.1</NameServer></DNS>
              <NTP><Server /><Servers /><Interval>86400</Interval></NTP>
              <TimeZone>Etc/UTC</TimeZone>
              <KBRPT><SocketListenMode>1</SocketListenMode><BackwardCompatibility>0</BackwardCompatibility></KBRPT>
              <Log><Enable>True</Enable></Log>
            </RRU4Configuration>
            """));

        // the apps the program has pages for
        readonly List<LinuxApp> _linuxApps = new (string UUID, string Name)[]
        {
            ("EC5BD95F-1296-4F94-957F-897219748C9C", "AccessManager"), ("156EF677-B2BF-47A2-BB18-81455695A742", "TORVOZO Ethernet"),
            ("786E42EE-3A8F-4FFE-BA2E-81866302BDC2", "TagBlower"), ("D93F7187-7A5B-47D1-AA1D-9B68E10445AF", "Profinet IO"),
            ("E0D8AB77-1A0C-4605-AA46-22E538AE1451", "CrossTalk"), ("BB329CD6-B256-4C32-AD43-7484F2FBAE3D", "SJ5511"),
            ("A58E5500-B1E0-4E1C-A0D7-D64A298AE992", "MoBiLE Garrino"), ("415E7710-D14E-472F-98D2-BD994D98D836", "Jaltevia"),
        }.Select(a => new LinuxApp { UUID = a.UUID, Name = a.Name }).ToList();

        // "$1$salt$hash" of "root" and "user"
        readonly Dictionary<string, string> _linuxPasswords = new()
        {
            ["root"] = "$1$Kb7Qx2Lm$tbOB3K3U/9QI6Z98vlTH.1",
            ["user"] = "$1$Rt4Nw8Pa$g6/3gp36Bqmql1AMWclYG/",
        };

        readonly List<string> _linuxLog = [];
        DateTime _linuxBoot = DateTime.UtcNow;
        TimeSpan _linuxClockOffset;
        bool _ftpServer;
        Upload _linuxUpdate, _appUpload;

        DateTime LinuxTime => DateTime.UtcNow + _linuxClockOffset;

        // (flag, answer payload) of a configurator command; null: the common rule of CRRU4.Apps.cs
        (tResultFlag, byte[])? ConfiguratorAnswer(ushort code, byte[] payload)
        {
            var command = (ConfiguratorCommand)code;
            (tResultFlag, byte[])? answer;
            try
            {
                answer = Configure(command, payload);
            }
            catch (Exception e)
            {
                answer = Refused(e.Message);
            }
            if (answer != null && IsTrue(_linuxConfig.SelectSingleNode("RRU4Configuration/Log/Enable")))
                _linuxLog.Add($"{LinuxTime:yyyy-MM-dd HH:mm:ss} configurator: {command}");
            return answer;
        }

        (tResultFlag, byte[])? Configure(ConfiguratorCommand command, byte[] payload) => command switch
        {
            ConfiguratorCommand.GetLinuxVersion => Answer(Encoding.ASCII.GetBytes(LinuxVersion)),
            // major, minor, patch (16 bits each), build (32 bits), little-endian, then the hash text (none)
            ConfiguratorCommand.GetVersion => Answer([3, 0, 1, 0, 0, 0, 0, 0, 0, 0]),
            ConfiguratorCommand.GetConfig => Answer(Text(Select(new XmlDocument(), _linuxConfig.DocumentElement, payload.Length == 0 ? null : Xml(payload).DocumentElement))),
            ConfiguratorCommand.SetConfig or ConfiguratorCommand.SetInterfaceStatus => Act(() => Merge(_linuxConfig.DocumentElement, Xml(payload).DocumentElement)),
            ConfiguratorCommand.GetInterfaceStatus => Answer(InterfaceStatus(Xml(payload))),
            ConfiguratorCommand.SetDNSServer => Act(() => SetDNSServer(Encoding.ASCII.GetString(payload).Split('\0'))),
            ConfiguratorCommand.GetTime => Answer(BitConverter.GetBytes((uint)(LinuxTime - DateTime.UnixEpoch).TotalSeconds)),
            ConfiguratorCommand.SetTime => Act(() => _linuxClockOffset = DateTime.UnixEpoch.AddSeconds(BitConverter.ToInt32(payload)) - DateTime.UtcNow),
            ConfiguratorCommand.SetTimeViaNTP => SyncTime(),
            ConfiguratorCommand.GetUptime => Answer(BitConverter.GetBytes((uint)(DateTime.UtcNow - _linuxBoot).TotalSeconds)),
            ConfiguratorCommand.GetLinuxStatus => Answer(LinuxStatus()),
            ConfiguratorCommand.Reboot => payload.SequenceEqual(new byte[] { 0x5A, 0xA5 }) ? Act(RebootLinux) : Refused("wrong reboot key"),
            ConfiguratorCommand.StartFTPServer or ConfiguratorCommand.StopFTPServer => Act(() => _ftpServer = command == ConfiguratorCommand.StartFTPServer),
            ConfiguratorCommand.GetSalt or ConfiguratorCommand.GetPasswordHashMethod or ConfiguratorCommand.SetPassword => Password(command, Encoding.ASCII.GetString(payload).Split('\0')),
            ConfiguratorCommand.GetLogs => Answer(LogArchive()),
            ConfiguratorCommand.ClearOldLogs => Act(_linuxLog.Clear),
            ConfiguratorCommand.FirmwareUpdatePrepare => Prepare(out _linuxUpdate, payload),
            ConfiguratorCommand.FirmwareUpdateTransmitData => Transmit(_linuxUpdate, payload),
            ConfiguratorCommand.FirmwareUpdateFlash => Received(ref _linuxUpdate) != null ? Answer([]) : Refused("update incomplete"),
            ConfiguratorCommand.InstallAppPrepare => Prepare(out _appUpload, payload),
            ConfiguratorCommand.InstallAppTransmitData => Transmit(_appUpload, payload),
            ConfiguratorCommand.InstallAppFlash => Received(ref _appUpload) is { } file ? Install(file) : Refused("app file incomplete"),
            ConfiguratorCommand.InstallApp => Install(payload),
            ConfiguratorCommand.GetAllApps => Answer(Encoding.UTF8.GetBytes(string.Concat(_linuxApps.Select(a => $"{a.UUID}\0{a.Name}\0{a.Version}\0")))),
            ConfiguratorCommand.UninstallApp or ConfiguratorCommand.StartApp or ConfiguratorCommand.StopApp or ConfiguratorCommand.GetAutoStartApp
                or ConfiguratorCommand.SetAutoStartApp or ConfiguratorCommand.IsAppAlive => App(command, payload),
            _ => null,
        };

        static (tResultFlag, byte[]) Answer(byte[] data) => (Done, data);

        static (tResultFlag, byte[]) Act(Action action)
        {
            action();
            return (Done, []);
        }

        static (tResultFlag, byte[]) Refused(string reason) => (tResultFlag.RCP_ERR_NON_SPEC, Encoding.ASCII.GetBytes(reason));

        static XmlDocument Xml(byte[] data)
        {
            var document = new XmlDocument();
            document.Load(new MemoryStream(data));
            return document;
        }

        // the element alone, without an XML declaration: the program also copies answers into documents of its own
        static byte[] Text(XmlNode element) => Encoding.UTF8.GetBytes(element.OuterXml);

        static bool IsTrue(XmlNode node) => bool.TryParse(node?.InnerText, out var value) && value;

        static XmlNode Select(XmlDocument answer, XmlElement kept, XmlElement query)
        {
            var asked = query?.ChildNodes.OfType<XmlElement>().ToList();
            if (asked is not { Count: > 0 }) return answer.ImportNode(kept, true);
            var part = answer.CreateElement(kept.Name);
            foreach (var q in asked)
                foreach (var k in kept.ChildNodes.OfType<XmlElement>().Where(k => k.Name == q.Name))
                    part.AppendChild(Select(answer, k, q));
            return part;
        }

        static void Merge(XmlElement kept, XmlElement set)
        {
            foreach (XmlAttribute attribute in set.Attributes) kept.SetAttribute(attribute.Name, attribute.Value);
            var given = set.ChildNodes.OfType<XmlElement>().ToList();
            if (given.Count == 0)
            {
                if (!set.IsEmpty || set.Attributes.Count == 0) kept.InnerText = set.InnerText;
                return;
            }
            foreach (var same in given.GroupBy(e => e.Name))
            {
                var old = kept.ChildNodes.OfType<XmlElement>().Where(e => e.Name == same.Key).ToList();
                var i = 0;
                foreach (var e in same) Merge(i < old.Count ? old[i++] : (XmlElement)kept.AppendChild(kept.OwnerDocument.CreateElement(e.Name)), e);
                foreach (var gone in old.Skip(i)) kept.RemoveChild(gone);
            }
        }

        // the asked interfaces that exist: up unless switched off (On="False"); no DHCP server answers on the simulated network,
        // a WLAN has its address only while connected; a radio that is up adds what it sees (RadioStatus; a WLAN scan, Scan="True",
        // finds the simulated access point connected or not)
        byte[] InterfaceStatus(XmlDocument query)
        {
            var answer = new XmlDocument();
            var network = answer.AppendChild(answer.CreateElement("RRU4Configuration")).AppendChild(answer.CreateElement("Network"));
            foreach (XmlElement asked in query.SelectNodes("RRU4Configuration/Network/*"))
            {
                if (_linuxConfig.DocumentElement["Network"]?[asked.Name] is not { } kept) continue;
                var up = !bool.TryParse(kept.GetAttribute("On"), out var on) || on;
                var status = network.AppendChild(answer.CreateElement(asked.Name));
                status.AppendChild(answer.CreateElement("Status")).InnerText = up ? "up" : "down";
                if (up && (!kept.Name.StartsWith("wlan") || Connected(kept)) && !IsTrue(kept.SelectSingleNode("IPv4/DHCP")) && kept.SelectSingleNode("IPv4/IPAddress") is { } address)
                    status.AppendChild(answer.CreateElement("IPv4")).AppendChild(answer.CreateElement("IPAddress")).InnerText = address.InnerText;
                if (!up || RadioStatus(kept, IsTrue(asked.GetAttributeNode("Scan"))) is not { } seen) continue;
                var fragment = answer.CreateDocumentFragment();
                fragment.InnerXml = seen;
                status.AppendChild(fragment);
            }
            return Text(answer.DocumentElement);
        }

        // the simulated air: one WLAN access point, a SIM card (PIN 1234) in the modem with a cell of the test network
        // (MCC 001, MNC 01) that takes any APN, no Bluetooth device
        const string AccessPointSSID = "reader-sim", AccessPointPassword = "simulated", SimPIN = "1234";

        // connected when one of its access points is the simulated one with its password (the page sends it in quotes)
        static bool Connected(XmlElement wlan) => wlan.SelectNodes("AccessPoints/AccessPoint").OfType<XmlElement>()
            .Any(a => a["SSID"]?.InnerText == AccessPointSSID && a["Password"]?.InnerText.Trim('"') == AccessPointPassword);

        static string RadioStatus(XmlElement kept, bool scan)
        {
            if (kept.Name.StartsWith("wlan"))
                return $"<IsOnline>{Connected(kept)}</IsOnline>" + (Connected(kept) || scan ? "<AccessPoints><AccessPoint><SSID>" + AccessPointSSID +
                    "</SSID><MAC>02:00:00:00:00:01</MAC><Encrypted>True</Encrypted><Channel>6</Channel><Frequency>2437</Frequency><Quality>70</Quality></AccessPoint></AccessPoints>" : "<AccessPoints />");
            if (kept.Name.StartsWith("hci")) return "<RemoteDevices />";
            if (!kept.Name.StartsWith("gsm")) return null;
            var modem = "<FirmwareVersion>stand-in 1.0</FirmwareVersion><IMEI>001010000000016</IMEI><ModuleTemperature>38.5</ModuleTemperature>";
            if (kept["PIN"]?.InnerText != SimPIN) return modem + "<IsOnline>False</IsOnline>";
            return modem + "<ICCID>89001010000000000018</ICCID><Operator>Test network</Operator>" +
                $"<IsOnline>{kept.SelectSingleNode("DialConfigs/DialConfig/APN")?.InnerText is { Length: > 0 }}</IsOnline>" +
                "<Cell><Type>LTE</Type><ChannelNumber>6300</ChannelNumber><RSRP>-95</RSRP><Quality>60</Quality><MCC>001</MCC><MNC>01</MNC><LAC>0001</LAC><ID>0000001</ID></Cell>";
        }

        // fields: three name servers and the search domain
        void SetDNSServer(string[] fields)
        {
            var dns = _linuxConfig.CreateElement("DNS");
            foreach (var server in fields.Take(3).Where(s => s != "")) dns.AppendChild(_linuxConfig.CreateElement("NameServer")).InnerText = server;
            if (fields.Length > 3 && fields[3] != "") dns.AppendChild(_linuxConfig.CreateElement("Search")).InnerText = fields[3];
            var root = _linuxConfig.DocumentElement;
            if (root["DNS"] is { } old) root.ReplaceChild(dns, old);
            else root.AppendChild(dns);
        }

        (tResultFlag, byte[]) SyncTime()
        {
            var server = _linuxConfig.SelectNodes("RRU4Configuration/NTP/Server | RRU4Configuration/NTP/Servers/Server").OfType<XmlNode>()
                .Select(n => n.InnerText).FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
            if (server == null) return Refused("no NTP server configured");
            _linuxClockOffset = TimeSpan.Zero;
            return Answer(Encoding.ASCII.GetBytes(server));
        }

        byte[] LinuxStatus()
        {
            var status = new XmlDocument();
            var root = status.AppendChild(status.CreateElement("LinuxStatus"));
            void Add(string name, object value) => root.AppendChild(status.CreateElement(name)).InnerText = value.ToString();
            Add("Hostname", _linuxConfig.DocumentElement["Hostname"]?.InnerText ?? "");
            Add("Version", LinuxVersion);
            Add("Uptime", (uint)(DateTime.UtcNow - _linuxBoot).TotalSeconds);
            Add("FTPServer", _ftpServer ? "running" : "stopped");
            foreach (var app in _linuxApps) Add("App", $"{app.Name} {app.Version} {(app.Running ? "running" : "stopped")}");
            return Text(status.DocumentElement);
        }

        void RebootLinux()
        {
            _linuxBoot = DateTime.UtcNow;
            _ftpServer = false;
            _linuxUpdate = _appUpload = null;
            foreach (var app in _linuxApps) app.Running = app.AutoStart;
            foreach (XmlElement radio in _linuxConfig.SelectNodes("RRU4Configuration/Network/*[General/AutoStart]"))
                radio.SetAttribute("On", IsTrue(radio.SelectSingleNode("General/AutoStart")).ToString());
        }

        // fields: user, and for SetPassword the new and the old hash
        (tResultFlag, byte[]) Password(ConfiguratorCommand command, string[] fields)
        {
            if (!_linuxPasswords.TryGetValue(fields[0], out var hash)) return Refused("unknown user");
            var method = hash[..(hash.IndexOf('$', 1) + 1)];
            return command switch
            {
                ConfiguratorCommand.GetSalt => Answer(Encoding.ASCII.GetBytes(hash[method.Length..hash.LastIndexOf('$')] + "\0")),
                ConfiguratorCommand.GetPasswordHashMethod => Answer(Encoding.ASCII.GetBytes(method + "\0")),
                _ when fields.Length > 2 && fields[2] == hash => Act(() => _linuxPasswords[fields[0]] = fields[1]),
                _ => Refused("wrong password"),
            };
        }

        byte[] LogArchive()
        {
            using var archive = new MemoryStream();
            using (var tar = new TarWriter(archive, leaveOpen: true))
                tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "var/log/messages") { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(string.Concat(_linuxLog.Select(l => l + "\n")))) });
            return archive.ToArray();
        }

        // payload: length (32 bits, little-endian) and CRC16 of the file
        static (tResultFlag, byte[]) Prepare(out Upload upload, byte[] payload)
        {
            upload = new Upload(BinaryPrimitives.ReadUInt32LittleEndian(payload));
            return (Done, []);
        }

        static (tResultFlag, byte[]) Transmit(Upload upload, byte[] payload) =>
            upload == null ? Refused("nothing prepared")
            : upload.Data.Length + payload.Length > upload.Length ? Refused("more data than announced")
            : Act(() => upload.Data.Write(payload));

        // the whole file if it came in full; the transfer ends either way
        static byte[] Received(ref Upload upload)
        {
            var file = upload != null && upload.Data.Length == upload.Length ? upload.Data.ToArray() : null;
            upload = null;
            return file;
        }

        (tResultFlag, byte[]) Install(byte[] file)
        {
            using var tar = new TarReader(new MemoryStream(file));
            for (var entry = tar.GetNextEntry(); entry != null; entry = tar.GetNextEntry())
            {
                if (entry.Name.Split('/')[^1] != "app.info" || entry.DataStream == null) continue;
                var info = new StreamReader(entry.DataStream).ReadToEnd().Split('\n').Select(l => l.Trim().Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
                if (!info.TryGetValue("UUID", out var uuid) || !info.TryGetValue("Name", out var name) || !info.TryGetValue("Version", out var version)) break;
                var app = _linuxApps.Find(a => a.UUID.Equals(uuid, StringComparison.OrdinalIgnoreCase));
                if (app == null) _linuxApps.Add(app = new LinuxApp { UUID = uuid, Running = false, AutoStart = false });
                (app.Name, app.Version) = (name, version);
                return (Done, []);
            }
            return Refused("no app.info with UUID, Name and Version in the app file");
        }

        // payload: the app's UUID, NUL-terminated, and for SetAutoStartApp one byte (1 on, 0 off)
        (tResultFlag, byte[]) App(ConfiguratorCommand command, byte[] payload)
        {
            var uuid = Encoding.UTF8.GetString(payload).Split('\0')[0];
            var app = _linuxApps.Find(a => a.UUID.Equals(uuid, StringComparison.OrdinalIgnoreCase));
            if (app == null) return Refused("app not installed");
            switch (command)
            {
                case ConfiguratorCommand.IsAppAlive: return Answer([(byte)(app.Running ? 1 : 0)]);
                case ConfiguratorCommand.GetAutoStartApp: return Answer([(byte)(app.AutoStart ? 1 : 0)]);
                case ConfiguratorCommand.SetAutoStartApp: app.AutoStart = payload[^1] != 0; break;
                case ConfiguratorCommand.StartApp: app.Running = true; break;
                case ConfiguratorCommand.StopApp: app.Running = false; break;
                default: _linuxApps.Remove(app); break;
            }
            return (Done, []);
        }
    }
}
