/*
 * Describes antenna ports for display and for per-port settings. Each port has a localized label,
 * a port number and an enum value. Shared static instances and two lists cover Off and ports 1 to
 * 4. The int constructor accepts any number and marks values outside the enum as faulty, while the
 * per-port settings are plain mutable properties.
 */
using System.Collections.Generic;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    public class AntennaPortClass : PropertyChangedBase
    {
        /// <summary>
        /// The numbers equal the port numbers: Off is -1, All is 0, and AntennaPort1 to
        /// AntennaPort4 are 1 to 4.
        /// </summary>
        public enum EnumAntennaPort
        {
            AntennaPortOff = -1,
            AntennaPortAll,
            AntennaPort1,
            AntennaPort2,
            AntennaPort3,
            AntennaPort4
        }

        public string Key { get; }

        public EnumAntennaPort Value { get; }

        public static AntennaPortClass AntennaPortOff { get; } =
            new AntennaPortClass(EnumAntennaPort.AntennaPortOff);

        public static AntennaPortClass AntennaPortAll { get; } =
            new AntennaPortClass(EnumAntennaPort.AntennaPortAll);

        public static AntennaPortClass AntennaPort1 { get; } =
            new AntennaPortClass(EnumAntennaPort.AntennaPort1);

        public static AntennaPortClass AntennaPort2 { get; } =
            new AntennaPortClass(EnumAntennaPort.AntennaPort2);

        public static AntennaPortClass AntennaPort3 { get; } =
            new AntennaPortClass(EnumAntennaPort.AntennaPort3);

        public static AntennaPortClass AntennaPort4 { get; } =
            new AntennaPortClass(EnumAntennaPort.AntennaPort4);

        /// <summary>
        /// Neither list contains AntennaPortAll, and the second list puts Off first.
        /// </summary>
        public static List<AntennaPortClass> AntennaPorts1To4 { get; } =
            new List<AntennaPortClass>
            {
                AntennaPort1,
                AntennaPort2,
                AntennaPort3,
                AntennaPort4,
            };

        public static List<AntennaPortClass> AntennaPorts1To4Off { get; } =
            new List<AntennaPortClass>
            {
                AntennaPortOff,
                AntennaPort1,
                AntennaPort2,
                AntennaPort3,
                AntennaPort4,
            };

        public int Port { get; }

        /// <summary>
        /// These settings are nullable, with null meaning not set, and they raise no change
        /// notification; because the static instances are shared, setting a value on one of them
        /// changes it for every user of that instance.
        /// </summary>
        public int? KRAIID { get; set; }

        public int? MaxPortPower { get; set; }

        public int? CableLoss { get; set; }

        public int? AntennaGain { get; set; }

        public bool Faulty { get; }

        private bool _tabApplicationChecked;

        public bool TabApplicationChecked
        {
            get => _tabApplicationChecked;
            set => Set(ref _tabApplicationChecked, value);
        }

        /// <summary>
        /// Casting any int to the enum always succeeds, so a port number such as 7 reaches the
        /// private constructor and gets the localized Unknown text with "(7)" as its Key and Faulty
        /// set to true.
        /// </summary>
        internal AntennaPortClass(int antennaPort)
            : this((EnumAntennaPort)antennaPort)
        {
            Port = antennaPort;
        }

        private AntennaPortClass(EnumAntennaPort antennaPort)
        {
            // Ports 1 to 4 get the localized antenna-port text followed by the number; for
            // example, AntennaPort3 gives that text plus " 3".
            Key = antennaPort switch
            {
                EnumAntennaPort.AntennaPortOff => Properties.Resources.Off,
                EnumAntennaPort.AntennaPortAll => Properties.Resources.All,
                EnumAntennaPort.AntennaPort1 => $"{Properties.Resources.AntennaPort} {(int)antennaPort}",
                EnumAntennaPort.AntennaPort2 => $"{Properties.Resources.AntennaPort} {(int)antennaPort}",
                EnumAntennaPort.AntennaPort3 => $"{Properties.Resources.AntennaPort} {(int)antennaPort}",
                EnumAntennaPort.AntennaPort4 => $"{Properties.Resources.AntennaPort} {(int)antennaPort}",
                _ => $"{Properties.Resources.Unknown} ({(int)antennaPort})"
            };
            Faulty = antennaPort switch
            {
                EnumAntennaPort.AntennaPortOff => false,
                EnumAntennaPort.AntennaPortAll => false,
                EnumAntennaPort.AntennaPort1 => false,
                EnumAntennaPort.AntennaPort2 => false,
                EnumAntennaPort.AntennaPort3 => false,
                EnumAntennaPort.AntennaPort4 => false,
                _ => true
            };
            Port = (int)antennaPort;
            Value = antennaPort;
        }

        /// <summary>
        /// The caller supplies the label directly, and Faulty stays false whatever value is given.
        /// </summary>
        public AntennaPortClass(string key, EnumAntennaPort value)
        {
            Key = key;
            Port = (int)value;
            Value = value;
        }
    }
}
