/*
 * Defines a fixed catalogue of antenna types, each carrying a description, an order number, a
 * gain, an optional maximum input, a range category and an optional tooltip. Because the
 * constructor is private, every instance is one of the static properties declared here, and
 * AntennaTypes gathers all of them in the order the selection list uses. The class does not
 * override Equals, so lookups in AntennaTypes compare references to these shared instances.
 */
using ReaderStartV3.Properties;
using System;
using System.Collections.Generic;

namespace ReaderStartV3.Classes
{
    public class AntennaTypeClass
    {
        /// <summary>
        /// Custom is 0, so default(EnumAntennaType) counts as the custom category, and
        /// IsCustomAntenna is derived from that value.
        /// </summary>
        public enum EnumAntennaType
        {
            Custom = 0,
            WideRange = 1,
            MidRange = 2,
            LowRange = 3,
            SMSH = 4,
        }

        public string Description { get; }
        /// <summary>
        /// The only settable property, and the instances are shared statics, so changing Gain on
        /// one of them changes it for every holder of that entry until the process restarts.
        /// </summary>
        public double Gain { get; set; }
        /// <summary>
        /// Null when no limit is given, which the custom entry uses; the ETSI and FCC variants of
        /// one antenna can differ here, for example 32.65 against 30.0 for the Mid Range 100° PRO
        /// pair.
        /// </summary>
        public double? MaxInput { get; }
        public string OrderNumber { get; }
        public EnumAntennaType AntennaTypeRange { get; }
        /// <summary>
        /// Computed once in the constructor from the range category rather than stored separately,
        /// so it cannot disagree with AntennaTypeRange.
        /// </summary>
        public bool IsCustomAntenna { get; }
        public string ToolTip { get; }

        /// <summary>
        /// toolTip defaults to null, and none of the entries below pass one, so ToolTip is null for
        /// each of them.
        /// </summary>
        private AntennaTypeClass(string description, string orderNumber, double gain, double? maxInput, EnumAntennaType antennaTypeRange, string toolTip = null)
        {
            Description = description;
            OrderNumber = orderNumber;
            Gain = gain;
            MaxInput = maxInput;
            AntennaTypeRange = antennaTypeRange;
            IsCustomAntenna = antennaTypeRange == EnumAntennaType.Custom;
            ToolTip = toolTip;
        }
        /// <summary>
        /// The only entry with no order number and no maximum input; its description comes from the
        /// localized resources, while the others use fixed English text.
        /// </summary>
        public static AntennaTypeClass AntennaTypeCustomAntenna { get; } = new AntennaTypeClass(Resources.CustomAntenna, null, 5.25, null, EnumAntennaType.Custom);
        public static AntennaTypeClass AntennaType52010092ETSIFCC { get; } = new AntennaTypeClass("Ultra Low Range PRO ETSI/FCC", "52010092", 5.25, 30.0, EnumAntennaType.LowRange);
        public static AntennaTypeClass AntennaType52010084ETSI { get; } = new AntennaTypeClass("Low Range PRO ETSI", "52010084", 5.25, 27.0, EnumAntennaType.LowRange);
        public static AntennaTypeClass AntennaType52010085FCC { get; } = new AntennaTypeClass("Low Range PRO FCC", "52010085", 5.25, 27.0, EnumAntennaType.LowRange);
        public static AntennaTypeClass AntennaType52010082ETSI { get; } = new AntennaTypeClass("Mid Range 100° PRO ETSI", "52010082", 2.5, 32.65, EnumAntennaType.MidRange);
        public static AntennaTypeClass AntennaType52010083FCC { get; } = new AntennaTypeClass("Mid Range 100° PRO FCC", "52010083", 2.5, 30.0, EnumAntennaType.MidRange);
        public static AntennaTypeClass AntennaType52010172ETSIFCC { get; } = new AntennaTypeClass("SMid Range 100° PRO ETSI/FCC", "52010172", 5.25, 30.0, EnumAntennaType.MidRange);
        public static AntennaTypeClass AntennaType52010251ETSI { get; } = new AntennaTypeClass("Wide Range 40° PRO ETSI", "52010251", 15.5, 38.5, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010252FCC { get; } = new AntennaTypeClass("Wide Range 40° PRO FCC", "52010252", 16.0, 38.5, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010489ETSI { get; } = new AntennaTypeClass("Wide Range 25°35° PRO ETSI", "52010489", 15.0, 38.5, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010490FCC { get; } = new AntennaTypeClass("Wide Range 25°35° PRO FCC", "52010490", 15.0, 38.5, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010333ETSI { get; } = new AntennaTypeClass("Wide Range 70° PRO ETSI", "52010333", 8.5, 29.65, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010334FCC { get; } = new AntennaTypeClass("Wide Range 70° PRO FCC", "52010334", 8.5, 30.0, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010423ETSI { get; } = new AntennaTypeClass("Wide Range 60° PRO ETSI", "52010423", 5.5, 33.0, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010424FCC { get; } = new AntennaTypeClass("Wide Range 60° PRO FCC", "52010424", 5.5, 30.0, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010523ETSI { get; } = new AntennaTypeClass("SmartShelf 60° EDGE ETSI", "52010523", 5.0, 33.0, EnumAntennaType.SMSH);
        public static AntennaTypeClass AntennaType52010525FCC { get; } = new AntennaTypeClass("SmartShelf 60° EDGE FCC", "52010525", 4.5, 30.0, EnumAntennaType.SMSH);
        public static AntennaTypeClass AntennaType52010583ETSI { get; } = new AntennaTypeClass("Wide Range 30°70° PRO ETSI", "52010583", 11.5, 26.15, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010584FCC { get; } = new AntennaTypeClass("Wide Range 30°70° PRO FCC", "52010584", 11.5, 27.5, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010710ETSI { get; } = new AntennaTypeClass("Mid Range 90° EDGE ETSI", "52010710", 6.5, 31.75, EnumAntennaType.MidRange);
        public static AntennaTypeClass AntennaType52010711FCC { get; } = new AntennaTypeClass("Mid Range 90° EDGE FCC", "52010711", 6.5, 30.0, EnumAntennaType.MidRange);
        public static AntennaTypeClass AntennaType52010712ETSI { get; } = new AntennaTypeClass("Wide Range 55° EDGE ETSI", "52010712", 10.0, 28.25, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010713FCC { get; } = new AntennaTypeClass("Wide Range 55° EDGE FCC", "52010713", 10.0, 29.0, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010723ETSI { get; } = new AntennaTypeClass("Mid Range 100° EDGE ETSI", "52010723", 5.0, 30.25, EnumAntennaType.MidRange);
        public static AntennaTypeClass AntennaType52010725ETSI { get; } = new AntennaTypeClass("Wide Range 80° EDGE ETSI", "52010725", 7.5, 30.75, EnumAntennaType.WideRange);
        public static AntennaTypeClass AntennaType52010726FCC { get; } = new AntennaTypeClass("Wide Range 80° EDGE FCC", "52010726", 7.5, 30.0, EnumAntennaType.WideRange);

        /// <summary>
        /// Static initializers run in textual order, so this list must stay below the entries it
        /// references; moved above them, it would be filled with nulls. The position comments give
        /// each entry's place in the list, starting at 1.
        /// </summary>
        public static List<AntennaTypeClass> AntennaTypes { get; } = new List<AntennaTypeClass>
        {
        /* 1 */ AntennaTypeCustomAntenna
        /* 2 */,AntennaType52010712ETSI
        /* 3 */,AntennaType52010725ETSI
        /* 4 */,AntennaType52010583ETSI
        /* 5 */,AntennaType52010251ETSI
        /* 6 */,AntennaType52010333ETSI
        /* 7 */,AntennaType52010423ETSI
        /* 8 */,AntennaType52010713FCC
        /* 9 */,AntennaType52010726FCC
        /* 10 */,AntennaType52010252FCC
        /* 11 */,AntennaType52010334FCC
        /* 12 */,AntennaType52010424FCC
        /* 13 */,AntennaType52010584FCC
        /* 14 */,AntennaType52010710ETSI
        /* 15 */,AntennaType52010723ETSI
        /* 16 */,AntennaType52010082ETSI
        /* 17 */,AntennaType52010172ETSIFCC
        /* 18 */,AntennaType52010711FCC
        /* 19 */,AntennaType52010083FCC
        /* 20 */,AntennaType52010084ETSI
        /* 21 */,AntennaType52010085FCC
        /* 22 */,AntennaType52010092ETSIFCC
        /* 23 */,AntennaType52010523ETSI
        /* 24 */,AntennaType52010525FCC
        };
    }
}
