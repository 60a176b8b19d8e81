/*
 * Offers the four Flx comparison operators as fixed instances; each value is the two-bit code in
 * its label read as binary, e.g. "[10] ≠" is 2. FlxCompUnknown reuses value 0, the same as "≥",
 * and is kept out of All, so only its reference sets it apart.
 */
using System.Collections.Generic;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    class QueryXYFlxCompClass
    {
        private QueryXYFlxCompClass(byte value, string description)
        {
            Value = value;
            Description = description;
        }
        public byte Value { get; }
        public string Description { get; }
       
        public static QueryXYFlxCompClass FlxComp00 { get; } = new QueryXYFlxCompClass(0, "[00] ≥");
        public static QueryXYFlxCompClass FlxComp01 { get; } = new QueryXYFlxCompClass(1, "[01] ≤");
        public static QueryXYFlxCompClass FlxComp10 { get; } = new QueryXYFlxCompClass(2, "[10] ≠");
        public static QueryXYFlxCompClass FlxComp11 { get; } = new QueryXYFlxCompClass(3, "[11] =");
        public static QueryXYFlxCompClass FlxCompUnknown { get; } = new QueryXYFlxCompClass(0, Resources.Unknown);

        public static List<QueryXYFlxCompClass> All { get; } = new List<QueryXYFlxCompClass>(capacity: 4)
        {
            FlxComp00,
            FlxComp01,
            FlxComp10,
            FlxComp11
        };
    }
}
