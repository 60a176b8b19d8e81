using System.Collections.Generic;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// A GPIO action list of the reader, by number. GPIOActionListNoAction (255) is what an input
    /// edge is assigned to when it shall start no action list. Equality uses only Value.
    /// </summary>
    public class GPIOActionListClass
    {
        public enum EnumGPIOActionList : byte
        {
            GPIOActionList0 = 0,
            GPIOActionList1 = 1,
            GPIOActionList2 = 2,
            GPIOActionList3 = 3,
            GPIOActionList4 = 4,
            GPIOActionList5 = 5,
            GPIOActionList6 = 6,
            GPIOActionList7 = 7,
            GPIOActionListNoAction = 255
        }

        public static GPIOActionListClass GPIOActionList0 { get; } = new GPIOActionListClass(EnumGPIOActionList.GPIOActionList0);
        public static GPIOActionListClass GPIOActionList1 { get; } = new GPIOActionListClass(EnumGPIOActionList.GPIOActionList1);
        public static GPIOActionListClass GPIOActionList2 { get; } = new GPIOActionListClass(EnumGPIOActionList.GPIOActionList2);
        public static GPIOActionListClass GPIOActionList3 { get; } = new GPIOActionListClass(EnumGPIOActionList.GPIOActionList3);
        public static GPIOActionListClass GPIOActionList4 { get; } = new GPIOActionListClass(EnumGPIOActionList.GPIOActionList4);
        public static GPIOActionListClass GPIOActionList5 { get; } = new GPIOActionListClass(EnumGPIOActionList.GPIOActionList5);
        public static GPIOActionListClass GPIOActionList6 { get; } = new GPIOActionListClass(EnumGPIOActionList.GPIOActionList6);
        public static GPIOActionListClass GPIOActionList7 { get; } = new GPIOActionListClass(EnumGPIOActionList.GPIOActionList7);
        public static GPIOActionListClass GPIOActionListNoAction { get; } = new GPIOActionListClass(EnumGPIOActionList.GPIOActionListNoAction);

        /// <summary>
        /// The lists that can be read and written. Must stay below the instances: static
        /// initializers run in order.
        /// </summary>
        public static List<GPIOActionListClass> GPIOActionLists { get; } = new List<GPIOActionListClass>(8)
        {
            GPIOActionList0, GPIOActionList1, GPIOActionList2, GPIOActionList3,
            GPIOActionList4, GPIOActionList5, GPIOActionList6, GPIOActionList7
        };

        /// <summary>
        /// The choices for assigning an input edge: no action, then every list.
        /// </summary>
        public static List<GPIOActionListClass> GPIOActionListsAssign { get; } = new List<GPIOActionListClass>(9)
        {
            GPIOActionListNoAction,
            GPIOActionList0, GPIOActionList1, GPIOActionList2, GPIOActionList3,
            GPIOActionList4, GPIOActionList5, GPIOActionList6, GPIOActionList7
        };

        public string Key { get; }
        public EnumGPIOActionList Value { get; }

        /// <summary>
        /// The key is the list number, for example GPIOActionList3 becomes "3"; no action shows
        /// the "None" text.
        /// </summary>
        private GPIOActionListClass(EnumGPIOActionList value)
        {
            Key = value == EnumGPIOActionList.GPIOActionListNoAction ? Resources.None : ((byte)value).ToString(Resources.Culture);
            Value = value;
        }

        private bool Equals(GPIOActionListClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((GPIOActionListClass)obj);
        }

        public override int GetHashCode()
        {
            return (int)Value;
        }

        public static bool operator ==(GPIOActionListClass left, GPIOActionListClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(GPIOActionListClass left, GPIOActionListClass right)
        {
            return !Equals(left, right);
        }
    }
}
