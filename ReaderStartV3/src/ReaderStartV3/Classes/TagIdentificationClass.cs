/*
 * Holds a lookup table, built once in a static initializer, that groups tag type entries under
 * their manufacturer. Each manufacturer carries a numeric ID and a name, and each type carries an
 * ID, a mask and a name. The constructor is private, so only the static TagIdentifications list
 * creates entries and callers read the table rather than build it. The nested TagManufacturerClass
 * and TagTypeClass are plain holders with get-only properties. Type IDs repeat across
 * manufacturers: 0x0001 appears under Philips, NXP, EM Microelectronic, MAINtag and Farsens, so a
 * type is identified only together with its manufacturer.
 */
using System.Collections.Generic;

namespace ReaderStartV3.Classes
{
  internal class TagIdentificationClass
  {
    /// <summary>
    /// The manufacturer whose types are listed in TagTypes.
    /// </summary>
    public TagManufacturerClass TagManufacturer { get; }
    /// <summary>
    /// May be null, as the Fujitsu Semiconductor entry shows, so any code that walks the types must
    /// check for null before enumerating; every other entry has a list with at least one type.
    /// </summary>
    public List<TagTypeClass> TagTypes { get; }

    /// <summary>
    /// The 19 entries are ordered by ascending manufacturer ID, from 1 to 58 with gaps, and no
    /// manufacturer ID is used twice. Type entries within a manufacturer are not sorted, since EM
    /// Microelectronic lists 0x0080 before 0x0040. One description can also belong to several IDs,
    /// as "Monza 3" does for 0x0090, 0x0091 and 0x0093. Neither the position of an entry nor its
    /// description identifies a type uniquely.
    /// </summary>
    public static List<TagIdentificationClass> TagIdentifications { get; } = new List<TagIdentificationClass> {
      new TagIdentificationClass(                                 // Impinj (1)
        new TagManufacturerClass("Impinj", 1),
        new List<TagTypeClass> {
          new TagTypeClass(0x0040, 0x0FFF, "Monza 1"),
          new TagTypeClass(0x0050, 0x0FFF, "Monza 1a"),
          new TagTypeClass(0x0061, 0x0FFF, "Monaco/64"),
          new TagTypeClass(0x0071, 0x0FFF, "Monza 2"),
          new TagTypeClass(0x0090, 0x0FFF, "Monza 3"),
          new TagTypeClass(0x0091, 0x0FFF, "Monza 3"),
          new TagTypeClass(0x0093, 0x0FFF, "Monza 3"),
          new TagTypeClass(0x0100, 0x0FFF, "Monza 4D"),
          new TagTypeClass(0x0104, 0x0FFF, "Monza 4U"),
          new TagTypeClass(0x0105, 0x0FFF, "Monza 4QT"),
          new TagTypeClass(0x010C, 0x0FFF, "Monza 4E"),
          new TagTypeClass(0x0114, 0x0FFF, "Monza 4i"),
          new TagTypeClass(0x0130, 0x0FFF, "Monza 5"),
          new TagTypeClass(0x0140, 0x0FFF, "Monza X-2K Dura"),
          new TagTypeClass(0x0150, 0x0FFF, "Monza X-8K Dura"),
          new TagTypeClass(0x0160, 0x0FFF, "Monza R6"),
          new TagTypeClass(0x0170, 0x0FFF, "Monza R6-P"),
          new TagTypeClass(0x0171, 0x0FFF, "Monza R6-A"),
          new TagTypeClass(0x0173, 0x0FFF, "Monza S6-C"),
          new TagTypeClass(0x0190, 0x0FFF, "M750"),
          new TagTypeClass(0x0191, 0x0FFF, "M730"),
          new TagTypeClass(0x01A2, 0x0FFF, "M775"),
          new TagTypeClass(0x01B0, 0x0FFF, "M850"),
          new TagTypeClass(0x01B1, 0x0FFF, "M830"),
          new TagTypeClass(0x01C0, 0x0FFF, "M780"),
          new TagTypeClass(0x01C1, 0x0FFF, "M781")
        }
      ),
      new TagIdentificationClass(                                 // Texas Instruments (2)
        new TagManufacturerClass("Texas Instruments", 2),
        new List<TagTypeClass> {
          new TagTypeClass(0x0000, 0x0FFF, "RI-UHF")
        }
      ),
      new TagIdentificationClass(                                 // Alien (3)
        new TagManufacturerClass("Alien", 3),
        new List<TagTypeClass> {
          new TagTypeClass(0x0411, 0x0FFF, "Higgs-2"),
          new TagTypeClass(0x0412, 0x0FFF, "Higgs-3"),
          new TagTypeClass(0x0414, 0x0FFF, "Higgs-4"),
          new TagTypeClass(0x0811, 0x0FFF, "Higgs-EC"),
          new TagTypeClass(0x0821, 0x0FFF, "Higgs-9")
        }
      ),
      new TagIdentificationClass(                                 // Philips (4)
        new TagManufacturerClass("Philips", 4),
        new List<TagTypeClass> {
          new TagTypeClass(0x0001, 0x0FFF, "UCODE SL3ICS1001")
        }
      ),
      new TagIdentificationClass(                                 // NXP Semiconductors (6)
        new TagManufacturerClass("NXP", 6),
        new List<TagTypeClass> {
          new TagTypeClass(0x0001, 0x0FFF, "G2 C075 SL3ICS10"),
          new TagTypeClass(0x0002, 0x0FFF, "G2 C14 Engineering Sample"),
          new TagTypeClass(0x0003, 0x0FFF, "G2XM SL3ICS1002"),
          new TagTypeClass(0x0004, 0x0FFF, "G2XL SL3ICS1202"),
          new TagTypeClass(0x0805, 0x0FFF, "G2iL+ Engineering Sample"),
          new TagTypeClass(0x0806, 0x0FFF, "G2iL SL3S1203"),
          new TagTypeClass(0x0807, 0x0FFF, "G2iL+ SL3S1213"),
          new TagTypeClass(0x0808, 0x0FFF, "G2iM+ Engineering Sample"),
          new TagTypeClass(0x0809, 0x0FFF, "G2iM+ Engineering Sample"),
          new TagTypeClass(0x080A, 0x0FFF, "G2iM SL3S1003"),
          new TagTypeClass(0x080B, 0x0FFF, "G2iM+ SL3S1013"),
          new TagTypeClass(0x080D, 0x0FFF, "UCODE I²C SL3S4011"),
          new TagTypeClass(0x080F, 0x0FFF, "UCODE DNA Crypto"),
          new TagTypeClass(0x0810, 0x0FFF, "UCODE 7 SL3S1204"),
          new TagTypeClass(0x0811, 0x0FFF, "UCODE 7m SL3S1214"),
          new TagTypeClass(0x0812, 0x0FFF, "UCODE DNA Engineering Sample"),
          new TagTypeClass(0x088D, 0x0FFF, "UCODE I²C SL3S4021"),
          new TagTypeClass(0x0890, 0x0FFF, "UCODE 7 SL3S1204"),
          new TagTypeClass(0x0891, 0x0FFF, "UCODE 7m SL3S1214"),
          new TagTypeClass(0x0892, 0x0FFF, "UCODE DNA SL3S5002"),
          new TagTypeClass(0x0894, 0x0FFF, "UCODE 8 SL3S1205"),
          new TagTypeClass(0x0897, 0x0FFF, "UCODE 9xm"),
          new TagTypeClass(0x0906, 0x0FFF, "G2iL SL3S1203"),
          new TagTypeClass(0x0907, 0x0FFF, "G2iL+ SL3S1213"),
          new TagTypeClass(0x0915, 0x0FFF, "UCODE 9 SL3S1206"),
          new TagTypeClass(0x098C, 0x0FFF, "UCODE I²C Engineering Sample"),
          new TagTypeClass(0x0994, 0x0FFF, "UCODE 8m SL3S1215"),
          new TagTypeClass(0x0995, 0x0FFF, "UCODE 9 SL3S1206"),
          new TagTypeClass(0x0A0C, 0x0FFF, "UCODE I²C Engineering Sample"),
          new TagTypeClass(0x0A16, 0x0FFF, "UCODE 9xe SL3S1216"),
          new TagTypeClass(0x0A96, 0x0FFF, "UCODE 9xe SL3S1216"),
          new TagTypeClass(0x0B06, 0x0FFF, "G2iL SL3S1203"),
          new TagTypeClass(0x0B07, 0x0FFF, "G2iL+ SL3S1213"),
          new TagTypeClass(0x0B12, 0x0FFF, "UCODE DNA-City SL3S5005"),
          new TagTypeClass(0x0C12, 0x0FFF, "UCODE DNA Track SL3S5050"),
          new TagTypeClass(0x0D12, 0x0FFF, "UCODE 7xm SL3S1004"),
          new TagTypeClass(0x0D92, 0x0FFF, "UCODE 7xm+ SL3S1014"),
          new TagTypeClass(0x0E0F, 0x0FFF, "UCODE 7 Engineering Sample"),
          new TagTypeClass(0x0E8F, 0x0FFF, "UCODE 7 Engineering Sample"),
          new TagTypeClass(0x0F12, 0x0FFF, "UCODE 7xm (2k) SL3S1024"),
          new TagTypeClass(0x0F92, 0x0FFF, "UCODE DNA Engineering Sample")
        }
      ),
      new TagIdentificationClass(                                 // STMicroelectronics (7)
        new TagManufacturerClass("STMicroelectronics", 7),
        new List<TagTypeClass> {
          new TagTypeClass(0x0240, 0x0FFF, "XRAG2")
        }
      ),
      new TagIdentificationClass(                                 // EM Microelectronic (11)
        new TagManufacturerClass("EM Microelectronic", 11),
        new List<TagTypeClass> {
          new TagTypeClass(0x0001, 0x0FFF, "EM4324"),
          new TagTypeClass(0x0002, 0x0FFF, "EM4324"),
          new TagTypeClass(0x0080, 0x0FC7, "EM4124"),
          new TagTypeClass(0x00C0, 0x0FF8, "EM4126"),
          new TagTypeClass(0x0100, 0x0FF8, "EM4227"),
          new TagTypeClass(0x0040, 0x0FC0, "EM4325"),
          new TagTypeClass(0x00A0, 0x0FFE, "EM4423"),
          new TagTypeClass(0x0120, 0x0FFC, "EM4152"),
          new TagTypeClass(0x0100, 0x0FF8, "EM4227"),
          new TagTypeClass(0x0150, 0x0FFF, "EM4427")
        }
      ),
      new TagIdentificationClass(                                 // Hitachi (12)
        new TagManufacturerClass("Hitachi", 12),
        new List<TagTypeClass> {
          new TagTypeClass(0x00D2, 0x0FFF, "RFID Secure"),
          new TagTypeClass(0x00E2, 0x0FFF, "Hibiki")
        }
      ),
      new TagIdentificationClass(                                 // Quanray Electronics (15)
        new TagManufacturerClass("Quanray Electronics", 15),
        new List<TagTypeClass> {
          new TagTypeClass(0x0301, 0x0FFF, "Qstar-5" ),
          new TagTypeClass(0x0451, 0x0FFF, "Qstar-5X")
        }
      ),
      new TagIdentificationClass(                                 // Fujitsu Semiconductor (16)
        new TagManufacturerClass("Fujitsu Semiconductor", 16),
        null
      ),
      new TagIdentificationClass(                                 // CAENRFID (18)
        new TagManufacturerClass("CAENRFID", 18),
        new List<TagTypeClass> {
          new TagTypeClass(0x0000, 0x0FFF, "Temperature Logger" )}
      ),
      new TagIdentificationClass(                                 // Cypress Semiconductor, later Ramtron International (22)
        new TagManufacturerClass("Cypress / Ramtron International", 22),
        new List<TagTypeClass>
        {
          new TagTypeClass(0x0216, 0x0FFF, "WM710xx / WM72016")
        }
      ),
      new TagIdentificationClass(                                 // CPA Wernher von Braun (25)
        new TagManufacturerClass("CPA Wernher von Braun", 25),
        new List<TagTypeClass> {
          new TagTypeClass(0x01FD, 0x0FFF, "SJ5511 OBU"),
          new TagTypeClass(0x0400, 0x0C00, "SJ5511 OBU")
        }
      ),
      new TagIdentificationClass(                                 // Kiloway (29)
        new TagManufacturerClass("Kiloway", 29),
        new List<TagTypeClass> {
          new TagTypeClass(0x0011, 0x0FFF, "KX2005X-BL")}
      ),
      new TagIdentificationClass(                                 // ORIDAO (32)
        new TagManufacturerClass("ORIDAO", 32),
        new List<TagTypeClass> {
          new TagTypeClass(0x0005, 0x0FFF, "bliss TAG")}
      ),
      new TagIdentificationClass(                                 // MAINtag (33)
        new TagManufacturerClass("MAINtag", 33),
        new List<TagTypeClass> {
          new TagTypeClass(0x0001, 0x0FFF, "FLYchip 2K"),
          new TagTypeClass(0x0002, 0x0FFF, "FLYchip 64K")
        }
      ),
      new TagIdentificationClass(                                 // RFMicron (36)
        new TagManufacturerClass("RFMicron", 36),
        new List<TagTypeClass> {
          new TagTypeClass(0x0010, 0x0FF0, "Magnus S?"),
          new TagTypeClass(0x002E, 0x0FFF, "Magnus S"),
          new TagTypeClass(0x0030, 0x0FF0, "Magnus S3")}
      ),
    new TagIdentificationClass(                                 // Farsens (40)
        new TagManufacturerClass("Farsens", 40),
        new List<TagTypeClass> {
          new TagTypeClass(0x0001, 0x0FFF, "Rocky100")}
      ),
      new TagIdentificationClass(                                 // Asygn (58)
        new TagManufacturerClass("Asygn", 58),
        new List<TagTypeClass> {
          new TagTypeClass(0x0117, 0x0FFF, "AS3211.7"),
          new TagTypeClass(0x0126, 0x0FFF, "AS3212.6"),
          new TagTypeClass(0x0133, 0x0FFF, "AS3213L.3 or AS3213RH.3"),
          new TagTypeClass(0x0134, 0x0FFF, "AS3213C.4"),
          new TagTypeClass(0x0135, 0x0FFF, "AS3213S.5 or AS3213T.5"),
          new TagTypeClass(0x0136, 0x0FFF, "AS3213RH.6")
        }
      )
    };

    /// <summary>
    /// Stores both arguments as given, without copying the list and without checking either one for
    /// null.
    /// </summary>
    private TagIdentificationClass(TagManufacturerClass tagManufacturer, List<TagTypeClass> tagTypes)
    {
      TagManufacturer = tagManufacturer;
      TagTypes = tagTypes;
    }

    /// <summary>
    /// Immutable pair of a manufacturer name and its numeric ID, used as the head of each
    /// TagIdentifications entry.
    /// </summary>
    internal class TagManufacturerClass
    {
      /// <summary>
      /// Stored as uint but filled from a ushort constructor parameter, so it always lies in
      /// 0..65535; the table uses values from 1 to 58.
      /// </summary>
      internal uint ID { get; }
      /// <summary>
      /// The name shown for the manufacturer; one entry, "Cypress / Ramtron International",
      /// combines two names in a single string.
      /// </summary>
      internal string Description { get; }

      /// <summary>
      /// The ushort parameter widens implicitly to the uint ID, and the int literals in the table,
      /// such as 58, convert to ushort because they are in-range constants.
      /// </summary>
      internal TagManufacturerClass(string description, ushort id)
      {
        Description = description;
        ID = id;
      }
    }

    /// <summary>
    /// Immutable description of one tag type: the ID that identifies it, a mask stored beside that
    /// ID, and a display name.
    /// </summary>
    internal class TagTypeClass
    {
      /// <summary>
      /// Every value in the table lies in 0x0000..0x0FFF, and the same value can name different
      /// chips under different manufacturers.
      /// </summary>
      internal uint ID { get; }
      /// <summary>
      /// Set to 0x0FFF for nearly every entry; a few EM Microelectronic, RFMicron and CPA Wernher
      /// von Braun entries use narrower values such as 0x0FC7, 0x0FF0 or 0x0C00.
      /// </summary>
      internal uint Mask { get; }
      /// <summary>
      /// Not unique across entries, and some entries hold two names joined by "or" or "/".
      /// </summary>
      internal string Description { get; }

      internal TagTypeClass(uint id, uint mask, string description)
      {
        ID = id;
        Mask = mask;
        Description = description;
      }
    }
  }
}
