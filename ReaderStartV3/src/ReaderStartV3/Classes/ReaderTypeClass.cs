/*
 * Defines a fixed catalogue of reader hardware variants. Each variant has a type-number string, a
 * description, three LED capability flags, a Linux-update permission and a generation. The static
 * ReaderTypes list is built once, when the class is first used. Instances cannot change after
 * construction, so a variant's capabilities come from finding its entry in that list and reading
 * the flags. The list is grouped by generation rather than sorted by type number, and descriptions
 * repeat across entries, so TypeNumber is the only field that tells entries apart.
 */
using ReaderStartV3.Enums;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Internal, so the catalogue and its flags are visible only within this assembly; every
    /// property is get-only, so an entry cannot change after it is built.
    /// </summary>
    internal class ReaderTypeClass
    {
        /// <summary>
        /// The table below passes the booleans as bare positional literals, so their order (Gen3
        /// basic LED, Gen3 high-end LED, Gen4 LED, Linux update) must be kept exactly; swapping two
        /// of them still compiles. No argument is checked, and any flag combination is stored as
        /// given. Example: RRU 4500 SINGAPORE HP HB passes true, false, true, true with Gen3, so a
        /// Gen3 reader reports both the Gen3 basic and the Gen4 LED flags.
        /// </summary>
        public ReaderTypeClass(
            string typeNumber,
            string description,
            bool hasGen3BasicLED,
            bool hasGen3HighEndLED,
            bool hasGen4LED,
            bool allowLinuxUpdate,
            EnumReaderGeneration readerGeneration)
        {
            // Arguments are copied straight into read-only properties with nothing derived from
            // one another, so the LED flags and ReaderGeneration are independent values.
            TypeNumber = typeNumber;
            Description = description;
            HasGen3BasicLED = hasGen3BasicLED;
            HasGen3HighEndLED = hasGen3HighEndLED;
            HasGen4LED = hasGen4LED;
            AllowLinuxUpdate = allowLinuxUpdate;
            ReaderGeneration = readerGeneration;
        }

        /// <summary>
        /// Stored as text, not as a number; in the table every value is eight digits and no two
        /// entries share one.
        /// </summary>
        public string TypeNumber { get; }

        /// <summary>
        /// Human-readable model label that is not unique: "ARU 2400 ETSI" appears for 52010348,
        /// 52010512 and 52010721, and "RRU 4500 ETSI" for 52010288 and 52010573.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// True for every Gen3 entry except the two ARU InLane entries (52010671, 52010672), and
        /// false for all Gen2 and Gen4 entries.
        /// </summary>
        public bool HasGen3BasicLED { get; }

        /// <summary>
        /// Set only on Gen3 entries, and every entry that sets it also has the Gen3 basic LED flag
        /// and AllowLinuxUpdate true.
        /// </summary>
        public bool HasGen3HighEndLED { get; }

        /// <summary>
        /// True on all Gen4 entries and on one Gen3 entry, 52010536, so the generation alone does
        /// not decide which LED scheme applies.
        /// </summary>
        public bool HasGen4LED { get; }

        /// <summary>
        /// False for every Gen2 entry and true for every Gen4 entry. Within Gen3 it varies: RRU
        /// 4400 ETSI is false while RRU 4500 ETSI is true, and ARU 8500 ETSI is true without the
        /// high-end LED flag.
        /// </summary>
        public bool AllowLinuxUpdate { get; }

        /// <summary>
        /// Every Gen2 row has all four flags false, so for those entries this value and the two
        /// strings are the only data that differ.
        /// </summary>
        public EnumReaderGeneration ReaderGeneration { get; }

        /// <summary>
        /// Built once by the static initializer in the order written. The Gen2 models come first,
        /// then the Gen3 and Gen4 rows interleaved: the Gen4 block 52010678 to 52010689 sits
        /// between Gen3 rows, and the Gen2 numbers 52010402 and 52010403 come before lower Gen3
        /// numbers. Because the list is not sorted by TypeNumber, finding an entry needs a linear
        /// scan or a lookup built first. A search that stops at the first matching Description
        /// returns only the earliest of several type numbers sharing it. New rows need a type
        /// number not already present.
        /// </summary>
        public static List<ReaderTypeClass> ReaderTypes { get; } = new List<ReaderTypeClass>()
        {
            new ReaderTypeClass("52010009","RRUI4-RS4-E4",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010017","RRUI4-ETH-E4",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010018","RRUI4-ETG-E4",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010019","RRUI4-RS4-E5",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010022","RRUI4-RS4-E6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010025","RRUI4-RS4-U4",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010027","RRUI4-ETH-U4",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010029","RRUI4-RS4-U5",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010032","RRUI4-RS4-U6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010093","RRU4-RS4-E6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010094","RRU4-ETG-E6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010095","RRU4-ETL-E6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010096","RRU4-RS4-U6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010097","RRU4-ETG-U6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010098","RRU4-ETL-U6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010099","ARU4-RS4-E6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010100","ARU4-ETG-E6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010101","ARU4-ETL-E6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010103","ARU4-ETG-U6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010104","ARU4-ETL-U6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010135","M-ARU RS232 ETSI",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010136","M-ARU RS232 FCC",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010167","ATEX-RRU4-ETG-E6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010168","ATEX-ARU4-ETG-E6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010180","RRU4-ELC-E6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010181","RRU4-ELC-U6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010190","ERU4-ETG-E4",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010191","ERU4-ETG-U4",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010198","M-ARU ETH ETSI",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010225","ARU4-ELK-E6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010226","ARU4-ELK-U6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010263","ARU4-CSB-ELC-EU",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010264","ARU-CSB-ELC-FCC",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010270","ARU4-ELC-E6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010271","ARU4-ELC-U6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010339","M-ARU USB ETSI",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010402","RRU4-ELC-SH6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010403","RRU4-ELC-SL6",false,false,false, false, EnumReaderGeneration.Gen2),
            new ReaderTypeClass("52010287","RRU 4400 ETSI",true,false, false,false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010288","RRU 4500 ETSI",true,true,  false,true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010289","RRU 4560 ETSI",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010290","RRU 4570 ETSI",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010291","ARU 3400 ETSI",true,false, false,false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010292","ARU 3500 ETSI",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010293","ARU 3560 ETSI",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010294","ARU 3570 ETSI",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010295","RRU 4400 FCC",true,false, false,false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010296","RRU 4500 FCC",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010297","RRU 4560 FCC",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010298","RRU 4570 FCC",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010299","ARU 3400 FCC",true,false, false,false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010300","ARU 3500 FCC",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010301","ARU 3560 FCC",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010302","ARU 3570 FCC",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010340","ARU 8500 ETSI",true,false, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010348","ARU 2400 ETSI",true,false, false,false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010349","ARU 2400 FCC",true,false, false,false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010448","RRU 4500 EGYPT",true,true,  false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010454","RRU 4500 CCC",true,true,  false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010482","RRU 6500 ETSI",true,true,  false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010512","ARU 2400 ETSI",true,false, false, false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010536","RRU 4500 SINGAPORE HP HB",true,false, true, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010537","ARU 2400 SINGAPORE LP HB",true,false, false, false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010551","RRU 1400 ETSI",true,false, false, false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010552","RRU 1400 FCC",true,false, false,false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010573","RRU 4500 ETSI",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010574","ARU 3500 ETSI",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010585","RRU 1400 SINGAPORE",true,false, false, false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010592","RRU 7700 ETSI",true,true, false, true,EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010593","ARU 7700 ETSI",true,true,  false,true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010594","RRU 7700 FCC",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010595","ARU 7700 FCC",true,true,  false,true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010664","ARU 2401 FCC",true,false, false, false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010671","ARU InLane ETSI",false,false, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010672","ARU InLane FCC",false,false,  false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010678","RRU 4500 ETSI (Gen4)",false,false, true, true, EnumReaderGeneration.Gen4),
            new ReaderTypeClass("52010679","RRU 4560 ETSI (Gen4)",false,false, true, true, EnumReaderGeneration.Gen4),
            new ReaderTypeClass("52010680","RRU 4570 ETSI (Gen4)",false,false, true, true, EnumReaderGeneration.Gen4),
            new ReaderTypeClass("52010681","ARU 3500 ETSI (Gen4)",false,false, true, true, EnumReaderGeneration.Gen4),
            new ReaderTypeClass("52010682","RRU 4500 FCC (Gen4)",false,false, true, true, EnumReaderGeneration.Gen4),
            new ReaderTypeClass("52010683","RRU 4560 FCC (Gen4)",false,false, true, true, EnumReaderGeneration.Gen4),
            new ReaderTypeClass("52010684","RRU 4570 FCC (Gen4)",false,false, true, true, EnumReaderGeneration.Gen4),
            new ReaderTypeClass("52010685","ARU 3500 FCC (Gen4)",false,false, true, true, EnumReaderGeneration.Gen4),
            new ReaderTypeClass("52010686","ARU 3560 ETSI (Gen4)",false,false, true, true, EnumReaderGeneration.Gen4),
            new ReaderTypeClass("52010687","ARU 3560 FCC (Gen4)",false,false, true, true, EnumReaderGeneration.Gen4),
            new ReaderTypeClass("52010688","ARU 3570 ETSI (Gen4)",false,false, true, true, EnumReaderGeneration.Gen4),
            new ReaderTypeClass("52010689","ARU 3570 FCC (Gen4)",false,false, true, true, EnumReaderGeneration.Gen4),
            new ReaderTypeClass("52010698","RRU 4500 JAPAN",true,true, false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010716","RRU 7800",true,true,  false, true, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010719","RRU 1400 ETSI",true,false, false, false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010720","RRU 1400 FCC",true,false, false, false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010721","ARU 2400 ETSI",true,false, false, false, EnumReaderGeneration.Gen3),
            new ReaderTypeClass("52010722","ARU 2401 FCC",true,false, false, false, EnumReaderGeneration.Gen3),
    };
    }
}
