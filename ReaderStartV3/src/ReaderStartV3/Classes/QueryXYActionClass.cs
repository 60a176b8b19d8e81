/*
 * Offers the eight query actions as fixed instances, each a byte value with a description; the
 * value is the three-bit code in the label read as binary, e.g. "[101]" is 5. The constructor is
 * private, so no other instances can be made, and All lists the eight in code order for selection.
 */
using System.Collections.Generic;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    class QueryXYActionClass
    {
        private QueryXYActionClass(byte value, string description)
        {
            Value = value;
            Description = description;
        }
        public byte Value { get; }
        public string Description { get; }
       
        public static QueryXYActionClass Action000 { get; } = new QueryXYActionClass(0, "[000] Matching: inventoried -> A   |   Non-Matching: inventoried -> B");
        public static QueryXYActionClass Action001 { get; } = new QueryXYActionClass(1, "[001] Matching: inventoried -> A   |   Non-Matching: do nothing");
        public static QueryXYActionClass Action010 { get; } = new QueryXYActionClass(2, "[010] Matching: do nothing   |   Non-Matching: inventoried -> B");
        public static QueryXYActionClass Action011 { get; } = new QueryXYActionClass(3, "[011] Matching: A -> B, B -> A   |   Non-Matching: do nothing");
        public static QueryXYActionClass Action100 { get; } = new QueryXYActionClass(4, "[100] Matching: inventoried -> B   |   Non-Matching: inventoried -> A");
        public static QueryXYActionClass Action101 { get; } = new QueryXYActionClass(5, "[101] Matching: inventoried -> B   |   Non-Matching: do nothing");
        public static QueryXYActionClass Action110 { get; } = new QueryXYActionClass(6, "[110] Matching: do nothing   |   Non-Matching: inventoried -> A");
        public static QueryXYActionClass Action111 { get; } = new QueryXYActionClass(7, "[111] Matching: do nothing   |   Non-Matching: A -> B, B -> A");
        /// <summary>
        /// Shares value 0 with Action000 and is not in All, so Value alone cannot tell the two
        /// apart; Equals is not overridden, so comparisons go by reference.
        /// </summary>
        public static QueryXYActionClass ActionUnknown { get; } = new QueryXYActionClass(0, Resources.Unknown);

        public static List<QueryXYActionClass> All { get; } = new List<QueryXYActionClass>(capacity: 8)
        {
            Action000,
            Action001,
            Action010,
            Action011,
            Action100,
            Action101,
            Action110,
            Action111
        };
    }
}
