/*
 * Defines a fixed catalogue of antenna property choices, each tying a short key text and a byte
 * value to one KRAIType. The constructor is private, so every instance is created once in a static
 * property, and AntennaProperties gathers the same instances grouped by type. Within each type
 * group the entry with Value 0 is keyed "All" and the others count up from 1, so a value only has
 * meaning together with its KRAIType. There is no equality override, so two entries are equal only
 * when they are the same instance.
 */
namespace ReaderStartV3.Classes
{
    /// <summary>
    /// The class is internal, so it is visible only inside its assembly. Key is plain text and is
    /// not looked up in the resources, unlike the LED function keys.
    /// </summary>
    internal class KRAIAntennaPropertyClass
    {
        /// <summary>
        /// The WiRa70 group has five entries: All at 0, then RHCP, LHCP, HP and VP at 1 to 4. The
        /// same keys and values recur for WRA7070 and Gen3_ARU, so Key and Value alone cannot tell
        /// these groups apart.
        /// </summary>
        public static KRAIAntennaPropertyClass WiRa_70_KRAIAntennaProperty_All { get; } = new KRAIAntennaPropertyClass(
            "All", 0, KRAIAntennaClass.EnumKRAIType.WiRa70);

        public static KRAIAntennaPropertyClass WiRa_70_KRAIAntennaProperty_RHCP { get; } = new KRAIAntennaPropertyClass(
            "RHCP", 1, KRAIAntennaClass.EnumKRAIType.WiRa70);

        public static KRAIAntennaPropertyClass WiRa_70_KRAIAntennaProperty_LHCP { get; } = new KRAIAntennaPropertyClass(
            "LHCP", 2, KRAIAntennaClass.EnumKRAIType.WiRa70);

        public static KRAIAntennaPropertyClass WiRa_70_KRAIAntennaProperty_HP { get; } = new KRAIAntennaPropertyClass(
            "HP", 3, KRAIAntennaClass.EnumKRAIType.WiRa70);

        public static KRAIAntennaPropertyClass WiRa_70_KRAIAntennaProperty_VP { get; } = new KRAIAntennaPropertyClass(
            "VP", 4, KRAIAntennaClass.EnumKRAIType.WiRa70);

        /// <summary>
        /// The WiRa30CSB group has four entries: All at 0, then L, C and R at 1 to 3. Its highest
        /// value is 3, not 4 as in the five-entry groups.
        /// </summary>
        public static KRAIAntennaPropertyClass WiRa_30_CSB_KRAIAntennaProperty_All { get; } = new KRAIAntennaPropertyClass(
                    "All", 0, KRAIAntennaClass.EnumKRAIType.WiRa30CSB);

        public static KRAIAntennaPropertyClass WiRa_30_CSB_KRAIAntennaProperty_L { get; } = new KRAIAntennaPropertyClass(
            "L", 1, KRAIAntennaClass.EnumKRAIType.WiRa30CSB);

        public static KRAIAntennaPropertyClass WiRa_30_CSB_KRAIAntennaProperty_C { get; } = new KRAIAntennaPropertyClass(
            "C", 2, KRAIAntennaClass.EnumKRAIType.WiRa30CSB);

        /// <summary>
        /// This property sits in the WiRa30CSB group with Value 3, and its name carries the "_CSB"
        /// part like its siblings.
        /// </summary>
        public static KRAIAntennaPropertyClass WiRa_30_CSB_KRAIAntennaProperty_R { get; } = new KRAIAntennaPropertyClass(
            "R", 3, KRAIAntennaClass.EnumKRAIType.WiRa30CSB);
                
        /// <summary>
        /// The WRA7070 group mirrors the WiRa70 keys and values exactly. Only KRAIType differs, and
        /// that keeps WiRa_70 RHCP and WRA_7070 RHCP apart when filtering by type.
        /// </summary>
        public static KRAIAntennaPropertyClass WRA_7070_KRAIAntennaProperty_All { get; } = new KRAIAntennaPropertyClass(
            "All", 0, KRAIAntennaClass.EnumKRAIType.WRA7070);
                
        public static KRAIAntennaPropertyClass WRA_7070_KRAIAntennaProperty_RHCP { get; } = new KRAIAntennaPropertyClass(
            "RHCP", 1, KRAIAntennaClass.EnumKRAIType.WRA7070);
                
        public static KRAIAntennaPropertyClass WRA_7070_KRAIAntennaProperty_LHCP { get; } = new KRAIAntennaPropertyClass(
            "LHCP", 2, KRAIAntennaClass.EnumKRAIType.WRA7070);
                
        public static KRAIAntennaPropertyClass WRA_7070_KRAIAntennaProperty_HP { get; } = new KRAIAntennaPropertyClass(
            "HP", 3, KRAIAntennaClass.EnumKRAIType.WRA7070);
                
        public static KRAIAntennaPropertyClass WRA_7070_KRAIAntennaProperty_VP { get; } = new KRAIAntennaPropertyClass(
            "VP", 4, KRAIAntennaClass.EnumKRAIType.WRA7070);


        /// <summary>
        /// The Gen3_ARU group again holds All plus RHCP, LHCP, HP and VP with values 0 to 4.
        /// </summary>
        public static KRAIAntennaPropertyClass Gen3_ARU_KRAIAntennaProperty_All { get; } = new KRAIAntennaPropertyClass(
            "All", 0, KRAIAntennaClass.EnumKRAIType.Gen3_ARU);

        public static KRAIAntennaPropertyClass Gen3_ARU_KRAIAntennaProperty_RHCP { get; } = new KRAIAntennaPropertyClass(
            "RHCP", 1, KRAIAntennaClass.EnumKRAIType.Gen3_ARU);

        public static KRAIAntennaPropertyClass Gen3_ARU_KRAIAntennaProperty_LHCP { get; } = new KRAIAntennaPropertyClass(
            "LHCP", 2, KRAIAntennaClass.EnumKRAIType.Gen3_ARU);

        public static KRAIAntennaPropertyClass Gen3_ARU_KRAIAntennaProperty_HP { get; } = new KRAIAntennaPropertyClass(
            "HP", 3, KRAIAntennaClass.EnumKRAIType.Gen3_ARU);

        public static KRAIAntennaPropertyClass Gen3_ARU_KRAIAntennaProperty_VP { get; } = new KRAIAntennaPropertyClass(
            "VP", 4, KRAIAntennaClass.EnumKRAIType.Gen3_ARU);
        
        /// <summary>
        /// The Gen3_ARU_CSB group repeats the WiRa30CSB layout of All, L, C and R at 0 to 3 under
        /// its own KRAIType.
        /// </summary>
        public static KRAIAntennaPropertyClass Gen3_ARU_CSB_KRAIAntennaProperty_All { get; } = new KRAIAntennaPropertyClass(
            "All", 0, KRAIAntennaClass.EnumKRAIType.Gen3_ARU_CSB);
                        
        public static KRAIAntennaPropertyClass Gen3_ARU_CSB_KRAIAntennaProperty_L { get; } = new KRAIAntennaPropertyClass(
            "L", 1, KRAIAntennaClass.EnumKRAIType.Gen3_ARU_CSB);

        public static KRAIAntennaPropertyClass Gen3_ARU_CSB_KRAIAntennaProperty_C { get; } = new KRAIAntennaPropertyClass(
            "C", 2, KRAIAntennaClass.EnumKRAIType.Gen3_ARU_CSB);

        public static KRAIAntennaPropertyClass Gen3_ARU_CSB_KRAIAntennaProperty_R { get; } = new KRAIAntennaPropertyClass(
            "R", 3, KRAIAntennaClass.EnumKRAIType.Gen3_ARU_CSB);
        
        /// <summary>
        /// The entries named InLane_ETSI carry KRAIType Gen3_ARU_InLane. Their non-All keys N, E, S
        /// and W take values 1 to 4.
        /// </summary>
        public static KRAIAntennaPropertyClass InLane_ETSI_KRAIAntennaProperty_All { get; } = new KRAIAntennaPropertyClass(
            "All", 0, KRAIAntennaClass.EnumKRAIType.Gen3_ARU_InLane);

        public static KRAIAntennaPropertyClass InLane_ETSI_KRAIAntennaProperty_N { get; } = new KRAIAntennaPropertyClass(
            "N", 1, KRAIAntennaClass.EnumKRAIType.Gen3_ARU_InLane);

        public static KRAIAntennaPropertyClass InLane_ETSI_KRAIAntennaProperty_E { get; } = new KRAIAntennaPropertyClass(
            "E", 2, KRAIAntennaClass.EnumKRAIType.Gen3_ARU_InLane);

        public static KRAIAntennaPropertyClass InLane_ETSI_KRAIAntennaProperty_S { get; } = new KRAIAntennaPropertyClass(
            "S", 3, KRAIAntennaClass.EnumKRAIType.Gen3_ARU_InLane);

        public static KRAIAntennaPropertyClass InLane_ETSI_KRAIAntennaProperty_W { get; } = new KRAIAntennaPropertyClass(
            "W", 4, KRAIAntennaClass.EnumKRAIType.Gen3_ARU_InLane);

        /// <summary>
        /// Lists all 28 entries in group order. Static initializers run in textual order, so this
        /// list must stay below the entries it references or it would hold nulls. For example,
        /// selecting the items whose KRAIType is WiRa30CSB yields All (0), L (1), C (2) and R (3)
        /// in that order. A new entry has to be added both as a property and here to appear in the
        /// list.
        /// </summary>
        public static System.Collections.Generic.List<KRAIAntennaPropertyClass> AntennaProperties { get; } = new System.Collections.Generic.List<KRAIAntennaPropertyClass>
        {
            WiRa_70_KRAIAntennaProperty_All,
            WiRa_70_KRAIAntennaProperty_RHCP,
            WiRa_70_KRAIAntennaProperty_LHCP,
            WiRa_70_KRAIAntennaProperty_HP,
            WiRa_70_KRAIAntennaProperty_VP,

            WiRa_30_CSB_KRAIAntennaProperty_All,
            WiRa_30_CSB_KRAIAntennaProperty_L,
            WiRa_30_CSB_KRAIAntennaProperty_C,
            WiRa_30_CSB_KRAIAntennaProperty_R,

            WRA_7070_KRAIAntennaProperty_All,
            WRA_7070_KRAIAntennaProperty_RHCP,
            WRA_7070_KRAIAntennaProperty_LHCP,
            WRA_7070_KRAIAntennaProperty_HP,
            WRA_7070_KRAIAntennaProperty_VP,
            
            Gen3_ARU_KRAIAntennaProperty_All,
            Gen3_ARU_KRAIAntennaProperty_RHCP,
            Gen3_ARU_KRAIAntennaProperty_LHCP,
            Gen3_ARU_KRAIAntennaProperty_HP,
            Gen3_ARU_KRAIAntennaProperty_VP,

            Gen3_ARU_CSB_KRAIAntennaProperty_All,
            Gen3_ARU_CSB_KRAIAntennaProperty_L,
            Gen3_ARU_CSB_KRAIAntennaProperty_C,
            Gen3_ARU_CSB_KRAIAntennaProperty_R,

            InLane_ETSI_KRAIAntennaProperty_All,
            InLane_ETSI_KRAIAntennaProperty_N,
            InLane_ETSI_KRAIAntennaProperty_E,
            InLane_ETSI_KRAIAntennaProperty_S,
            InLane_ETSI_KRAIAntennaProperty_W
        };


        /// <summary>
        /// Only the static initializers above call this constructor, so the set of instances is
        /// fixed once the class is initialised. The byte value has no range check.
        /// </summary>
        private KRAIAntennaPropertyClass(string key, byte value, KRAIAntennaClass.EnumKRAIType kraiType)
        {
            Key = key;
            Value = value;
            KRAIType = kraiType;
        }

        /// <summary>
        /// Key, Value and KRAIType are get-only and set once in the constructor, so holders of the
        /// shared instances cannot change them.
        /// </summary>
        public string Key { get; }
        public byte Value { get; }
        public KRAIAntennaClass.EnumKRAIType KRAIType { get; }
    }
}
