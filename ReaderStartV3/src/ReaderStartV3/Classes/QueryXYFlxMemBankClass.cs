/*
 * Offers the three selectable memory banks as fixed instances, with values 1 to 3 matching the
 * binary code in each label, e.g. "[11] USR" is 3. No listed bank uses 0, so FlxMemBankUnknown,
 * which is left out of All, has a value distinct from all of them.
 */
using System.Collections.Generic;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    class QueryXYFlxMemBankClass
    {
        private QueryXYFlxMemBankClass(byte value, string description)
        {
            Value = value;
            Description = description;
        }
        public byte Value { get; }
        public string Description { get; }
       
        public static QueryXYFlxMemBankClass FlxMemBank01 { get; } = new QueryXYFlxMemBankClass(1, "[01] EPC");
        public static QueryXYFlxMemBankClass FlxMemBank10 { get; } = new QueryXYFlxMemBankClass(2, "[10] TID");
        public static QueryXYFlxMemBankClass FlxMemBank11 { get; } = new QueryXYFlxMemBankClass(3, "[11] USR");
        public static QueryXYFlxMemBankClass FlxMemBankUnknown { get; } = new QueryXYFlxMemBankClass(0, Resources.Unknown);

        public static List<QueryXYFlxMemBankClass> All { get; } = new List<QueryXYFlxMemBankClass>(capacity: 3)
        {
            FlxMemBank01,
            FlxMemBank10,
            FlxMemBank11
        };
    }
}
