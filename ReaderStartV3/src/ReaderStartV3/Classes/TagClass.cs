/*
 * Holds one tag, identified by its EPC, together with its read statistics as a bindable object
 * whose setters raise change notifications through Caliburn.Micro's PropertyChangedBase. The
 * constructor fixes the EPC and its text forms and splits the port/property byte, then sets the
 * counters and signal values through their properties so the derived values are filled from the
 * start. Setters such as RSSI, RSSIDBM, ColorValue and TagPhase also refresh the properties
 * computed from them. Equality and hashing use the EPC bit count, the EPC hex string and the
 * port/property byte; EPCComparer leaves out the port byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using ReaderStartV3.Globals;
using ReaderStartV3.Helper;
using RRU4DotNet;

using static ReaderStartV3.Classes.ConvertToISO17367Class;


namespace ReaderStartV3.Classes
{
  public class TagClass : PropertyChangedBase
  {
    #region Backing Properties

    private byte _colorValue;
    private ulong? _cycles;
    private ushort? _pc;
    private bool _pc_T;
    private ushort? _xpcW1;
    private ushort? _xpcW2;
    private DateTime _lastRead;
    private bool _readThisCycle;
    private ulong? _reads;
    private ulong? _nonReads;
    private byte _rssi;
    private byte _maxRSSI;
    private short _rssiDBM;
    private double _rssiDBMDouble;
    private double _minRSSIDBMDouble;
    private double _maxRSSIDBMDouble;
    private uint _timestamp;
    private double _frequency;
    private double _tagPhase;

    /// <summary>
    /// Bounds for ColorValue: BackColor has one brush for each value from 0 to 6, and
    /// DecrementColorValue stops at the lower bound.
    /// </summary>
    public const byte MaxColorValue = 6;
    public const byte MinColorValue = 0;

    #endregion

    public byte PortAndProperty { get; }
    public int Port { get; }
    public int Property { get; }
    public string PropertyAsString { get; }
    public Visibility PropertyAsStringVisibility { get; }
    public int PortAndPropertySort { get; }
    public string PortAndPropertyAsString { get; }
    /// <summary>
    /// BackColor is computed from _colorValue, so a real change must also notify BackColor or bound
    /// views keep the old brush.
    /// </summary>
    public byte ColorValue { get => _colorValue; set { if (Set(ref _colorValue, value)) NotifyOfPropertyChange("BackColor"); } }
    public ulong? Cycles { get => _cycles; set { Set(ref _cycles, value); } }

    /// <summary>
    /// The EPC of the tag, as a CEPC object.
    /// </summary>
    public RRU4DotNet.CEPC EPC { get; }

    /// <summary>
    /// The total number of bits received from the EPC data.
    /// </summary>
    public uint EPCBitCount { get; }

    /// <summary>
    /// The total number of words (16 bits) received from the EPC data.
    /// </summary>
    public byte EPCWordCount { get; }

    // The EPC as a HEX string like 3034257BF7194E4000001A85
    public string EPCAsString { get; }

    // Nicely-formatted EPC string.
    public string EPCAsFormattedString { get; }

    // UTF8 encoded string representation of the EPC. The first UTF16 word
    // in the EPC is actually the *end* of the string, so we have to re-
    // order the string here.
    // This will also be odd for tags with a prefix of 0x3034, since they
    // don't start with an ASCII character.
    public string EPCAsUTF8 { get; }

    /// EPC encoded using ISO17367 PC-code conventions
    public string EPCAsISO17367 { get; }

    public ushort? PC { get => _pc; set { Set(ref _pc, value); } }
    public bool PC_T { get => _pc_T; set { Set(ref _pc_T, value); } }
    public ushort? XPCW1 { get => _xpcW1; set { Set(ref _xpcW1, value); } }
    public ushort? XPCW2 { get => _xpcW2; set { Set(ref _xpcW2, value); } }
    public DateTime FirstRead { get; }
    public DateTime LastRead { get => _lastRead; set { Set(ref _lastRead, value); } }
    public bool ReadThisCycle { get => _readThisCycle; set { Set(ref _readThisCycle, value); } }
    public ulong? Reads { get => _reads; set { Set(ref _reads, value); } }
    public ulong? NonReads { get => _nonReads; set => Set(ref _nonReads, value); }
    /// <summary>
    /// Min and max are updated only when Set reports a changed value. Because _minRSSI starts at
    /// byte.MaxValue and _maxRSSI at 0, the first change sets both to that reading.
    /// </summary>
    public byte RSSI { get => _rssi; set { if (Set(ref _rssi, value)) { MinRSSI = Math.Min(_rssi, _minRSSI); MaxRSSI = Math.Max(_rssi, _maxRSSI); } } }
    public byte MinRSSI { get => _minRSSI; set { Set(ref _minRSSI, value); } }
    public byte MaxRSSI { get => _maxRSSI; set { Set(ref _maxRSSI, value); } }
    /// <summary>
    /// The short value is scaled by 1/100, so -6550 gives RSSIDBMDouble -65.5. Min and max are kept
    /// in the same way as RSSI, against the sentinels short.MaxValue and short.MinValue, and their
    /// setters refresh their own scaled doubles.
    /// </summary>
    public short RSSIDBM { get => _rssiDBM; set { if (Set(ref _rssiDBM, value)) { RSSIDBMDouble = _rssiDBM / 100.0; MinRSSIDBM = Math.Min(_rssiDBM, _minRSSIDBM); MaxRSSIDBM = Math.Max(_rssiDBM, _maxRSSIDBM); } } }
    public double RSSIDBMDouble { get => _rssiDBMDouble; set { Set(ref _rssiDBMDouble, value); } }
    public short MinRSSIDBM { get => _minRSSIDBM; set { if (Set(ref _minRSSIDBM, value)) { MinRSSIDBMDouble = _minRSSIDBM / 100.0; } } }
    public double MinRSSIDBMDouble { get => _minRSSIDBMDouble; set { Set(ref _minRSSIDBMDouble, value); } }
    public short MaxRSSIDBM { get => _maxRSSIDBM; set { if (Set(ref _maxRSSIDBM, value)) { MaxRSSIDBMDouble = _maxRSSIDBM / 100.0; } } }
    public double MaxRSSIDBMDouble { get => _maxRSSIDBMDouble; set { Set(ref _maxRSSIDBMDouble, value); } }
    /// <summary>
    /// Any value outside 0 to 6 has no brush and yields null.
    /// </summary>
    public Brush BackColor => _colorValue switch
    {
      MaxColorValue => GlobalBrushes.BasicReadingViewTagRead6Brush,
      5 => GlobalBrushes.BasicReadingViewTagRead5Brush,
      4 => GlobalBrushes.BasicReadingViewTagRead4Brush,
      3 => GlobalBrushes.BasicReadingViewTagRead3Brush,
      2 => GlobalBrushes.BasicReadingViewTagRead2Brush,
      1 => GlobalBrushes.BasicReadingViewTagRead1Brush,
      MinColorValue => GlobalBrushes.BasicReadingViewTagRead0Brush,
      _ => null,
    };
    public uint Timestamp { get => _timestamp; set { Set(ref _timestamp, value); } }
    public double Frequency { get => _frequency; set { Set(ref _frequency, value); } }
    public double TagPhase { get => _tagPhase; set { if (Set(ref _tagPhase, value)) NotifyOfPropertyChange("TagPhaseDisplay"); } }
    /// <summary>
    /// Derived from _tagPhase only, for example 45 gives -90, so the TagPhase setter raises this
    /// property's notification by hand.
    /// </summary>
    public double TagPhaseDisplay
    {
      get => _tagPhase * -2;
    }

    #region Constructors

    public TagClass(RRU4DotNet.CEPC epc) : this(epc, 0, 0, null, null, 0, 0, 0, 0, null, 0) { }
    public TagClass(RRU4DotNet.CEPC epc, byte portAndProperty) : this(epc, portAndProperty, 0, null, null, 0, 0, 0, 0, null, 0) { }
    public TagClass(RRU4DotNet.CEPC epc, byte portAndProperty, byte color, ulong? cycles, ulong? reads, byte rssi, uint timestamp, double frequency, double tagPhase, string propertyAsString, short rssiDBM)
    {


      // EPC attribute handling
      EPC = new RRU4DotNet.CEPC(epc.GetEPC());
      EPCAsString = EPC.ToString();
      EPCAsFormattedString = EPCToString.FormatNullEPC(EPC);
      // Reverses the word order and puts each word's high byte first. Words 0x4142, 0x4344 become
      // the bytes 0x43 0x44 0x41 0x42. The UTF-8 text is decoded from these bytes.
      List<ushort> reversedEpcWordList = EPC.GetEPC().Reverse().ToList();
      List<byte> reversedEpcByteList = new List<byte>();
      foreach (var epcWord in reversedEpcWordList)
      {
        reversedEpcByteList.AddRange(BitConverter.GetBytes(epcWord).Reverse());
      }

      EPCAsUTF8 = Encoding.UTF8.GetString(reversedEpcByteList.ToArray());
      // The converter is given the same reversed word order as the UTF-8 form.
      EPCAsISO17367 = ConvertToISO17367Class.Convert(reversedEpcWordList.ToArray());

      PortAndProperty = portAndProperty;
      // The low nibble is the port and the high nibble is the property, so 0x23 gives Port 3 and
      // Property 2.
      Port = portAndProperty & 0x0F;
      Property = portAndProperty >> 4;
      PropertyAsString = propertyAsString;
      PropertyAsStringVisibility = PropertyAsString == null ? Visibility.Collapsed : Visibility.Visible;
      // Swaps the nibbles so sorting orders by port first: 0x23 sorts as 0x32.
      PortAndPropertySort = (Port << 4) | Property;
      PortAndPropertyAsString = PropertyAsString == null ? $"{Port}" : $"{Port} ({PropertyAsString})";
      // Specific metadata
      ColorValue = color;
      Cycles = cycles;
      // Counted from the passed EPC in 16-bit words, so 6 words give 96 bits.
      EPCBitCount = epc.GetEPCWordLength() * 16u;
      EPCWordCount = epc.GetEPCWordLength();
      FirstRead = DateTime.Now;
      LastRead = DateTime.Now;
      Reads = reads;
      RSSI = rssi;
      RSSIDBM = rssiDBM;
      Timestamp = timestamp;
      Frequency = frequency;
      TagPhase = tagPhase;
    }
    #endregion

    #region Updates

    /// <summary>
    /// A null count starts at 1, and each counter stops at ulong.MaxValue instead of wrapping.
    /// </summary>
    public void IncrementReads() { Reads = (Reads == null) ? ((ulong)1) : (Reads == ulong.MaxValue ? ulong.MaxValue : Reads + 1); }
    public void IncrementNonReads() { NonReads = (NonReads == null) ? ((ulong)1) : (NonReads == ulong.MaxValue ? ulong.MaxValue : NonReads + 1); }
    public void ClearNonReads() { NonReads = null; }
    public void IncrementCycles() { Cycles = (Cycles == null) ? ((ulong)1) : (Cycles == ulong.MaxValue ? ulong.MaxValue : Cycles + 1); }
    public void DecrementColorValue()
    {
      if (ColorValue > MinColorValue)
        --ColorValue;
    }

    #endregion

    #region Compares

    /// <summary>
    /// Both operators go through the comparer, which tests ReferenceEquals and null first, so
    /// comparing with null neither recurses nor throws.
    /// </summary>
    public static bool operator ==(TagClass first, TagClass second) => EPCAndPortComparer.Equals(first, second);
    public static bool operator !=(TagClass first, TagClass second) => !EPCAndPortComparer.Equals(first, second);
    protected bool Equals(TagClass other) => EPCAndPortComparer.Equals(this, other);
    public override bool Equals(object other) => EPCAndPortComparer.Equals(this, other as TagClass);
    /// <summary>
    /// Combines the same three fields that EPCAndPortComparer compares, so equal tags hash alike.
    /// </summary>
    public override int GetHashCode() => ((PortAndProperty.GetHashCode() * 397 ^ (int)EPCBitCount) * 397 ^ (EPCAsString.GetHashCode()));
    /// <summary>
    /// Sentinels chosen so the first reading replaces both the minimum and the maximum.
    /// </summary>
    private byte _minRSSI = byte.MaxValue;
    private short _minRSSIDBM = short.MaxValue;
    private short _maxRSSIDBM = short.MinValue;
    public static IEqualityComparer<TagClass> EPCAndPortComparer { get; } = new EPCAndPortEqualityComparer();
    public static IEqualityComparer<TagClass> EPCComparer { get; } = new EPCEqualityComparer();

    /// <summary>
    /// Two tags are equal only if they have the same runtime type, EPC bit count, EPC hex string
    /// and port/property byte. The same EPC on another port counts as a different tag.
    /// </summary>
    private sealed class EPCAndPortEqualityComparer : IEqualityComparer<TagClass>
    {
      public bool Equals(TagClass first, TagClass second)
      {
        if (ReferenceEquals(first, second)) return true;
        if (first is null) return false;
        if (second is null) return false;
        if (first.GetType() != second.GetType()) return false;

        return first.EPCBitCount == second.EPCBitCount && string.Equals(first.EPCAsString, second.EPCAsString) && first.PortAndProperty == second.PortAndProperty;
      }

      public int GetHashCode(TagClass obj) => (((obj?.PortAndProperty.GetHashCode() ?? 0) * 397 ^ (int)(obj?.EPCBitCount ?? 0)) * 397 ^ (obj?.EPCAsString.GetHashCode() ?? 0));
    }

    /// <summary>
    /// Leaves out PortAndProperty, so reads of one EPC from any port match. The hash uses only the
    /// bit count and the hex string to stay consistent with this.
    /// </summary>
    private sealed class EPCEqualityComparer : IEqualityComparer<TagClass>
    {
      public bool Equals(TagClass first, TagClass second)
      {
        if (ReferenceEquals(first, second)) return true;
        if (first is null) return false;
        if (second is null) return false;
        if (first.GetType() != second.GetType()) return false;

        return first.EPCBitCount == second.EPCBitCount && string.Equals(first.EPCAsString, second.EPCAsString);
      }

      public int GetHashCode(TagClass obj) => ((obj?.EPCBitCount.GetHashCode() ?? 0) * 397) ^ (obj?.EPCAsString.GetHashCode() ?? 0);
    }
    #endregion
  }
}
