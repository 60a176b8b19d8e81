/*
 * Offers the stop-bit settings as three fixed, serializable instances. Each pairs an EnumStopBits
 * value with a display key from the resources, and they are listed in StopBits in the order
 * StopBits1, StopBits15, StopBits2. Equality and hashing use only Value.
 */
using ReaderStartV3.Enums;
using ReaderStartV3.Properties;
using System;
using System.Collections.Generic;

namespace ReaderStartV3.Classes
{
    [Serializable]
    public class StopBitsClass
    {
        public static StopBitsClass StopBits1 { get; } = new(EnumStopBits.StopBits1);

        public static StopBitsClass StopBits15 { get; } = new(EnumStopBits.StopBits15);

        public static StopBitsClass StopBits2 { get; } = new(EnumStopBits.StopBits2);

        public static List<StopBitsClass> StopBits { get; } = new(3) { StopBits1, StopBits15, StopBits2 };

        public string Key { get; }

        public EnumStopBits Value { get; }

        private StopBitsClass(EnumStopBits stopBits)
        {
            // There is no fallback here: ResourceManager.GetString returns null when no entry
            // matches the enum name, so Key can be null.
            Key = Resources.ResourceManager.GetString(stopBits.ToString(), Resources.Culture);
            Value = stopBits;
        }

        private bool Equals(StopBitsClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a derived type never equals a base
            // instance, even with the same Value.
            return obj.GetType() == GetType() && Equals((StopBitsClass)obj);
        }

        public override int GetHashCode()
        {
            // The value is narrowed to byte and then widened to int for the hash.
            return (byte)Value;
        }

        public static bool operator ==(StopBitsClass left, StopBitsClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(StopBitsClass left, StopBitsClass right)
        {
            return !Equals(left, right);
        }
    }
}
