/*
 * Offers the eight select types as fixed instances whose values 0 to 7 are the three-bit codes in
 * their labels read as binary, e.g. "[110] CCSI" is 6. The private constructor keeps the set
 * closed, and All lists the types in code order.
 */
using System.Collections.Generic;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    class QueryXYSelTypeClass
    {
        private QueryXYSelTypeClass(byte value, string description)
        {
            Value = value;
            Description = description;
        }
        public byte Value { get; }
        public string Description { get; }
       
        public static QueryXYSelTypeClass SelType000 { get; } = new QueryXYSelTypeClass(0, "[000] None");
        /// <summary>
        /// Has the same description text after its prefix as SelType000, so only Value or the
        /// binary prefix tells the two apart in a list.
        /// </summary>
        public static QueryXYSelTypeClass SelType001 { get; } = new QueryXYSelTypeClass(1, "[001] None");
        public static QueryXYSelTypeClass SelType010 { get; } = new QueryXYSelTypeClass(2, "[010] T");
        public static QueryXYSelTypeClass SelType011 { get; } = new QueryXYSelTypeClass(3, "[011] All");
        public static QueryXYSelTypeClass SelType100 { get; } = new QueryXYSelTypeClass(4, "[100] T+");
        public static QueryXYSelTypeClass SelType101 { get; } = new QueryXYSelTypeClass(5, "[101] MDID");
        public static QueryXYSelTypeClass SelType110 { get; } = new QueryXYSelTypeClass(6, "[110] CCSI");
        public static QueryXYSelTypeClass SelType111 { get; } = new QueryXYSelTypeClass(7, "[111] XPC");
        /// <summary>
        /// Shares value 0 with SelType000 and is not in All.
        /// </summary>
        public static QueryXYSelTypeClass SelTypeUnknown { get; } = new QueryXYSelTypeClass(0, Resources.Unknown);

        public static List<QueryXYSelTypeClass> All { get; } = new List<QueryXYSelTypeClass>(capacity: 8)
        {
            SelType000,
            SelType001,
            SelType010,
            SelType011,
            SelType100,
            SelType101,
            SelType110,
            SelType111
        };
    }
}
