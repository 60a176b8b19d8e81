/*
 * Builds a fixed set of shared CommunicationStandardClass instances and gathers those that have
 * channels into one list. Each instance pairs an EnumCommunicationStandard value with an
 * inline-built list of FrequencyClass entries, and some also carry a minimum firmware
 * VersionClass. Both constructors take display text from the project resources under the enum
 * member name and fall back to that name. Besides the public string fields, the settable members
 * are FirmwareWarning and FirmwareWarningToolTip: setting the first rebuilds the second, and both
 * notify through Caliburn.Micro's PropertyChangedBase. Because each standard is one static object,
 * a flag set on it is seen by every holder of that reference.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes;

/// <summary>
/// The debugger shows only the enum value, which is also the only thing equality looks at.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{Value}")]
public class CommunicationStandardClass : PropertyChangedBase
{
  /// <summary>
  /// Names the group as a whole rather than one region. Like every string here it is a public
  /// static field, not a const, so each reader fetches the current value at run time, and an
  /// assignment anywhere is seen by all of them.
  /// </summary>
  public static string StringCommunicationStandards = "CommunicationStandards";

  /// <summary>
  /// Holds only the region part of the name. The enum member is CommunicationStandardAustralia
  /// (12), so this text by itself is not a name that Enum.Parse on EnumCommunicationStandard would
  /// accept.
  /// </summary>
  public static string StringAustralia = "Australia";

  /// <summary>
  /// Matches the tail of CommunicationStandardBrazil (8). The constructors never read these
  /// strings; their resource lookup uses the full enum member name instead.
  /// </summary>
  public static string StringBrazil = "Brazil";

  /// <summary>
  /// Ends the member name CommunicationStandardChina, whose byte value 6 is also the hash of its
  /// static instance.
  /// </summary>
  public static string StringChina = "China";

  /// <summary>
  /// No EnumCommunicationStandard member ends with this text, so unlike most of these strings it
  /// cannot be paired with a member by comparing name endings.
  /// </summary>
  public static string StringEN302208 = "EN302208";

  /// <summary>
  /// The member CommunicationStandardFCC (4) ends with this text. The Argentina instance shares its
  /// channel values but has its own member, value 29, and its own string.
  /// </summary>
  public static string StringFCC = "FCC";

  /// <summary>
  /// One string covers two enum members, CommunicationStandardGuatemalaLow (16) and
  /// CommunicationStandardGuatemalaHigh (17), whose channel ranges do not overlap. Anything keyed
  /// only by this text cannot tell them apart.
  /// </summary>
  public static string StringGuatemala = "Guatemala";

  /// <summary>
  /// Covers both CommunicationStandardIndonesia (15) and CommunicationStandardIndonesiaLowPower
  /// (24), whose names share this text after the common CommunicationStandard prefix.
  /// </summary>
  public static string StringIndonesia = "Indonesia";

  /// <summary>
  /// Ends CommunicationStandardJapan (13), whose static instance is built without a minimum
  /// firmware version.
  /// </summary>
  public static string StringJapan = "Japan";

  /// <summary>
  /// Ends CommunicationStandardMalaysia (14). Its static instance passes null for the minimum
  /// firmware version.
  /// </summary>
  public static string StringMalaysia = "Malaysia";

  /// <summary>
  /// Ends CommunicationStandardPeru (10). Two other standards have the same channel values, so only
  /// the enum value identifies Peru, not the channel values.
  /// </summary>
  public static string StringPeru = "Peru";

  /// <summary>
  /// Both CommunicationStandardSingaporeHigh (11) and CommunicationStandardSingaporeLow (18)
  /// contain this text. Their two lists lie in different ranges, one from 920250 upward and the
  /// other from 866250 upward.
  /// </summary>
  public static string StringSingapore = "Singapore";

  /// <summary>
  /// Written without a space, matching the spelling inside CommunicationStandardSouthKorea (9).
  /// </summary>
  public static string StringSouthKorea = "SouthKorea";

  /// <summary>
  /// Ends CommunicationStandardThailand (7), the first of three members with identical channel
  /// lists.
  /// </summary>
  public static string StringThailand = "Thailand";

  /// <summary>
  /// Both CommunicationStandardVietnam (19) and CommunicationStandardVietnamTolling (31) contain
  /// this text. Their channel lists are identical, so only the enum value tells them apart.
  /// </summary>
  public static string StringVietnam = "Vietnam";

  /// <summary>
  /// Ends CommunicationStandardSpecial (5), the enum value directly after FCC (4) in the numbering.
  /// </summary>
  public static string StringSpecial = "Special";

  /// <summary>
  /// Ends CommunicationStandardPhilippines (20), whose static instance hashes to 20.
  /// </summary>
  public static string StringPhilippines = "Philippines";

  /// <summary>
  /// Written without a space, matching CommunicationStandardElSalvador (21).
  /// </summary>
  public static string StringElSalvador = "ElSalvador";

  /// <summary>
  /// Ends CommunicationStandardParaguay (22), whose instance carries a minimum firmware version.
  /// </summary>
  public static string StringParaguay = "Paraguay";

  /// <summary>
  /// Written without a space, matching CommunicationStandardHongKong (23).
  /// </summary>
  public static string StringHongKong = "HongKong";

  /// <summary>
  /// Written without a space, matching CommunicationStandardSouthAfrica (25).
  /// </summary>
  public static string StringSouthAfrica = "SouthAfrica";

  /// <summary>
  /// One string covers both CommunicationStandardMoroccoLowPower (26) and
  /// CommunicationStandardMoroccoHighPower (27), whose minimum firmware versions differ.
  /// </summary>
  public static string StringMorocco = "Morocco";

  /// <summary>
  /// Ends CommunicationStandardIndia (28), whose static instance hashes to 28.
  /// </summary>
  public static string StringIndia = "India";

  /// <summary>
  /// Ends CommunicationStandardArgentina (29), which has a separate member and instance from FCC
  /// even though the channel values match.
  /// </summary>
  public static string StringArgentina = "Argentina";

  /// <summary>
  /// Ends CommunicationStandardColombia (30), the highest-numbered member whose name ends in one of
  /// these strings. Member 31 ends in Tolling.
  /// </summary>
  public static string StringColombia = "Colombia";

  /// <summary>
  /// A lone asterisk. Unlike every other string field here, it does not match the ending of any
  /// EnumCommunicationStandard member name.
  /// </summary>
  public static string StringStar = "*";

  /// <summary>
  /// Starts false, so FirmwareWarningToolTip starts null. A first assignment of false changes
  /// nothing and raises no event.
  /// </summary>
  private bool _firmwareWarning;
  /// <summary>
  /// Holds whatever the last write stored, from either the FirmwareWarning setter or a direct set.
  /// It stays null until one of those writes text.
  /// </summary>
  private string _firmwareWarningToolTip;

  /// <summary>
  /// Key comes either from a resource lookup in the protected constructor or from the caller in the
  /// internal one.
  /// </summary>
  public string Key { get; }

  /// <summary>
  /// Set once in the internal constructor and never changed. This keeps the hash of an instance
  /// stable while it sits in a dictionary or set. DebuggerDisplay and GetHashCode both read it.
  /// </summary>
  public EnumCommunicationStandard Value { get; }

  /// <summary>
  /// This is the same List instance stored at construction, not a copy. Since the standards are
  /// static singletons, a change made through one reference is seen everywhere. It is null for None
  /// and Special.
  /// </summary>
  public List<FrequencyClass> Frequencies { get; }

  /// <summary>
  /// This is the localized display name for the standard. If no resource entry exists, it falls
  /// back to the enum member name.
  /// </summary>
  public string GroupAsString { get; }

  /// <summary>
  /// Null means no minimum is recorded. The FirmwareWarning tooltip then shows no version text.
  /// </summary>
  public VersionClass MinFirmwareVersion { get; }

  /// <summary>
  /// Setting this true builds FirmwareWarningToolTip from MinFirmwareVersion. Setting it false
  /// clears the tooltip.
  /// </summary>
  public bool FirmwareWarning
  {
    // Reading has no side effect. The tooltip is built when the flag flips to true, not on each
    // read, so it holds MinFirmwareVersion's text as it was at that moment.
    get => _firmwareWarning;
    // Each standard is one shared static object. Setting this on, for example,
    // CommunicationStandardFCC turns the warning on for every binding and list that holds that
    // instance, not just for one view.
    set
    {
      // Caliburn's Set stores the value and raises PropertyChanged only when the value actually
      // changes. So the tooltip is recomputed only on a real flip, and setting the same value
      // twice does no work.
      if (Set(ref _firmwareWarning, value))
      {
        // When the warning is on, the tooltip is the localized resource text, then ": ", then the
        // minimum version. If MinFirmwareVersion is null, the ?. yields null and string
        // concatenation treats it as empty, so the text ends in ": " with no version. When the
        // warning is off, the tooltip is cleared to null rather than to an empty string.
        FirmwareWarningToolTip = _firmwareWarning
          ? ReaderStartV3.Properties.Resources.AvailableFromFirmwareVersion + ": " +
            MinFirmwareVersion?.MajorMinorPatchHashAsString
          : null;
      }
    }
  }

  /// <summary>
  /// The FirmwareWarning setter normally writes this. A value written here directly is replaced the
  /// next time FirmwareWarning changes.
  /// </summary>
  public string FirmwareWarningToolTip
  {
    // A plain read of the stored text; nothing is computed here.
    get => _firmwareWarningToolTip;
    // Set compares the old and new text and raises PropertyChanged for this property only when
    // they differ. Writing null over null, or the same version text twice, notifies nobody.
    set => Set(ref _firmwareWarningToolTip, value);
  }


  /// <summary>
  /// The key is looked up in the resources under the enum member name, for example
  /// "CommunicationStandardFCC", using Resources.Culture. If there is no entry, the bare member
  /// name is used, so the key is never null on this path. Every static instance below comes through
  /// this constructor. None and Special pass (enum, null, null), and that matches this
  /// three-parameter overload, not the internal one with an optional parameter.
  /// </summary>
  protected CommunicationStandardClass(
    EnumCommunicationStandard communicationStandard,
    List<FrequencyClass> frequencies,
    VersionClass minFirmwareVersion = null) : this(communicationStandard,
    Resources.ResourceManager.GetString(communicationStandard.ToString(), Resources.Culture) ??
    communicationStandard.ToString(), frequencies, minFirmwareVersion)
  {
  }

  /// <summary>
  /// This constructor takes the key as given, with no lookup, so the key may be null or any text
  /// the caller chooses. Frequencies and minFirmwareVersion are stored by reference and are not
  /// checked. A null frequency list is allowed, as None and Special show.
  /// </summary>
  internal CommunicationStandardClass(
    EnumCommunicationStandard communicationStandard,
    string key,
    List<FrequencyClass> frequencies,
    VersionClass minFirmwareVersion = null)
  {
    // Key is get-only and assigned only here, so it keeps whatever this constructor received for
    // the life of the instance.
    Key = key;
    // Value is the only field that Equals, GetHashCode and the == operators read. It alone decides
    // whether this object counts as the same standard as another.
    Value = communicationStandard;
    // Each static standard builds its own list inline and passes it here, so no two standards
    // share a List or FrequencyClass object. This holds even for Vietnam and VietnamTolling, whose
    // values match.
    Frequencies = frequencies;
    // This does the same resource lookup with the same fallback as the key in the protected
    // constructor, so Key and GroupAsString are equal for instances built that way. They can
    // differ only when the internal constructor is given an explicit key.
    GroupAsString = Resources.ResourceManager.GetString(communicationStandard.ToString(), Resources.Culture) ??
                    communicationStandard.ToString();
    // Within this class only the FirmwareWarning setter reads this, and only when the flag turns
    // true. Each standard passes its own new VersionClass, so Indonesia and IndonesiaLowPower hold
    // separate objects with equal numbers.
    MinFirmwareVersion = minFirmwareVersion;
  }

  /// <summary>
  /// Identity is the enum value alone. Key, frequencies and firmware version play no part, so two
  /// objects built with the same Value but different channel lists count as equal.
  /// </summary>
  private bool Equals(CommunicationStandardClass other) => Value == other?.Value;

  /// <summary>
  /// The class does not implement IEquatable, so List.Contains, IndexOf and Remove on
  /// CommunicationStandardsWithFrequencies go through this override. For example, an instance made
  /// by the internal constructor with Value FCC and any key is found at FCC's index, 2.
  /// </summary>
  public override bool Equals(object obj)
  {
    // obj.GetType() further down would throw on a null reference, so null is turned away first.
    // This also makes x.Equals(null) false for every instance.
    if (obj is null)
    {
      return false;
    }

    // Both objects must have the exact same runtime type, so a subclass instance never equals a
    // base instance even when their Values match. The cast after the type check cannot fail.
    return ReferenceEquals(this, obj) ||
           (obj.GetType() == GetType() && Equals((CommunicationStandardClass)obj));
  }

  /// <summary>
  /// The hash is the enum's byte value, which matches Equals comparing only Value. Two instances
  /// with the same Value get the same hash, whatever their frequencies or key.
  /// </summary>
  public override int GetHashCode() => (byte)Value;

  /// <summary>
  /// The two-argument Equals used here is object.Equals. It returns true for two nulls and false
  /// for one null, and it gets to the override above only when both sides are non-null. So == never
  /// throws on null operands.
  /// </summary>
  public static bool operator ==(CommunicationStandardClass left, CommunicationStandardClass right) =>
    Equals(left, right);

  /// <summary>
  /// Negates the same object.Equals call that == uses, so the two operators always give opposite
  /// answers. In the two-null case, == is true and != is false.
  /// </summary>
  public static bool operator !=(CommunicationStandardClass left, CommunicationStandardClass right) =>
    !Equals(left, right);

  /// <summary>
  /// Every member has an explicit byte number, and the declaration order is not numeric:
  /// SingaporeLow (18) comes after SingaporeHigh (11), and IndonesiaLowPower (24) comes after
  /// Indonesia (15). No member uses 1. Since equality and hashing read these numbers, renumbering a
  /// member changes which instances are equal. Enum.GetValues returns members sorted by number, not
  /// in this order.
  /// </summary>
  public enum EnumCommunicationStandard : byte
  {
    /// <summary>
    /// 0 is what default(EnumCommunicationStandard) yields and what an enum field holds before
    /// assignment. An unset value therefore reads as None, whose instance has no channel list and
    /// hashes to 0.
    /// </summary>
    CommunicationStandardNone = 0,
    /// <summary>
    /// Value 1 is skipped. C# still lets any byte be cast to this type:
    /// (EnumCommunicationStandard)1 has ToString() "1", so the constructors would look up the
    /// resource "1" and, if that entry is missing, use "1" as Key and GroupAsString.
    /// </summary>
    CommunicationStandardETSI = 2,
    /// <summary>
    /// ETSIUB (3) is the first member in numeric order whose instance has a minimum firmware
    /// version. ETSI, just before it, has none.
    /// </summary>
    CommunicationStandardETSIUB = 3,
    /// <summary>
    /// Renaming a member changes its ToString() text and so the resource key the constructors ask
    /// for. Renaming FCC would make Key and GroupAsString fall back to the new name unless a
    /// resource entry with that name exists.
    /// </summary>
    CommunicationStandardFCC = 4,
    /// <summary>
    /// Equality ignores Frequencies. An instance built elsewhere with value 5 and a channel list
    /// therefore still equals the static Special instance, whose list is null.
    /// </summary>
    CommunicationStandardSpecial = 5,
    /// <summary>
    /// China (6) is the first member in numeric order whose channel step is 250 rather than 200,
    /// 500 or 1200. Its static instance hashes to 6.
    /// </summary>
    CommunicationStandardChina = 6,
    /// <summary>
    /// Thailand (7) hashes to 7. Only this number, not the channel list, separates its instance
    /// from SingaporeHigh and HongKong, which carry the same channels.
    /// </summary>
    CommunicationStandardThailand = 7,
    /// <summary>
    /// Brazil's list shares no value with FCC's, though both have 52 entries. Brazil's values end
    /// in 125, 375, 625 or 875, while FCC's end in 250 or 750.
    /// </summary>
    CommunicationStandardBrazil = 8,
    /// <summary>
    /// SouthKorea (9) is the only member whose list steps by 600.
    /// </summary>
    CommunicationStandardSouthKorea = 9,
    /// <summary>
    /// Peru (10), GuatemalaHigh (17) and ElSalvador (21) share channel values but not hashes, so a
    /// HashSet holding the three instances keeps all three.
    /// </summary>
    CommunicationStandardPeru = 10,
    /// <summary>
    /// SingaporeHigh (11) and SingaporeLow (18) are separate members with separate instances.
    /// Nothing in the numbering links them, since six values lie between.
    /// </summary>
    CommunicationStandardSingaporeHigh = 11,
    /// <summary>
    /// Declared right after SingaporeHigh but numbered 18, between GuatemalaHigh (17) and Vietnam
    /// (19). Code that iterates Enum.GetValues meets it after GuatemalaHigh.
    /// </summary>
    CommunicationStandardSingaporeLow = 18,
    /// <summary>
    /// Australia (12) resumes the numbering after SingaporeHigh (11). Values 12 to 17 then run in
    /// rising order, interrupted only by IndonesiaLowPower (24).
    /// </summary>
    CommunicationStandardAustralia = 12,
    /// <summary>
    /// Japan (13) and ETSIUB (3) are the two members whose lists step by 1200.
    /// </summary>
    CommunicationStandardJapan = 13,
    /// <summary>
    /// Malaysia's ten values, 919250 to 923750, start 1000 below Thailand's, so the two lists
    /// differ in every position.
    /// </summary>
    CommunicationStandardMalaysia = 14,
    /// <summary>
    /// Indonesia (15) and IndonesiaLowPower (24) sit nine values apart, so no arithmetic on the
    /// number relates the pair. Code that needs both must name both.
    /// </summary>
    CommunicationStandardIndonesia = 15,
    /// <summary>
    /// Numbered 24 though declared after Indonesia (15). In numeric order it falls between HongKong
    /// (23) and SouthAfrica (25).
    /// </summary>
    CommunicationStandardIndonesiaLowPower = 24,
    /// <summary>
    /// Besides FCC and Argentina, GuatemalaLow (16) is the only member whose values start at
    /// 902250. Its eight values are FCC's first eight.
    /// </summary>
    CommunicationStandardGuatemalaLow = 16,
    /// <summary>
    /// GuatemalaHigh (17) directly follows GuatemalaLow (16), as the Morocco pair (26, 27) also do.
    /// The Singapore pair, by contrast, are 11 and 18.
    /// </summary>
    CommunicationStandardGuatemalaHigh = 17,
    /// <summary>
    /// Vietnam (19) begins a run to HongKong (23) where declaration order and numbering agree: 19,
    /// 20, 21, 22, 23.
    /// </summary>
    CommunicationStandardVietnam = 19,
    /// <summary>
    /// The static instance hashes to 20. Its four channels are all flagged true, as are those of
    /// ETSIUB, Japan, Indonesia and both Morocco entries.
    /// </summary>
    CommunicationStandardPhilippines = 20,
    /// <summary>
    /// Of the three members sharing Peru's channel values, ElSalvador (21) is the only one with a
    /// minimum firmware version.
    /// </summary>
    CommunicationStandardElSalvador = 21,
    /// <summary>
    /// The static instance hashes to 22. Its twelve channels start at 921250, higher than every
    /// other 500-step list except Indonesia's.
    /// </summary>
    CommunicationStandardParaguay = 22,
    /// <summary>
    /// HongKong (23) has the same list as Thailand and SingaporeHigh, but unlike both it carries a
    /// minimum firmware version.
    /// </summary>
    CommunicationStandardHongKong = 23,
    /// <summary>
    /// SouthAfrica (25) follows IndonesiaLowPower (24) in numeric order. From here to
    /// VietnamTolling (31), declaration order and numbers rise together.
    /// </summary>
    CommunicationStandardSouthAfrica = 25,
    /// <summary>
    /// Its two channels, 867700 and 867900, sit at the top of ETSI's range.
    /// </summary>
    CommunicationStandardMoroccoLowPower = 26,
    /// <summary>
    /// The only member whose list has a single entry, 865700, a value that ETSI also lists.
    /// </summary>
    CommunicationStandardMoroccoHighPower = 27,
    /// <summary>
    /// India steps by 200 like ETSI, but its values end in 200, 400, 600, 800 or 000, while ETSI's
    /// end in 100, 300, 500, 700 or 900. The two lists share no value.
    /// </summary>
    CommunicationStandardIndia = 28,
    /// <summary>
    /// Argentina (29) repeats FCC's list. Since equality ignores the list, the two stay distinct
    /// only through 29 versus 4.
    /// </summary>
    CommunicationStandardArgentina = 29,
    /// <summary>
    /// Colombia's 26 values are the last 26 of FCC's and Argentina's lists. Those two flag 915250
    /// and 927250 true in that stretch, and Colombia flags the same two.
    /// </summary>
    CommunicationStandardColombia = 30,
    /// <summary>
    /// At 31 it is the highest value, well inside the byte range. GetHashCode casts to byte, so
    /// every member's hash equals its number, and CommunicationStandardsWithFrequencies lists this
    /// one last.
    /// </summary>
    CommunicationStandardVietnamTolling = 31,
  }

  /// <summary>
  /// Frequencies and MinFirmwareVersion are null here, so any code that walks Frequencies must
  /// check for null first. This entry is not in CommunicationStandardsWithFrequencies.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardNone { get; } = new(
    EnumCommunicationStandard.CommunicationStandardNone,
    null, null);

  /// <summary>
  /// There are 15 channels, 865100 to 867900, in steps of 200: (867900 − 865100) / 200 + 1 = 15.
  /// Each FrequencyClass repeats the owning standard's enum value, so an entry copied into another
  /// list has to have that argument changed too.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardETSI { get; } = new(
    EnumCommunicationStandard.CommunicationStandardETSI,
    new List<FrequencyClass>
    {
      new(865100, false, EnumCommunicationStandard.CommunicationStandardETSI),
      new(865300, false, EnumCommunicationStandard.CommunicationStandardETSI),
      new(865500, false, EnumCommunicationStandard.CommunicationStandardETSI),
      new(865700, true, EnumCommunicationStandard.CommunicationStandardETSI),
      new(865900, false, EnumCommunicationStandard.CommunicationStandardETSI),
      new(866100, false, EnumCommunicationStandard.CommunicationStandardETSI),
      new(866300, true, EnumCommunicationStandard.CommunicationStandardETSI),
      new(866500, false, EnumCommunicationStandard.CommunicationStandardETSI),
      new(866700, false, EnumCommunicationStandard.CommunicationStandardETSI),
      new(866900, true, EnumCommunicationStandard.CommunicationStandardETSI),
      new(867100, false, EnumCommunicationStandard.CommunicationStandardETSI),
      new(867300, false, EnumCommunicationStandard.CommunicationStandardETSI),
      new(867500, true, EnumCommunicationStandard.CommunicationStandardETSI),
      new(867700, false, EnumCommunicationStandard.CommunicationStandardETSI),
      new(867900, false, EnumCommunicationStandard.CommunicationStandardETSI)
    }, null);

  /// <summary>
  /// This is the only version here given with a fourth argument, set to null. The rest pass three
  /// numbers.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardETSIUB { get; } = new(
    EnumCommunicationStandard.CommunicationStandardETSIUB,
    new List<FrequencyClass>
    {
      new(916300, true, EnumCommunicationStandard.CommunicationStandardETSIUB),
      new(917500, true, EnumCommunicationStandard.CommunicationStandardETSIUB),
      new(918700, true, EnumCommunicationStandard.CommunicationStandardETSIUB),
      new(919900, true, EnumCommunicationStandard.CommunicationStandardETSIUB)
    }, new(3, 8, 4, null));

  /// <summary>
  /// There are 52 channels, 902250 to 927750, in steps of 500: (927750 − 902250) / 500 + 1 = 52.
  /// Argentina's list has the same values, and its true flags fall at the same positions.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardFCC { get; } = new(
    EnumCommunicationStandard.CommunicationStandardFCC,
    new List<FrequencyClass>
    {
      new(902250, true, EnumCommunicationStandard.CommunicationStandardFCC),
      new(902750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(903250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(903750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(904250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(904750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(905250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(905750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(906250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(906750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(907250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(907750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(908250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(908750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(909250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(909750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(910250, true, EnumCommunicationStandard.CommunicationStandardFCC),
      new(910750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(911250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(911750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(912250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(912750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(913250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(913750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(914250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(914750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(915250, true, EnumCommunicationStandard.CommunicationStandardFCC),
      new(915750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(916250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(916750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(917250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(917750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(918250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(918750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(919250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(919750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(920250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(921750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(922750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(923250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(923750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(924250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(924750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(925250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(925750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(926250, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(926750, false, EnumCommunicationStandard.CommunicationStandardFCC),
      new(927250, true, EnumCommunicationStandard.CommunicationStandardFCC),
      new(927750, false, EnumCommunicationStandard.CommunicationStandardFCC)
    }, null);

  /// <summary>
  /// Like None, this has no channel list and no minimum version, and it is left out of
  /// CommunicationStandardsWithFrequencies.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardSpecial { get; } = new(
    EnumCommunicationStandard.CommunicationStandardSpecial,
    null, null);

  /// <summary>
  /// There are 16 channels, 920625 to 924375, in steps of 250: (924375 − 920625) / 250 + 1 = 16.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardChina { get; } = new(
    EnumCommunicationStandard.CommunicationStandardChina,
    new List<FrequencyClass>
    {
      new(920625, true, EnumCommunicationStandard.CommunicationStandardChina),
      new(920875, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(921125, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(921375, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(921625, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(921875, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(922125, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(922375, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(922625, true, EnumCommunicationStandard.CommunicationStandardChina),
      new(922875, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(923125, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(923375, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(923625, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(923875, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(924125, false, EnumCommunicationStandard.CommunicationStandardChina),
      new(924375, true, EnumCommunicationStandard.CommunicationStandardChina)
    }, null);

  /// <summary>
  /// There are ten channels, 920250 to 924750, in steps of 500: (924750 − 920250) / 500 + 1 = 10.
  /// True falls at the first, sixth and tenth. SingaporeHigh and HongKong repeat these values and
  /// flags exactly.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardThailand { get; } = new(
    EnumCommunicationStandard.CommunicationStandardThailand,
    new List<FrequencyClass>
    {
      new(920250, true, EnumCommunicationStandard.CommunicationStandardThailand),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardThailand),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardThailand),
      new(921750, false, EnumCommunicationStandard.CommunicationStandardThailand),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardThailand),
      new(922750, true, EnumCommunicationStandard.CommunicationStandardThailand),
      new(923250, false, EnumCommunicationStandard.CommunicationStandardThailand),
      new(923750, false, EnumCommunicationStandard.CommunicationStandardThailand),
      new(924250, false, EnumCommunicationStandard.CommunicationStandardThailand),
      new(924750, true, EnumCommunicationStandard.CommunicationStandardThailand)
    }, null);

  /// <summary>
  /// There are six channels, 920250 to 922750, in steps of 500: (922750 − 920250) / 500 + 1 = 6,
  /// with true at the first, fourth and sixth. This one has no minimum firmware version.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardVietnam { get; } = new(
    EnumCommunicationStandard.CommunicationStandardVietnam,
    new List<FrequencyClass>
    {
      new(920250, true, EnumCommunicationStandard.CommunicationStandardVietnam),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardVietnam),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardVietnam),
      new(921750, true, EnumCommunicationStandard.CommunicationStandardVietnam),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardVietnam),
      new(922750, true, EnumCommunicationStandard.CommunicationStandardVietnam)
    }, null);

  /// <summary>
  /// The channel list is the same as Vietnam's, value for value, and so is the order of the true
  /// flags. The two are told apart only by Value, so they are unequal and hash differently. Unlike
  /// Vietnam, this entry has a minimum firmware version.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardVietnamTolling { get; } = new(
    EnumCommunicationStandard.CommunicationStandardVietnamTolling,
    new List<FrequencyClass>
    {
      new(920250, true, EnumCommunicationStandard.CommunicationStandardVietnamTolling),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardVietnamTolling),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardVietnamTolling),
      new(921750, true, EnumCommunicationStandard.CommunicationStandardVietnamTolling),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardVietnamTolling),
      new(922750, true, EnumCommunicationStandard.CommunicationStandardVietnamTolling)
    }, new(3, 11, 2));

  /// <summary>
  /// There are 52 channels, 915125 to 927875, in steps of 250: (927875 − 915125) / 250 + 1 = 52.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardBrazil { get; } = new(
    EnumCommunicationStandard.CommunicationStandardBrazil,
    new List<FrequencyClass>
    {
      new(915125, true, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(915375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(915625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(915875, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(916125, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(916375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(916625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(916875, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(917125, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(917375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(917625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(917875, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(918125, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(918375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(918625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(918875, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(919125, true, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(919375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(919625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(919875, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(920125, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(920375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(920625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(920875, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(921125, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(921375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(921625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(921875, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(922125, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(922375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(922625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(922875, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(923125, true, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(923375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(923625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(923875, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(924125, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(924375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(924625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(924875, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(925125, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(925375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(925625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(925875, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(926125, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(926375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(926625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(926875, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(927125, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(927375, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(927625, false, EnumCommunicationStandard.CommunicationStandardBrazil),
      new(927875, true, EnumCommunicationStandard.CommunicationStandardBrazil)
    }, null);

  /// <summary>
  /// There are six channels, 917300 to 920300, in steps of 600: (920300 − 917300) / 600 + 1 = 6.
  /// True falls at the first, fourth and sixth, the same positions as in Vietnam's list.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardSouthKorea { get; } = new(
    EnumCommunicationStandard.CommunicationStandardSouthKorea,
    new List<FrequencyClass>
    {
      new(917300, true, EnumCommunicationStandard.CommunicationStandardSouthKorea),
      new(917900, false, EnumCommunicationStandard.CommunicationStandardSouthKorea),
      new(918500, false, EnumCommunicationStandard.CommunicationStandardSouthKorea),
      new(919100, true, EnumCommunicationStandard.CommunicationStandardSouthKorea),
      new(919700, false, EnumCommunicationStandard.CommunicationStandardSouthKorea),
      new(920300, true, EnumCommunicationStandard.CommunicationStandardSouthKorea)
    }, null);

  /// <summary>
  /// There are 24 channels, 916250 to 927750, in steps of 500. GuatemalaHigh and ElSalvador use the
  /// same values, with true at the same four positions.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardPeru { get; } = new(
    EnumCommunicationStandard.CommunicationStandardPeru,
    new List<FrequencyClass>
    {
      new(916250, true, EnumCommunicationStandard.CommunicationStandardPeru),
      new(916750, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(917250, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(917750, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(918250, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(918750, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(919250, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(919750, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(920250, true, EnumCommunicationStandard.CommunicationStandardPeru),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(921750, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(922750, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(923250, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(923750, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(924250, true, EnumCommunicationStandard.CommunicationStandardPeru),
      new(924750, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(925250, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(925750, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(926250, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(926750, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(927250, false, EnumCommunicationStandard.CommunicationStandardPeru),
      new(927750, true, EnumCommunicationStandard.CommunicationStandardPeru)
    }, null);

  /// <summary>
  /// Same ten values and flags as Thailand, also with a null minimum version. It differs from
  /// Thailand only in Value, 11, and in the resource key looked up for its text.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardSingaporeHigh { get; } = new(
    EnumCommunicationStandard.CommunicationStandardSingaporeHigh,
    new List<FrequencyClass>
    {
      new(920250, true, EnumCommunicationStandard.CommunicationStandardSingaporeHigh),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardSingaporeHigh),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardSingaporeHigh),
      new(921750, false, EnumCommunicationStandard.CommunicationStandardSingaporeHigh),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardSingaporeHigh),
      new(922750, true, EnumCommunicationStandard.CommunicationStandardSingaporeHigh),
      new(923250, false, EnumCommunicationStandard.CommunicationStandardSingaporeHigh),
      new(923750, false, EnumCommunicationStandard.CommunicationStandardSingaporeHigh),
      new(924250, false, EnumCommunicationStandard.CommunicationStandardSingaporeHigh),
      new(924750, true, EnumCommunicationStandard.CommunicationStandardSingaporeHigh)
    }, null);

  /// <summary>
  /// There are six channels, 866250 to 868750, in steps of 500, below the 920 range used by
  /// SingaporeHigh.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardSingaporeLow { get; } = new(
    EnumCommunicationStandard.CommunicationStandardSingaporeLow,
    new List<FrequencyClass>
    {
      new(866250, true, EnumCommunicationStandard.CommunicationStandardSingaporeLow),
      new(866750, false, EnumCommunicationStandard.CommunicationStandardSingaporeLow),
      new(867250, false, EnumCommunicationStandard.CommunicationStandardSingaporeLow),
      new(867750, true, EnumCommunicationStandard.CommunicationStandardSingaporeLow),
      new(868250, false, EnumCommunicationStandard.CommunicationStandardSingaporeLow),
      new(868750, true, EnumCommunicationStandard.CommunicationStandardSingaporeLow)
    }, null);

  /// <summary>
  /// There are twelve channels, 920250 to 925750, in steps of 500: (925750 − 920250) / 500 + 1 =
  /// 12, with true at the first, seventh and twelfth.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardAustralia { get; } = new(
    EnumCommunicationStandard.CommunicationStandardAustralia,
    new List<FrequencyClass>
    {
      new(920250, true, EnumCommunicationStandard.CommunicationStandardAustralia),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardAustralia),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardAustralia),
      new(921750, false, EnumCommunicationStandard.CommunicationStandardAustralia),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardAustralia),
      new(922750, false, EnumCommunicationStandard.CommunicationStandardAustralia),
      new(923250, true, EnumCommunicationStandard.CommunicationStandardAustralia),
      new(923750, false, EnumCommunicationStandard.CommunicationStandardAustralia),
      new(924250, false, EnumCommunicationStandard.CommunicationStandardAustralia),
      new(924750, false, EnumCommunicationStandard.CommunicationStandardAustralia),
      new(925250, false, EnumCommunicationStandard.CommunicationStandardAustralia),
      new(925750, true, EnumCommunicationStandard.CommunicationStandardAustralia)
    }, null);

  /// <summary>
  /// There are four channels, 1200 apart, and every one has the flag set to true.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardJapan { get; } = new(
    EnumCommunicationStandard.CommunicationStandardJapan,
    new List<FrequencyClass>
    {
      new(916800, true, EnumCommunicationStandard.CommunicationStandardJapan),
      new(918000, true, EnumCommunicationStandard.CommunicationStandardJapan),
      new(919200, true, EnumCommunicationStandard.CommunicationStandardJapan),
      new(920400, true, EnumCommunicationStandard.CommunicationStandardJapan)
    }, null);

  /// <summary>
  /// There are four channels, 918250 to 919750, in steps of 500, all flagged true. The minimum
  /// version is built from 3, 5 and 2, and turning FirmwareWarning on puts that version's text
  /// after the resource prefix in the tooltip.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardPhilippines { get; } = new(
    EnumCommunicationStandard.CommunicationStandardPhilippines,
    new List<FrequencyClass>
    {
      new(918250, true, EnumCommunicationStandard.CommunicationStandardPhilippines),
      new(918750, true, EnumCommunicationStandard.CommunicationStandardPhilippines),
      new(919250, true, EnumCommunicationStandard.CommunicationStandardPhilippines),
      new(919750, true, EnumCommunicationStandard.CommunicationStandardPhilippines)
    }, new(3, 5, 2));

  /// <summary>
  /// There are ten channels, 919250 to 923750, in steps of 500: (923750 − 919250) / 500 + 1 = 10.
  /// True falls at the first, sixth and tenth, the same positions as in Thailand's list.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardMalaysia { get; } = new(
    EnumCommunicationStandard.CommunicationStandardMalaysia,
    new List<FrequencyClass>
    {
      new(919250, true, EnumCommunicationStandard.CommunicationStandardMalaysia),
      new(919750, false, EnumCommunicationStandard.CommunicationStandardMalaysia),
      new(920250, false, EnumCommunicationStandard.CommunicationStandardMalaysia),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardMalaysia),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardMalaysia),
      new(921750, true, EnumCommunicationStandard.CommunicationStandardMalaysia),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardMalaysia),
      new(922750, false, EnumCommunicationStandard.CommunicationStandardMalaysia),
      new(923250, false, EnumCommunicationStandard.CommunicationStandardMalaysia),
      new(923750, true, EnumCommunicationStandard.CommunicationStandardMalaysia)
    }, null);

  /// <summary>
  /// There are four channels, 923250 to 924750, in steps of 500, all true. Its new(3, 7, 8) is a
  /// separate VersionClass from IndonesiaLowPower's, so the two share numbers but not an object.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardIndonesia { get; } = new(
    EnumCommunicationStandard.CommunicationStandardIndonesia,
    new List<FrequencyClass>
    {
      new(923250, true, EnumCommunicationStandard.CommunicationStandardIndonesia),
      new(923750, true, EnumCommunicationStandard.CommunicationStandardIndonesia),
      new(924250, true, EnumCommunicationStandard.CommunicationStandardIndonesia),
      new(924750, true, EnumCommunicationStandard.CommunicationStandardIndonesia)
    }, new(3, 7, 8));

  /// <summary>
  /// There are ten channels, 920375 to 922625, in steps of 250, with true on every third one. It
  /// has the same minimum version as Indonesia.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardIndonesiaLowPower { get; } = new(
    EnumCommunicationStandard.CommunicationStandardIndonesiaLowPower,
    new List<FrequencyClass>
    {
      new(920375, true, EnumCommunicationStandard.CommunicationStandardIndonesiaLowPower),
      new(920625, false, EnumCommunicationStandard.CommunicationStandardIndonesiaLowPower),
      new(920875, false, EnumCommunicationStandard.CommunicationStandardIndonesiaLowPower),
      new(921125, true, EnumCommunicationStandard.CommunicationStandardIndonesiaLowPower),
      new(921375, false, EnumCommunicationStandard.CommunicationStandardIndonesiaLowPower),
      new(921625, false, EnumCommunicationStandard.CommunicationStandardIndonesiaLowPower),
      new(921875, true, EnumCommunicationStandard.CommunicationStandardIndonesiaLowPower),
      new(922125, false, EnumCommunicationStandard.CommunicationStandardIndonesiaLowPower),
      new(922375, false, EnumCommunicationStandard.CommunicationStandardIndonesiaLowPower),
      new(922625, true, EnumCommunicationStandard.CommunicationStandardIndonesiaLowPower)
    }, new(3, 7, 8));

  /// <summary>
  /// There are eight channels, 902250 to 905750, in steps of 500: (905750 − 902250) / 500 + 1 = 8,
  /// with true at the first, fifth and eighth. FCC has the same first eight values but flags only
  /// the first of them.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardGuatemalaLow { get; } = new(
    EnumCommunicationStandard.CommunicationStandardGuatemalaLow,
    new List<FrequencyClass>
    {
      new(902250, true, EnumCommunicationStandard.CommunicationStandardGuatemalaLow),
      new(902750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaLow),
      new(903250, false, EnumCommunicationStandard.CommunicationStandardGuatemalaLow),
      new(903750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaLow),
      new(904250, true, EnumCommunicationStandard.CommunicationStandardGuatemalaLow),
      new(904750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaLow),
      new(905250, false, EnumCommunicationStandard.CommunicationStandardGuatemalaLow),
      new(905750, true, EnumCommunicationStandard.CommunicationStandardGuatemalaLow)
    }, null);

  /// <summary>
  /// Its lowest value, 916250, lies 10500 above GuatemalaLow's highest, 905750, so the two
  /// Guatemala lists never overlap. No minimum firmware version is set.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardGuatemalaHigh { get; } = new(
    EnumCommunicationStandard.CommunicationStandardGuatemalaHigh,
    new List<FrequencyClass>
    {
      new(916250, true, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(916750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(917250, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(917750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(918250, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(918750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(919250, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(919750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(920250, true, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(921750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(922750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(923250, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(923750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(924250, true, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(924750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(925250, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(925750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(926250, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(926750, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(927250, false, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh),
      new(927750, true, EnumCommunicationStandard.CommunicationStandardGuatemalaHigh)
    }, null);

  /// <summary>
  /// Same 24 values and flags as Peru, but with a minimum version built from 3, 5 and 4. Of the
  /// three standards sharing these channels, only this one has version text for its tooltip.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardElSalvador { get; } = new(
    EnumCommunicationStandard.CommunicationStandardElSalvador,
    new List<FrequencyClass>
    {
      new(916250, true, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(916750, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(917250, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(917750, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(918250, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(918750, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(919250, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(919750, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(920250, true, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(921750, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(922750, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(923250, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(923750, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(924250, true, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(924750, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(925250, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(925750, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(926250, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(926750, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(927250, false, EnumCommunicationStandard.CommunicationStandardElSalvador),
      new(927750, true, EnumCommunicationStandard.CommunicationStandardElSalvador)
    }, new(3, 5, 4));

  /// <summary>
  /// There are twelve channels, 921250 to 926750, in steps of 500: (926750 − 921250) / 500 + 1 =
  /// 12, with true at the first, fourth, eighth and twelfth.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardParaguay { get; } = new(
    EnumCommunicationStandard.CommunicationStandardParaguay,
    new List<FrequencyClass>
    {
      new(921250, true, EnumCommunicationStandard.CommunicationStandardParaguay),
      new(921750, false, EnumCommunicationStandard.CommunicationStandardParaguay),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardParaguay),
      new(922750, true, EnumCommunicationStandard.CommunicationStandardParaguay),
      new(923250, false, EnumCommunicationStandard.CommunicationStandardParaguay),
      new(923750, false, EnumCommunicationStandard.CommunicationStandardParaguay),
      new(924250, false, EnumCommunicationStandard.CommunicationStandardParaguay),
      new(924750, true, EnumCommunicationStandard.CommunicationStandardParaguay),
      new(925250, false, EnumCommunicationStandard.CommunicationStandardParaguay),
      new(925750, false, EnumCommunicationStandard.CommunicationStandardParaguay),
      new(926250, false, EnumCommunicationStandard.CommunicationStandardParaguay),
      new(926750, true, EnumCommunicationStandard.CommunicationStandardParaguay)
    }, new(3, 5, 6));

  /// <summary>
  /// Same ten values and flags as Thailand and SingaporeHigh. It is the only one of the three built
  /// with a minimum version, from 3, 7 and 0.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardHongKong { get; } = new(
    EnumCommunicationStandard.CommunicationStandardHongKong,
    new List<FrequencyClass>
    {
      new(920250, true, EnumCommunicationStandard.CommunicationStandardHongKong),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardHongKong),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardHongKong),
      new(921750, false, EnumCommunicationStandard.CommunicationStandardHongKong),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardHongKong),
      new(922750, true, EnumCommunicationStandard.CommunicationStandardHongKong),
      new(923250, false, EnumCommunicationStandard.CommunicationStandardHongKong),
      new(923750, false, EnumCommunicationStandard.CommunicationStandardHongKong),
      new(924250, false, EnumCommunicationStandard.CommunicationStandardHongKong),
      new(924750, true, EnumCommunicationStandard.CommunicationStandardHongKong)
    }, new(3, 7, 0));

  /// <summary>
  /// There are 17 channels, 915600 to 918800, in steps of 200: (918800 − 915600) / 200 + 1 = 17.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardSouthAfrica { get; } = new(
    EnumCommunicationStandard.CommunicationStandardSouthAfrica,
    new List<FrequencyClass>
    {
      new(915600, true, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(915800, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(916000, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(916200, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(916400, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(916600, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(916800, true, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(917000, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(917200, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(917400, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(917600, true, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(917800, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(918000, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(918200, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(918400, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(918600, false, EnumCommunicationStandard.CommunicationStandardSouthAfrica),
      new(918800, true, EnumCommunicationStandard.CommunicationStandardSouthAfrica)
    }, new(3, 8, 2));

  /// <summary>
  /// Two channels, 867700 and 867900, 200 apart and both true. Its minimum version uses the same
  /// three numbers, 3, 8 and 4, as ETSIUB's, but ETSIUB also passes a null fourth argument.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardMoroccoLowPower { get; } = new(
    EnumCommunicationStandard.CommunicationStandardMoroccoLowPower,
    new List<FrequencyClass>
    {
      new(867700, true, EnumCommunicationStandard.CommunicationStandardMoroccoLowPower),
      new(867900, true, EnumCommunicationStandard.CommunicationStandardMoroccoLowPower)
    }, new(3, 8, 4));

  /// <summary>
  /// There is a single channel, and it has the highest minimum version of the two Morocco entries.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardMoroccoHighPower { get; } = new(
    EnumCommunicationStandard.CommunicationStandardMoroccoHighPower,
    new List<FrequencyClass>
    {
      new(865700, true, EnumCommunicationStandard.CommunicationStandardMoroccoHighPower)
    }, new(3, 8, 8));

  /// <summary>
  /// There are nine channels, 865200 to 866800, in steps of 200.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardIndia { get; } = new(
    EnumCommunicationStandard.CommunicationStandardIndia,
    new List<FrequencyClass>
    {
      new(865200, true, EnumCommunicationStandard.CommunicationStandardIndia),
      new(865400, false, EnumCommunicationStandard.CommunicationStandardIndia),
      new(865600, false, EnumCommunicationStandard.CommunicationStandardIndia),
      new(865800, true, EnumCommunicationStandard.CommunicationStandardIndia),
      new(866000, false, EnumCommunicationStandard.CommunicationStandardIndia),
      new(866200, false, EnumCommunicationStandard.CommunicationStandardIndia),
      new(866400, true, EnumCommunicationStandard.CommunicationStandardIndia),
      new(866600, false, EnumCommunicationStandard.CommunicationStandardIndia),
      new(866800, true, EnumCommunicationStandard.CommunicationStandardIndia)
    }, new(3, 10, 0));

  /// <summary>
  /// Same 52 values and true positions as FCC. It differs in Value (29 against 4) and in having a
  /// minimum version built from 3, 10 and 6.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardArgentina { get; } = new(
    EnumCommunicationStandard.CommunicationStandardArgentina,
    new List<FrequencyClass>
    {
      new(902250, true, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(902750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(903250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(903750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(904250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(904750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(905250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(905750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(906250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(906750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(907250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(907750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(908250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(908750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(909250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(909750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(910250, true, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(910750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(911250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(911750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(912250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(912750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(913250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(913750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(914250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(914750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(915250, true, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(915750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(916250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(916750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(917250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(917750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(918250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(918750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(919250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(919750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(920250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(921750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(922750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(923250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(923750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(924250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(924750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(925250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(925750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(926250, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(926750, false, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(927250, true, EnumCommunicationStandard.CommunicationStandardArgentina),
      new(927750, false, EnumCommunicationStandard.CommunicationStandardArgentina)
    }, new(3, 10, 6));

  /// <summary>
  /// There are 26 channels, 915250 to 927750, in steps of 500: (927750 − 915250) / 500 + 1 = 26.
  /// </summary>
  public static CommunicationStandardClass CommunicationStandardColombia { get; } = new(
    EnumCommunicationStandard.CommunicationStandardColombia,
    new List<FrequencyClass>
    {
      new(915250, true, EnumCommunicationStandard.CommunicationStandardColombia),
      new(915750, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(916250, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(916750, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(917250, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(917750, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(918250, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(918750, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(919250, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(919750, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(920250, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(920750, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(921250, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(921750, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(922250, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(922750, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(923250, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(923750, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(924250, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(924750, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(925250, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(925750, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(926250, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(926750, false, EnumCommunicationStandard.CommunicationStandardColombia),
      new(927250, true, EnumCommunicationStandard.CommunicationStandardColombia),
      new(927750, false, EnumCommunicationStandard.CommunicationStandardColombia)
    }, new(3, 10, 11));

  /// <summary>
  /// This list is built from the static properties above it, and static initializers run in text
  /// order, so it has to stay below all of them. Moved higher, it would pick up nulls for every
  /// standard not yet built. None and Special are left out, since both have null Frequencies. A new
  /// standard shows up here only if it is added by hand.
  /// </summary>
  public static List<CommunicationStandardClass> CommunicationStandardsWithFrequencies { get; } =
  [
    CommunicationStandardETSI,
    CommunicationStandardETSIUB,
    CommunicationStandardFCC,
    CommunicationStandardChina,
    CommunicationStandardThailand,
    CommunicationStandardBrazil,
    CommunicationStandardSouthKorea,
    CommunicationStandardPeru,
    CommunicationStandardSingaporeHigh,
    CommunicationStandardSingaporeLow,
    CommunicationStandardAustralia,
    CommunicationStandardJapan,
    CommunicationStandardMalaysia,
    CommunicationStandardIndonesia,
    CommunicationStandardIndonesiaLowPower,
    CommunicationStandardGuatemalaLow,
    CommunicationStandardGuatemalaHigh,
    CommunicationStandardVietnam,
    CommunicationStandardPhilippines,
    CommunicationStandardElSalvador,
    CommunicationStandardParaguay,
    CommunicationStandardHongKong,
    CommunicationStandardSouthAfrica,
    CommunicationStandardMoroccoLowPower,
    CommunicationStandardMoroccoHighPower,
    CommunicationStandardIndia,
    CommunicationStandardArgentina,
    CommunicationStandardColombia,
    CommunicationStandardVietnamTolling
  ];
}
