/*
 * Offers a fixed set of ack-data choices, each a byte value with a description whose binary prefix
 * matches the value, e.g. "10: TID" is 2. The constructor is private, so only these instances
 * exist, and AckDataUnknown, with value 0, is left out of All.
 */
using System.Collections.Generic;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    class QueryXYAckDataClass
    {
        private QueryXYAckDataClass(byte value, string description)
        {
            Value = value;
            Description = description;
        }
        public byte Value { get; }
        public string Description { get; }
       
        public static QueryXYAckDataClass AckData01 { get; } = new QueryXYAckDataClass(1, "01: EPC");
        public static QueryXYAckDataClass AckData10 { get; } = new QueryXYAckDataClass(2, "10: TID");
        public static QueryXYAckDataClass AckDataUnknown { get; } = new QueryXYAckDataClass(0, Resources.Unknown);

        public static List<QueryXYAckDataClass> All { get; } = new List<QueryXYAckDataClass>(capacity: 2)
        {
            AckData01,
            AckData10
        };
    }
}
