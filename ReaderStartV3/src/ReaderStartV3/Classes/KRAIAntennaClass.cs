/*
 * Decodes a 16-bit antenna ID into revision, frequency range and antenna type, then derives a
 * description and capability flags from the type. The constructor does all decoding once. For each
 * capability present, it adds a localized line to PropertyList and creates the matching settings
 * object (LED configs, polarization flags or direction flags), leaving the others null.
 * GetAntennaProperty later turns a 1-based property number into a display name, using whichever
 * capability is checked first. Two nested bindable classes hold the chosen direction and
 * polarization flags.
 */
using System;
using Caliburn.Micro;
using System.Collections.Generic;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    public class KRAIAntennaClass : PropertyChangedBase
    {
        public enum EnumKRAIConnection : ushort
        {
            I2C    = 0x05,
            DiSEqC = 0x0A,
            KRAIv2 = 0x0B
        }

        /// <summary>
        /// Each value combines the ID's top four bits, shifted left by 6, with its six type bits,
        /// matching the 10-bit value the constructor extracts. The high parts 5, 10 and 11 equal
        /// the I2C, DiSEqC and KRAIv2 connection values. The low parts follow the numbering of
        /// EnumKRAIDiSEqCType or EnumKRAII2CType.
        /// </summary>
        public enum EnumKRAIType : ushort
        {
            WiRa70        = (10 << 6) | 0,
            SMSH          = (10 << 6) | 1,
            WiRa30CSB     = (10 << 6) | 2,
            SMSHHG        = (10 << 6) | 3,
            WRA7070       = (10 << 6) | 4,
            Gen3_ARU      = ( 5 << 6) | 0,
            Gen3_ARU_CSB  = ( 5 << 6) | 1,
            Gen3_ARU_InLane = (5 << 6) | 2,
            Gen4_ARU      = (11 << 6) | 5,
            SMSHHGV2      = (11 << 6) | 6
        }

        public enum EnumKRAIDiSEqCType : ushort
        {
            WiRa70        = 0,
            SMSH          = 1,
            WiRa30CSB     = 2,
            SMSHHG        = 3,
            WRA7070       = 4,
            ARUGen4       = 5,
            SMSHHGV2      = 6
        }

        public enum EnumKRAII2CType : ushort
        {
            ARUGen3       = 0,
            ARUGen3CSB    = 1,
            ARUGen3InLane = 2
        }

        /// <summary>
        /// Only 0, 1 and 7 are named here, although the three frequency bits can also hold 2 to 6.
        /// </summary>
        public enum EnumKRAIFrequency : ushort
        {
            ETSI    = 0,
            FCC     = 1,
            Global  = 7
        }

        [Flags]
        public enum EnumKRAIPolarization : ushort
        {
            RightHandCircular = 1 << 0,
            LeftHandCircular  = 1 << 1,
            Horizontal        = 1 << 2,
            Vertical          = 1 << 3
        }

        [Flags]
        public enum EnumKRAIDirection3Way : ushort
        {
            Left              = 1 << 0,
            Center            = 1 << 1,
            Right             = 1 << 2
        }

        [Flags]
        public enum EnumKRAIDirection4Way : ushort
        {
            Direction1        = 1 << 0,
            Direction2        = 1 << 1,
            Direction3        = 1 << 2,
            Direction4        = 1 << 3
        }

        private double _jumperCableLoss;

        /// <summary>
        /// Null unless the type is LEDable; in that case it holds four default entries.
        /// </summary>
        public BindableCollection<KRAIAntennaLEDConfigClass> LEDConfig { get; }

        /// <summary>
        /// Nullable for binding but stored as double: assigning null stores 0, so the getter never
        /// returns null.
        /// </summary>
        public double? JumperCableLoss
        {
            get => _jumperCableLoss;
            set => Set(ref _jumperCableLoss, value ?? 0);
        }

        /// <summary>
        /// ID bit layout: bits 0-2 hold the revision, 3-5 the frequency, 6-11 the type and 12-15
        /// the high part that EnumKRAIType also includes. This gives masks 0x0007, 0x0038, 0x0FC0
        /// and 0xF000.
        /// </summary>
        public const ushort RevisionShift  = 0;
        public const ushort RevisionMask   = 7 << RevisionShift;

        public const ushort FrequencyShift = RevisionShift + 3;
        public const ushort FrequencyMask  = 7 << FrequencyShift;

        public const ushort TypeShift      = FrequencyShift + 3;
        public const ushort TypeMask       = 0x3F << TypeShift;

        public const ushort KRAIShift      = TypeShift + 6;
        public const ushort KRAIMask       = 0x0F << KRAIShift;

        public ushort ID { get; }
        public string IDAsHexString => $"0x{ID:X4}";

        public string FrequencyRangeAsString { get; }

        public int Revision { get; }

        public string Description { get; }

        public bool LEDable { get; }

        public bool Polarizationable { get; }

        public bool Directionable3Way { get; }

        public bool Directionable4Way { get; }

        public bool Cascadable { get; }

        public List<string> PropertyList { get; } = new List<string>();

        public int? AntennaGainInternal { get; }

        public byte AntennaCount { get; }
        public int? AttenuationInternal { get; }
        public EnumKRAIFrequency KRAIFrequency { get; }
        public EnumKRAIType KRAIType { get; }

        public bool Available => true;

        public KRAIAntennaPolarizationClass Polarization { get; }

        public KRAIAntenna3WayDirectionClass Direction3Way { get; }

        public KRAIAntenna4WayDirectionClass Direction4Way { get; }

        public KRAIAntennaClass(ushort id, byte antennaCount)
        {
            ID = id;
            AntennaCount = antennaCount;
            // The type is read together with the top four bits, so it is a 10-bit value. Example:
            // ID 0xA00A gives (0xA00A & 0xFFC0) >> 6 = 640 = 10 << 6, which is WiRa70. Its
            // frequency is (0x0008 >> 3) = 1, which is FCC, and its revision is 2.
            KRAIType = (EnumKRAIType)((ID & (KRAIMask | TypeMask)) >> TypeShift);
            KRAIFrequency = (EnumKRAIFrequency)((ID & FrequencyMask) >> FrequencyShift);
            Revision = (ID & RevisionMask) >> RevisionShift;
            // Frequency codes 2 to 6 have no name, so they produce the Unknown text with the raw
            // number, since an undefined enum value prints as its number.
            switch (KRAIFrequency)
            {
                case EnumKRAIFrequency.ETSI   : FrequencyRangeAsString = "ETSI"; break;
                case EnumKRAIFrequency.FCC    : FrequencyRangeAsString = "FCC"; break;
                case EnumKRAIFrequency.Global : FrequencyRangeAsString = "Global"; break;
                default                     : FrequencyRangeAsString = $"{Resources.Unknown} ({KRAIFrequency})"; break;
            }

            // Each known type enables exactly one of polarization, 3-way direction, 4-way
            // direction or cascading, and two types add LEDs. Only the cascadable types set
            // internal gain and attenuation. Unknown types keep every flag false and both internal
            // values null.
            switch (KRAIType)
            {
                case EnumKRAIType.WiRa70:
                    Description = "WiRa 70° KRAI";
                    LEDable = true;
                    Polarizationable = true;
                    break;                  

                case EnumKRAIType.SMSH:
                    Description = "SMSH KRAI";
                    Cascadable = true;
                    AntennaGainInternal = 21;
                    AttenuationInternal = 6;
                    break;

                case EnumKRAIType.WiRa30CSB:
                    Description = "WiRa 30° CSB KRAI";
                    Directionable3Way = true;
                    break;

                case EnumKRAIType.SMSHHG:
                    Description = "SMSH KRAI HighGain";
                    Cascadable = true;
                    AntennaGainInternal = 18;
                    AttenuationInternal = 6;
                    break;

                case EnumKRAIType.WRA7070:
                    Description = "WRA 7070 KRAI";
                    LEDable = true;
                    Polarizationable = true;
                    break;

                case EnumKRAIType.Gen4_ARU:
                    Description = "Gen4 ARU";
                    Directionable3Way = true;
                    break;

                case EnumKRAIType.SMSHHGV2:
                    Description = "SMSH KRAI HighGain v2";
                    Cascadable = true;
                    AntennaGainInternal = 18;
                    AttenuationInternal = 6;
                    break;

                case EnumKRAIType.Gen3_ARU:
                    Description = "Gen3 ARU";
                    Polarizationable = true;
                    break;

                case EnumKRAIType.Gen3_ARU_CSB:
                    Description = "Gen3 ARU-CSB";
                    Directionable3Way = true;
                    break;

                case EnumKRAIType.Gen3_ARU_InLane:
                    Description = "Gen3 ARU InLane";
                    Directionable4Way = true;
                    break;

                default                       :
                    Description  = $"{Resources.Unknown} ({KRAIType})";
                    break;
            }

            // Capability lines are added in a fixed order (LEDs, polarization, 3-way, 4-way,
            // cascadable), and PropertyList shows them in that order.
            if (LEDable)
            {
                PropertyList.Add(Resources.LEDsAvailable);
                LEDConfig = new BindableCollection<KRAIAntennaLEDConfigClass>
                {
                    new KRAIAntennaLEDConfigClass(),
                    new KRAIAntennaLEDConfigClass(),
                    new KRAIAntennaLEDConfigClass(),
                    new KRAIAntennaLEDConfigClass()
                };
            }

            if (Polarizationable)
            {
                Polarization = new KRAIAntennaPolarizationClass();
                PropertyList.Add(Resources.PolarizationAdjustable);
            }

            if (Directionable3Way)
            {
                PropertyList.Add(Resources.DirectionAdjustable3Way);
                Direction3Way = new KRAIAntenna3WayDirectionClass();
            }

            if (Directionable4Way)
            {
                PropertyList.Add(Resources.DirectionAdjustable4Way);
                Direction4Way = new KRAIAntenna4WayDirectionClass();
            }

            if (Cascadable)
            {
                PropertyList.Add(Resources.Cascadable);
            }
        }

        /// <summary>
        /// Checks capabilities in the order polarization, 3-way, 4-way, cascadable and uses the
        /// first one present; with none it returns null. The 1-based property number selects flag
        /// bit property-1, so 3 becomes 1 &lt;&lt; 2, which is Horizontal or Right. A number with
        /// no matching flag, such as 5 (value 16, beyond the four flags), gives the Unknown text.
        /// </summary>
        public string? GetAntennaProperty(int property)
        {
            string? prop = null;
            if (Polarizationable)
            {
                prop = (EnumKRAIPolarization)(1 << (property-1))
                switch
                {
                    EnumKRAIPolarization.RightHandCircular => Resources.RHCP,
                    EnumKRAIPolarization.LeftHandCircular => Resources.LHCP,
                    EnumKRAIPolarization.Horizontal => Resources.HP,
                    EnumKRAIPolarization.Vertical => Resources.VP,
                    _ => $"{Resources.Unknown} ({property})"
                };
            }
            else if (Directionable3Way)
            {
                prop = (EnumKRAIDirection3Way)(1 << (property-1))
                switch
                {
                    EnumKRAIDirection3Way.Left => Resources.Left,
                    EnumKRAIDirection3Way.Center => Resources.Center,
                    EnumKRAIDirection3Way.Right => Resources.Right,
                    _ => $"{Resources.Unknown} ({property})"
                };
            }
            else if (Directionable4Way)
            {
                prop = (EnumKRAIDirection4Way)(1 << (property-1))
                switch
                {
                    EnumKRAIDirection4Way.Direction1 => "1",
                    EnumKRAIDirection4Way.Direction2 => "2",
                    EnumKRAIDirection4Way.Direction3 => "3",
                    EnumKRAIDirection4Way.Direction4 => "4",
                    _ => $"{Resources.Unknown} ({property})"
                };
            }
            else if (Cascadable)
            {
                // Cascadable antennas just show the number itself, formatted with
                // Resources.Culture.
                prop = property.ToString(Resources.Culture);
            }
            return prop;
        }

        protected bool Equals(KRAIAntennaClass other)
        {
            // Type, frequency and revision are all decoded from ID, so equality in effect rests on
            // ID plus AntennaCount.
            return ID == other.ID && AntennaCount == other.AntennaCount && KRAIType == other.KRAIType && KRAIFrequency == other.KRAIFrequency && Revision == other.Revision;
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }

            return ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((KRAIAntennaClass) obj);
        }

        public override int GetHashCode()
        {
            // Uses only ID and Revision. Equal instances always share ID, so the hash stays
            // consistent with Equals even though AntennaCount is left out.
            return ID * 397 ^ Revision.GetHashCode();
        }

        public static bool operator ==(KRAIAntennaClass? left, KRAIAntennaClass? right)
        {
            // The static object.Equals treats two nulls as equal and a single null as unequal
            // before it calls the override.
            return Equals(left, right);
        }

        public static bool operator !=(KRAIAntennaClass? left, KRAIAntennaClass? right)
        {
            return !Equals(left, right);
        }
    }

    /// <summary>
    /// Holds one independent bindable flag per direction, so more than one can be set at once. Each
    /// setter notifies only when its value changes.
    /// </summary>
    public class KRAIAntenna3WayDirectionClass : PropertyChangedBase
    {
        private bool _left;
        private bool _center;
        private bool _right;

        public bool Left
        {
            get => _left;
            set => Set(ref _left, value);
        }

        public bool Center
        {
            get => _center;
            set => Set(ref _center, value);
        }

        public bool Right
        {
            get => _right;
            set => Set(ref _right, value);
        }
    }

    /// <summary>
    /// Follows the same pattern with one independent flag for each of the four polarizations.
    /// </summary>
    public class KRAIAntennaPolarizationClass : PropertyChangedBase
    {
        private bool _rhcp;
        private bool _lhcp;
        private bool _hp;
        private bool _vp;

        public bool RHCP
        {
            get => _rhcp;
            set => Set(ref _rhcp, value);
        }

        public bool LHCP
        {
            get => _lhcp;
            set => Set(ref _lhcp, value);
        }

        public bool HP
        {
            get => _hp;
            set => Set(ref _hp, value);
        }

        public bool VP
        {
            get => _vp;
            set => Set(ref _vp, value);
        }
    }
}
