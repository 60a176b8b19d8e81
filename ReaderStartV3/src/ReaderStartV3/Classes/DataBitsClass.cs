/*
 * Represents the four serial data-bit settings as a fixed set of shared instances. Each instance
 * pairs an EnumDataBit value with a display text, which is looked up in the resources by the enum
 * member's name. The constructor is private, so the static properties and the DataBits list are
 * the only instances. Equality, hashing and both operators compare the enum value alone.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using ReaderStartV3.Enums;

namespace ReaderStartV3.Classes
{
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    [Serializable]
    public class DataBitsClass
    {
        private DataBitsClass(EnumDataBit dataBit)
        {
            // GetString returns null when the resources have no entry for the member name, so Key
            // can be null.
            Key = ReaderStartV3.Properties.Resources.ResourceManager.GetString(dataBit.ToString(), ReaderStartV3.Properties.Resources.Culture);
            Value = dataBit;
        }

        public string Key { get; }
        public EnumDataBit Value { get; }

        private bool Equals(DataBitsClass other)
        {
            return this.Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((DataBitsClass)obj);
        }

        public override int GetHashCode()
        {
            // The hash is the enum's integer value, which matches Equals comparing Value only.
            return (int)this.Value;
        }
        public static bool operator ==(DataBitsClass left, DataBitsClass right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(DataBitsClass left, DataBitsClass right)
        {
            return !object.Equals(left, right);
        }

        public static DataBitsClass DataBits5 { get; } = new DataBitsClass(EnumDataBit.DataBits5);
        public static DataBitsClass DataBits6 { get; } = new DataBitsClass(EnumDataBit.DataBits6);
        public static DataBitsClass DataBits7 { get; } = new DataBitsClass(EnumDataBit.DataBits7);
        public static DataBitsClass DataBits8 { get; } = new DataBitsClass(EnumDataBit.DataBits8);

        /// <summary>
        /// Static initializers run in textual order, so the four instances above already exist
        /// here; moving this list above them would fill it with nulls.
        /// </summary>
        public static List<DataBitsClass> DataBits { get; } = new List<DataBitsClass>(4)
        {
            DataBits5,
            DataBits6,
            DataBits7,
            DataBits8
        };
    }
}
