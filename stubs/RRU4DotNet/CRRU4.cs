// Stand-in for the reader SDK (a device), used so that the program runs without the hardware.
// One CRRU4 is one simulated reader. Every command returns a tReaderErrorCode at once (not connected:
// RCP_ERC_NO_VALID_HANDLE, and nothing is answered) and delivers its answer afterwards on a pool
// thread through the handler registered with the matching SetResultHandler... (a later call
// replaces the handler). The reader keeps what it is given; nothing goes beyond this machine (two apps'
// streams are served on the loopback address, CRRU4.Streams.cs).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;

namespace RRU4DotNet
{
    public partial class CRRU4
    {
        public static class ResultFlag
        {
            public const tResultFlag Success = tResultFlag.SUCCESS, Command_NotSupported = tResultFlag.eResultFlag_NotSupportedByReader, NoTag = tResultFlag.RCP_ERR_NO_TAG;
        }

        public static class ReaderErrorCode
        {
            public const tReaderErrorCode Success = tReaderErrorCode.SUCCESS;
        }

        const tReaderErrorCode Ok = tReaderErrorCode.SUCCESS, NotConnected = tReaderErrorCode.RCP_ERC_NO_VALID_HANDLE, WrongParameters = tReaderErrorCode.RCP_ERC_WRONG_PARAMETERS;
        const tResultFlag Done = tResultFlag.SUCCESS, OutOfRange = tResultFlag.RCP_ERR_OUT_OF_RANGE;
        const int Ports = 4, ParameterSets = 8, Filters = 32, Inputs = 4, Outputs = 8;
        // a Gen4 reader with four antenna ports (a type number of the program's reader type list)
        const string TypeNumber = "52010678", SerialNumber = "SIM00000001";

        readonly object _lock = new();
        readonly ConcurrentDictionary<string, Delegate> _handlers = new();
        static Random Rnd => Random.Shared;
        volatile bool _connected;

        #region answering
        // key of a handler: the setter name without "SetResultHandler"; the ASync one of a pair gets a "+"
        void On(Delegate handler, Delegate aSync = null, [CallerMemberName] string setter = "")
        {
            var name = setter["SetResultHandler".Length..];
            _handlers[name] = handler;
            _handlers[name + "+"] = aSync;
        }

        T Handler<T>(string name) where T : Delegate => _handlers.TryGetValue(name, out var d) ? (T)d : null;

        static void Post(Action answer) => ThreadPool.QueueUserWorkItem(_ =>
        {
            try { answer(); }
            catch (Exception e) { Trace.TraceError($"RRU4DotNet stand-in: a result handler threw: {e}"); }
        });

        // work runs under the lock and returns the answer, which goes to the handler of the calling command
        tReaderErrorCode Cmd<T>(Func<T, Action> work, [CallerMemberName] string name = "") where T : Delegate
        {
            if (!_connected) return NotConnected;
            var handler = Handler<T>(name);
            Action answer;
            lock (_lock) answer = work(handler);
            if (handler != null && answer != null) Post(answer);
            return Ok;
        }

        tReaderErrorCode Flag(Func<tResultFlag> work, [CallerMemberName] string name = "") =>
            Cmd<FlagHandler>(h => { var f = work(); return () => h(this, f); }, name);

        tReaderErrorCode Reply<A>(Func<A> get, [CallerMemberName] string name = "") =>
            Cmd<ResultHandler<A>>(h => { var a = get(); return () => h(this, a); }, name);

        tReaderErrorCode Reply<A, B>(Func<(A, B)> get, [CallerMemberName] string name = "") =>
            Cmd<ResultHandler<A, B>>(h => { var (a, b) = get(); return () => h(this, a, b); }, name);

        tReaderErrorCode Reply<A, B, C>(Func<(A, B, C)> get, [CallerMemberName] string name = "") =>
            Cmd<ResultHandler<A, B, C>>(h => { var (a, b, c) = get(); return () => h(this, a, b, c); }, name);

        tReaderErrorCode Reply<A, B, C, D>(Func<(A, B, C, D)> get, [CallerMemberName] string name = "") =>
            Cmd<ResultHandler<A, B, C, D>>(h => { var (a, b, c, d) = get(); return () => h(this, a, b, c, d); }, name);

        static bool IsPort(byte port) => port is >= 1 and <= Ports;
        #endregion

        #region connection
        internal static FoundReaderIPHandler s_foundReaderIP;
        internal static FactoryDefaultBroadcastHandler s_factoryDefaultBroadcast;
        // the simulated network holds the reader created last, at the loopback addresses of this machine
        static CRRU4 s_onNetwork;
        static readonly byte[] Mac = [0x02, 0x00, 0x00, 0x52, 0x55, 0x01];
        const int RebootMilliseconds = 3000;
        DateTime _rebootedAt = DateTime.MinValue;

        public CRRU4() => s_onNetwork = this;

        public tReaderErrorCode ConnectReaderEx(tCommunicationConfigData communicationConfigData, ref int error)
        {
            var c = communicationConfigData;
            // OS-like codes: 87 invalid parameter, 2 no such port, 11001 host not found, 10060 no answer
            error = c == null ? 87
                : c.enCommunicationType == tCommunicationType.COM ? (c.stSerial.ubPort > 0 && c.stSerial.udwBaudRate > 0 ? 0 : 2)
                : IsLocal(c.stEthernet.sNetworkName?.Trim()) is bool local ? (local ? 0 : 10060) : 11001;
            if (error != 0) return tReaderErrorCode.RCP_ERC_COMMUNICATION_ERROR;
            StopRunning();
            _connected = true;
            StartStreams(c);
            return Ok;
        }

        // true: an address of this machine, false: another address, null: a name that is not this machine's;
        // an address may carry its port ("127.0.0.1:10001", "[::1]:10001")
        static bool? IsLocal(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!IPEndPoint.TryParse(name, out var endPoint))
                return name.Equals("localhost", StringComparison.OrdinalIgnoreCase) || name.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? true : null;
            var ip = endPoint.Address;
            if (IPAddress.IsLoopback(ip)) return true;
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses)
                    .Any(a => a.Address.GetAddressBytes().AsSpan().SequenceEqual(ip.GetAddressBytes()));
            }
            catch (NetworkInformationException) { return false; }
        }

        public tReaderErrorCode DisconnectReader()
        {
            if (!_connected) return NotConnected;
            _connected = false;
            StopRunning();
            StopStreams();
            return Ok;
        }

        public static void GetLibraryVersionEx(ref ushort major, ref ushort minor, ref ushort sub, ref string note)
        {
            (major, minor, sub, note) = (4, 0, 0, "stand-in for the reader SDK");
        }

        // a search finds the simulated reader unless it is rebooting; nothing goes over a network
        public static tReaderErrorCode StartSearchReaderIP()
        {
            if (s_onNetwork is { } reader && s_foundReaderIP is { } found && DateTime.UtcNow - reader._rebootedAt > TimeSpan.FromMilliseconds(RebootMilliseconds))
                Post(() => found(new tFoundReaderIP
                {
                    rgubMACAddress = [.. Mac], rgubIPAddr = IPAddress.Loopback.GetAddressBytes(), rgubIPv6Addr1 = IPAddress.IPv6Loopback.GetAddressBytes(),
                    enConnectable = tConnectable.CONNECTABLE_OK, enIPv6Connectable1 = tConnectable.CONNECTABLE_OK,
                    sHostname = "localhost", sSerialNumber = SerialNumber, sInterface = "lo"
                }));
            return Ok;
        }
        public static void StopSearchReaderIP() { }

        // the MAC goes out scrambled (each byte XOR 0xA5); the reader with that MAC answers with the same bytes,
        // loads its factory defaults and reboots
        public static void SendFactoryDefaultBroadcast(ref byte[] scrambledMACAddress)
        {
            var scrambled = scrambledMACAddress = (scrambledMACAddress ?? []).Select(b => (byte)(b ^ 0xA5)).ToArray();
            if (s_onNetwork is not { } reader || !scrambled.Select(b => (byte)(b ^ 0xA5)).SequenceEqual(Mac)) return;
            lock (reader._lock) reader.FactoryReset();
            if (s_factoryDefaultBroadcast is { } answer) Post(() => answer(0, [.. scrambled], "factory defaults loaded, rebooting"));
        }

        void FactoryReset()
        {
            for (var i = 0; i < ParameterSets; i++) _sets[i] = new Settings();
            (_defaultSet, _configPassword, _rebootedAt) = (0, "", DateTime.UtcNow);
            Reboot();
        }

        public static void SetResultHandlerFoundReaderIP(FoundReaderIPHandler handler) => s_foundReaderIP = handler;
        public static void SetResultHandlerSendFactoryDefaultBroadcast(FactoryDefaultBroadcastHandler handler) => s_factoryDefaultBroadcast = handler;
        #endregion

        #region settings kept per parameter set
        sealed class Settings
        {
            public Dictionary<tConfigId, uint> Cfg = Enum.GetValues<tConfigId>().ToDictionary(id => id, id => id switch
            {
                tConfigId.CONFIG_ID_TAG_COMM_INITIAL_Q => 4u,
                tConfigId.CONFIG_ID_TAG_COMM_COMMUNICATION_AUTO_Q => 1u,
                tConfigId.CONFIG_ID_TAG_COMM_COMMUNICATION_PROFILE => 1u,
                tConfigId.TS_LED_PWM => 100u,
                tConfigId.KRAI3AntennaProperty => 2u,
                _ => 0u
            });
            // in quarter dB
            public byte[] Erp = [0, 100, 100, 100, 100], CableLoss = new byte[Ports + 1];
            public sbyte[] Gain = new sbyte[Ports + 1];
            public byte Sel, Session = 1, Target, Antenna;
            public tCommunicationStandard Standard = (tCommunicationStandard)2;
            public uint Frequency;
            public Filter[] Filter = new Filter[Filters];
            public tQueryXY[] QueryXY = [];
            public tLEDMode LedMode;
            public tExtendedResultFlagMask ExtendedResultFlag;
            public tPortMultiplexAndExposureTimeListEntry[] Multiplex = [new() { eAntennaPort = tAntennaPortMask.ap1, uwExposureTime = 100 }];
            public Dictionary<byte, byte[]> EtsiChannels = [];
            public Dictionary<byte, byte[][]> ActionLists = [];
            public Dictionary<(byte, byte, byte), byte> InputActionLists = [];

            // arrays other than the per-port ones are replaced, never changed in place
            public Settings Clone()
            {
                var c = (Settings)MemberwiseClone();
                c.Cfg = new(Cfg); c.Erp = [.. Erp]; c.CableLoss = [.. CableLoss]; c.Gain = [.. Gain]; c.Filter = [.. Filter];
                c.EtsiChannels = new(EtsiChannels); c.ActionLists = new(ActionLists); c.InputActionLists = new(InputActionLists);
                return c;
            }
        }

        record struct Filter(tOnOffFlag OnOff, byte Target, byte Action, tTagMemoryBank Bank, uint BitPointer, byte BitLength, byte[] Mask);

        readonly Settings[] _sets = Enumerable.Range(0, ParameterSets).Select(_ => new Settings()).ToArray();
        Settings _activeSettings = new();
        byte _activeSet, _defaultSet;

        uint Cfg(tConfigId id) => _activeSettings.Cfg[id];

        public tReaderErrorCode GetActiveParameterSet() => Reply(() => _activeSet);
        public tReaderErrorCode GetDefaultParameterSet() => Reply(() => _defaultSet);
        public tReaderErrorCode SetActiveParameterSet(byte parameterSet) => Flag(() =>
        {
            if (parameterSet >= ParameterSets) return OutOfRange;
            (_activeSet, _activeSettings) = (parameterSet, _sets[parameterSet].Clone());
            return Done;
        });
        public tReaderErrorCode SetDefaultParameterSet(byte parameterSet) =>
            Flag(() => parameterSet >= ParameterSets ? OutOfRange : Set(ref _defaultSet, parameterSet));
        public tReaderErrorCode SaveActiveParameterSet() => Flag(() => { _sets[_activeSet] = _activeSettings.Clone(); return Done; });
        public tReaderErrorCode LoadFactoryDefaults(bool allParameterSets, byte parameterSet) => Flag(() =>
        {
            if (!allParameterSets && parameterSet >= ParameterSets) return OutOfRange;
            for (var i = 0; i < ParameterSets; i++)
                if (allParameterSets || i == parameterSet) _sets[i] = new Settings();
            if (allParameterSets || parameterSet == _activeSet) _activeSettings = new Settings();
            return Done;
        });

        static tResultFlag Set<T>(ref T field, T value) { field = value; return Done; }

        // any id of a known group is kept, also one without a name
        static bool IsConfigId(tConfigId id) => Enum.IsDefined((tConfigIdGroup)((uint)id & 0xF000)) && (uint)id <= 0xFFFF;
        public tReaderErrorCode GetParameterByConfigId(tConfigId configID) => Reply(() =>
            IsConfigId(configID) ? (Done, configID, _activeSettings.Cfg.GetValueOrDefault(configID)) : (OutOfRange, configID, 0u));
        public tReaderErrorCode SetParameterByConfigId(tConfigId configID, uint value) => Reply(() =>
        {
            if (!IsConfigId(configID)) return (OutOfRange, configID);
            _activeSettings.Cfg[configID] = value;
            return (Done, configID);
        });

        static readonly (byte Profile, string Description)[] Profiles = [(0, "Tari 25 us, FM0, BLF 40 kHz"), (1, "Tari 25 us, Miller 4, BLF 250 kHz"), (2, "Tari 12.5 us, Miller 2, BLF 320 kHz"), (3, "Tari 6.25 us, FM0, BLF 640 kHz")];
        public tReaderErrorCode GetProfileList() =>
            Reply(() => Profiles.Select(p => new tProfileListEntry { ubProfile = p.Profile, sDescription = p.Description }).ToArray());
        public tReaderErrorCode GetProfile() => Reply(() => (byte)Cfg(tConfigId.CONFIG_ID_TAG_COMM_COMMUNICATION_PROFILE));
        public tReaderErrorCode SetProfile(byte profile) => Flag(() =>
        {
            if (Profiles.All(p => p.Profile != profile)) return tResultFlag.RCP_ERR_NO_PROFILE;
            _activeSettings.Cfg[tConfigId.CONFIG_ID_TAG_COMM_COMMUNICATION_PROFILE] = profile;
            return Done;
        });
        public tReaderErrorCode GetInitialQ() => Reply(() => (byte)Cfg(tConfigId.CONFIG_ID_TAG_COMM_INITIAL_Q));
        public tReaderErrorCode SetInitialQ(byte initialQ) => Flag(() =>
        {
            if (initialQ > 15) return OutOfRange;
            _activeSettings.Cfg[tConfigId.CONFIG_ID_TAG_COMM_INITIAL_Q] = initialQ;
            return Done;
        });
        public tReaderErrorCode GetSelSessionAndTarget() => Reply(() => (_activeSettings.Sel, _activeSettings.Session, _activeSettings.Target));
        public tReaderErrorCode SetSelSessionAndTarget(byte sel, byte session, byte target) => Flag(() =>
        {
            if (sel > 3 || session > 3 || target > 1) return OutOfRange;
            (_activeSettings.Sel, _activeSettings.Session, _activeSettings.Target) = (sel, session, target);
            return Done;
        });

        public tReaderErrorCode GetSelectFilterData(byte selectFilter) => Cmd<ResultHandler<tResultFlag, byte, tOnOffFlag, byte, byte, tTagMemoryBank, uint, byte, byte[]>>(h =>
        {
            if (selectFilter >= Filters) return () => h(this, OutOfRange, selectFilter, 0, 0, 0, 0, 0, 0, []);
            var f = _activeSettings.Filter[selectFilter];
            return () => h(this, Done, selectFilter, f.OnOff, f.Target, f.Action, f.Bank, f.BitPointer, f.BitLength, [.. f.Mask ?? []]);
        });
        public tReaderErrorCode SetSelectFilterData(byte selectFilter, tOnOffFlag onOffFlag, byte target, byte action, tTagMemoryBank memoryBank, uint bitPointer, byte maskBitLength, byte[] maskData) =>
            maskData == null || maskData.Length * 8 < maskBitLength ? WrongParameters : Reply(() =>
            {
                if (selectFilter >= Filters || action > 7 || (byte)memoryBank > 3) return (OutOfRange, selectFilter);
                _activeSettings.Filter[selectFilter] = new(onOffFlag, target, action, memoryBank, bitPointer, maskBitLength, [.. maskData]);
                return (Done, selectFilter);
            });
        public tReaderErrorCode GetSelectFilterOnOff(byte selectFilter) => Reply(() =>
            selectFilter < Filters ? (Done, selectFilter, _activeSettings.Filter[selectFilter].OnOff) : (OutOfRange, selectFilter, tOnOffFlag.OOF_OFF));
        public tReaderErrorCode SetSelectFilterOnOff(byte selectFilter, tOnOffFlag onOffFlag) => Reply(() =>
        {
            if (selectFilter >= Filters) return (OutOfRange, selectFilter);
            _activeSettings.Filter[selectFilter].OnOff = onOffFlag;
            return (Done, selectFilter);
        });

        public tReaderErrorCode GetQueryXY() => Reply(() => (Done, _activeSettings.QueryXY.Select(q => q with { rgubFlxMask = [.. q.rgubFlxMask ?? []] }).ToArray()));
        public tReaderErrorCode SetQueryXY(tQueryXY[] queryXYs) => queryXYs == null ? WrongParameters
            : Flag(() => Set(ref _activeSettings.QueryXY, queryXYs.Select(q => q with { rgubFlxMask = [.. q.rgubFlxMask ?? []] }).ToArray()));

        public tReaderErrorCode GetLEDMode() => Reply(() => (Done, _activeSettings.LedMode));
        public tReaderErrorCode SetLEDMode(tLEDMode ledMode) => Flag(() => Set(ref _activeSettings.LedMode, ledMode));
        public tReaderErrorCode GetExtendedResultFlag() => Reply(() => _activeSettings.ExtendedResultFlag);
        public tReaderErrorCode SetExtendedResultFlag(tExtendedResultFlagMask extendedResultFlag) =>
            Flag(() => Set(ref _activeSettings.ExtendedResultFlag, extendedResultFlag));

        public tReaderErrorCode GetPortMultiplexSequenceAndExposureTime() => Reply(() => _activeSettings.Multiplex.ToArray());
        public tReaderErrorCode SetPortMultiplexSequenceAndExposureTime(tPortMultiplexAndExposureTimeListEntry[] portMultiplexAndExposureTimeList) =>
            portMultiplexAndExposureTimeList == null ? WrongParameters : Flag(() => Set(ref _activeSettings.Multiplex, portMultiplexAndExposureTimeList.ToArray()));

        public tReaderErrorCode GetERPPower(byte port) => Reply(() => IsPort(port) ? (Done, port, _activeSettings.Erp[port]) : (OutOfRange, port, (byte)0));
        public tReaderErrorCode SetERPPower(byte port, byte power) => Reply(() => IsPort(port) ? (Set(ref _activeSettings.Erp[port], power), port) : (OutOfRange, port));
        public tReaderErrorCode GetCableLossAndAntennaGain(byte port) => Reply(() =>
            IsPort(port) ? (Done, port, _activeSettings.CableLoss[port], _activeSettings.Gain[port]) : (OutOfRange, port, (byte)0, (sbyte)0));
        public tReaderErrorCode SetCableLossAndAntennaGain(byte port, byte cableLoss, sbyte antennaGain) => Reply(() =>
        {
            if (!IsPort(port)) return (OutOfRange, port);
            (_activeSettings.CableLoss[port], _activeSettings.Gain[port]) = (cableLoss, antennaGain);
            return (Done, port);
        });
        public tReaderErrorCode GetETSIPortChannelList(byte port) => Reply(() =>
            IsPort(port) ? (Done, port, _activeSettings.EtsiChannels.TryGetValue(port, out var c) ? [.. c] : new byte[] { 4, 7, 10, 13 }) : (OutOfRange, port, []));
        public tReaderErrorCode SetETSIPortChannelList(byte port, byte[] channelList) => channelList == null ? WrongParameters : Reply(() =>
            IsPort(port) && channelList.All(c => c is >= 1 and <= 15) ? (Set(ref _activeSettings.EtsiChannels, new(_activeSettings.EtsiChannels) { [port] = [.. channelList] }), port) : (OutOfRange, port));

        public tReaderErrorCode GetAntennaList() =>
            Reply(() => (byte)(tAntennaPortMask.ap1 | tAntennaPortMask.ap2 | tAntennaPortMask.ap3 | tAntennaPortMask.ap4));
        // 0: all ports, 1-4: only that port
        public tReaderErrorCode SetAntenna(byte antenna) => Flag(() => antenna <= Ports ? Set(ref _activeSettings.Antenna, antenna) : OutOfRange);
        public tReaderErrorCode SetFrequency(uint frequency) =>
            Flag(() => frequency is 0 or (>= 840000 and <= 960000) ? Set(ref _activeSettings.Frequency, frequency) : tResultFlag.RCP_ERR_NO_FRQ);
        uint Frequency => _activeSettings.Frequency != 0 ? _activeSettings.Frequency : 865100 + 200u * ((_activeSettings.EtsiChannels.TryGetValue(1, out var c) && c.Length > 0 ? c[0] : 4u) - 1);

        public tReaderErrorCode GPIOSetActionlist(byte actionlist, byte[][] actions) => actions == null || actions.Any(a => a == null) ? WrongParameters
            : Reply(() => (Set(ref _activeSettings.ActionLists, new(_activeSettings.ActionLists) { [actionlist] = actions.Select(a => a.ToArray()).ToArray() }), actionlist));
        public tReaderErrorCode GPIOGetActionlist(byte actionlist) => Reply(() =>
            (Done, actionlist, _activeSettings.ActionLists.TryGetValue(actionlist, out var a) ? a.Select(x => x.ToArray()).ToArray() : []));
        public tReaderErrorCode GPIOAddActionToActionlist(byte actionlist, byte[] action) => action == null ? WrongParameters : Reply(() =>
            (Set(ref _activeSettings.ActionLists, new(_activeSettings.ActionLists) { [actionlist] = [.. _activeSettings.ActionLists.GetValueOrDefault(actionlist, []), [.. action]] }), actionlist));
        public tReaderErrorCode GPIOClearActionlist(byte actionlist) => Reply(() =>
        {
            _activeSettings.ActionLists = new(_activeSettings.ActionLists);
            _activeSettings.ActionLists.Remove(actionlist);
            return (Done, actionlist);
        });
        public tReaderErrorCode GPIOAssignInputToActionlist(byte ioCard, byte input, byte edge, byte actionlist) => Reply(() =>
            ioCard != 0 || input >= Inputs ? (tResultFlag.FLAG_INVALID_IO_CONFIGURATION, ioCard, input, edge) : (Set(ref _activeSettings.InputActionLists, new(_activeSettings.InputActionLists) { [(ioCard, input, edge)] = actionlist }), ioCard, input, edge));
        #endregion

        #region device state
        tCommandFunctionMode _mode;
        bool _carrier;
        static readonly tCommunicationStandard[] Standards = [(tCommunicationStandard)2, (tCommunicationStandard)3, (tCommunicationStandard)4, (tCommunicationStandard)6, (tCommunicationStandard)12, (tCommunicationStandard)13];
        long _timeOffset;
        string _licenseKey = "", _configPassword = "";
        bool _configUnlocked;
        uint _errorStatus;
        DateTime _boot = DateTime.UtcNow;
        readonly DateTime[] _outputOnUntil = new DateTime[Outputs];
        readonly Dictionary<byte, DateTime> _ledOnUntil = [];
        DateTime _buzzerUntil;
        uint _firmwareLength;
        ushort _firmwareCrc;
        List<byte> _firmware;
        byte[] _firmwareImage = [];

        public tReaderErrorCode GetMode() => Reply(() => _mode);
        public tReaderErrorCode SetMode(tCommandFunctionMode commandFunctionMode) => Flag(() =>
        {
            if (!Enum.IsDefined(commandFunctionMode)) return OutOfRange;
            if (commandFunctionMode != _mode) (_carrier, _open) = (false, null);
            return Set(ref _mode, commandFunctionMode);
        });
        public tReaderErrorCode CarrierOnOff(tOnOffFlag onOffFlag) => Flag(() => Set(ref _carrier, onOffFlag == tOnOffFlag.OOF_ON));
        public tReaderErrorCode SelectFrequencyAndSwitchCarrierOn() => Reply(() => { _carrier = true; return (Done, Frequency, (ushort)4000); });
        public tReaderErrorCode GetCommunicationStandardList() => Reply(() => (Done, Standards.ToArray()));
        public tReaderErrorCode GetCommunicationStandard() => Reply(() => _activeSettings.Standard);
        public tReaderErrorCode SetCommunicationStandard(tCommunicationStandard communicationStandard) =>
            Flag(() => Standards.Contains(communicationStandard) ? Set(ref _activeSettings.Standard, communicationStandard) : tResultFlag.RCP_ERR_NO_STD);

        public tReaderErrorCode GetTime() => Reply(() => (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() + _timeOffset));
        public tReaderErrorCode SetTime(int time) => Flag(() => Set(ref _timeOffset, time - DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
        public tReaderErrorCode GetUptimeInMilliseconds() => Reply(() => (uint)(DateTime.UtcNow - _boot).TotalMilliseconds);
        public tReaderErrorCode GetUptimeInSeconds() => Reply(() => (Done, (uint)(DateTime.UtcNow - _boot).TotalSeconds));
        // hundredths of a degree Celsius, warming up over the first 80 minutes
        public tReaderErrorCode GetTemperature() => Reply(() => (short)(3400 + Math.Min(800, (DateTime.UtcNow - _boot).TotalMinutes * 10) + Rnd.Next(100)));
        // noise level in hundredths of a dB, a little different on each channel
        public tReaderErrorCode GetNoiseValue() => Reply(() => (Done, (byte)Rnd.Next(2, 6), (short)(-8600 + Frequency / 100 % 5 * 40 + Rnd.Next(-25, 26))));
        public tReaderErrorCode MeasureTxPower() => Reply(() => _carrier ? _activeSettings.Erp[Math.Max((byte)1, _activeSettings.Antenna)] / 4f - 0.05f + (float)Rnd.NextDouble() * 0.1f : 0f);
        public tReaderErrorCode MeasureRxPower() => Reply(RxPower);
        static float RxPower() => -62f + (float)Rnd.NextDouble();
        public tReaderErrorCode MeasureVSWR() => Reply(() => 1.15f + (float)Rnd.NextDouble() * 0.05f);

        public tReaderErrorCode GetSwVersion() => Reply(() => ((ushort)4, (ushort)0, (ushort)0, 1u));
        public tReaderErrorCode GetSwVersionEx() => Reply(() => ((ushort)4, (ushort)0, (ushort)0, "stand-in"));
        public tReaderErrorCode GetHwVersion() => Reply(() => ("simulated controller", "simulated power amplifier", new[] { "simulated UHF front end" }));
        public tReaderErrorCode GetDeviceSerialNumber() => Reply(() => (Done, SerialNumber, "A"));
        public tReaderErrorCode GetDeviceTypeNumber() => Reply(() => (Done, TypeNumber));
        public tReaderErrorCode GetErrorStatus() => Reply(() => _errorStatus);
        public tReaderErrorCode ClearErrorStatus() => Flag(() => Set(ref _errorStatus, 0u));

        public tReaderErrorCode GetLicenseKey() => Reply(() => _licenseKey);
        // the reader's licence check: no key is valid, the licence stays empty
        public tReaderErrorCode SetLicenseKey(string licenseKey) => Flag(() => tResultFlag.RCP_ERR_WRONG_LICENSE_KEY);
        public tReaderErrorCode SetConfigPassword(string password, string newPassword) => newPassword == null ? WrongParameters
            : Flag(() => (password ?? "") == _configPassword ? Set(ref _configPassword, newPassword) : tResultFlag.RCP_ERR_ACCESS);
        public tReaderErrorCode EnterConfigPassword(string password) =>
            Flag(() => (_configUnlocked = (password ?? "") == _configPassword) ? Done : tResultFlag.RCP_ERR_ACCESS);

        public tReaderErrorCode FirmwareUpdatePrepare(uint length, ushort crc) =>
            Flag(() => { (_firmwareLength, _firmwareCrc, _firmware) = (length, crc, new List<byte>((int)Math.Min(length, 1u << 24))); return Done; });
        public tReaderErrorCode FirmwareUpdateTransmitData(byte[] data) => data == null ? WrongParameters : Flag(() =>
        {
            if (_firmware == null) return tResultFlag.RCP_ERR_NON_SPEC;
            _firmware.AddRange(data);
            return Done;
        });
        // keeps the image; one that does not have the announced length sets error status bit 0
        public tReaderErrorCode FirmwareUpdateFlash() => Flag(() =>
        {
            if (_firmware == null) return tResultFlag.RCP_ERR_NON_SPEC;
            if (_firmware.Count != _firmwareLength) _errorStatus |= 1;
            (_firmwareImage, _firmware) = (_firmware.ToArray(), null);
            return Done;
        });

        // custom command 68 reboots (answer through the RebootSystem handler); every other custom command
        // answers through the ReaderCustomCommand handler (CRRU4.Ini.cs)
        const ushort RebootCustomCommand = 68;
        public tReaderErrorCode ReaderCustomCommand(ushort customCommand, byte[] data) =>
            customCommand == RebootCustomCommand ? Flag(Reboot, nameof(RebootSystem)) : Reply(() => (customCommand, CustomAnswer(customCommand, data ?? [])));

        public tReaderErrorCode RebootSystem(ushort data) => Flag(Reboot);
        tResultFlag Reboot()
        {
            StopRunning();
            (_boot, _mode, _carrier, _open, _activeSet, _configUnlocked) = (DateTime.UtcNow, tCommandFunctionMode.CFM_BASIC_MODE, false, null, _defaultSet, false);
            _activeSettings = _sets[_defaultSet].Clone();
            return Done;
        }

        public tReaderErrorCode GPIOSetOutput(byte ioCard, byte output, ushort duration) => Reply(() =>
        {
            if (ioCard != 0 || output >= Outputs) return (tResultFlag.FLAG_INVALID_IO_CONFIGURATION, ioCard, output);
            _outputOnUntil[output] = Until(duration);
            return (Done, ioCard, output);
        });
        // duration in ms; 0 switches off, 0xFFFF keeps it on
        static DateTime Until(ushort duration) => duration == 0 ? default : duration == ushort.MaxValue ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(duration);
        public tReaderErrorCode GPIOGetIOData(byte ioCard) => Cmd<ResultHandler<tResultFlag, byte, ushort, ushort, ushort, ushort, ushort>>(h =>
        {
            if (ioCard != 0) return () => h(this, tResultFlag.FLAG_INVALID_IO_CONFIGURATION, ioCard, 0, 0, 0, 0, 0);
            var now = DateTime.UtcNow;
            var outputs = (ushort)Enumerable.Range(0, Outputs).Where(i => _outputOnUntil[i] > now).Sum(i => 1 << i);
            return () => h(this, Done, ioCard, 0, 0, 0, outputs, outputs);
        });
        public tReaderErrorCode SetLED(byte ledNumber, ushort duration) => Reply(() => { _ledOnUntil[ledNumber] = Until(duration); return (Done, ledNumber); });
        public tReaderErrorCode ActivateBuzzer(ushort duration) => Flag(() => Set(ref _buzzerUntil, Until(duration)));
        #endregion

        #region antenna modules
        // ID: connection group << 12 | type << 6 | frequency range << 3 | revision. Port 1: an antenna with four LEDs and
        // switchable polarisation (group 10, type 0), port 2: a cascade of three antennas (group 10, type 1), port 3: an
        // antenna with three directions (group 11, type 5); port 4: none. The polarisation or directions of a port are
        // kept under its config id KRAI<port>AntennaProperty (bits: left 1, centre 2, right 4; port 3 starts at centre).
        static readonly Dictionary<byte, (ushort Id, byte Antennas)> Modules = new() { [1] = (0xA001, 1), [2] = (0xA041, 3), [3] = (0xB141, 3) };
        const byte LedModulePort = 1, ModuleLeds = 4;
        readonly DateTime[] _moduleLedOnUntil = new DateTime[ModuleLeds];

        tResultFlag Module(byte port) => Modules.ContainsKey(port) ? Done : IsPort(port) ? tResultFlag.RCP_ERR_NO_ANT : OutOfRange;
        // port 0: all ports
        public tReaderErrorCode KRAIInitializePort(byte port) => Reply(() => (port == 0 ? Done : Module(port), port));
        public tReaderErrorCode KRAIGetPortInfo(byte port) => Reply(() =>
            Modules.TryGetValue(port, out var m) ? (Done, port, m.Id, m.Antennas) : (Module(port), port, (ushort)0, (byte)0));
        // led: 0-based
        public tReaderErrorCode KRAISetLED(byte port, byte led, ushort time) => Reply(() =>
            port != LedModulePort ? (Module(port) is var f && f != Done ? f : OutOfRange, port, led)
            : led >= ModuleLeds ? (OutOfRange, port, led) : (Set(ref _moduleLedOnUntil[led], Until(time)), port, led));
        // the firmware of the reader's antenna interface
        public tReaderErrorCode KRAIGetSwVersion() => Cmd<ResultHandler<tResultFlag, ushort, ushort, ushort, uint>>(h => () => h(this, Done, 1, 2, 0, 7));
        #endregion
    }
}
