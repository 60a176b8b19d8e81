/*
 * Models the eight actions of a Gen2 Select command as fixed instances, each pairing its enum code
 * with a short display key. Static properties create one instance per code, and SelectActions then
 * gathers them in code order for the lists that bind to them. Because the constructor is private,
 * these eight are the only instances. Equality and hashing compare Value alone, so == holds for
 * two instances with the same code.
 */
using System;
using System.Collections.Generic;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Action of a Gen2 Select command, named by its 3-bit code 000 to 111 (what matching and
    /// non-matching tags do with the target flag). Equality uses only Value.
    /// </summary>
    public class SelectActionClass
    {
        /// <summary>
        /// Each value equals its 3-bit code, so (int)Value is the code sent; for example,
        /// SelectAction101 is 5, which is binary 101.
        /// </summary>
        public enum EnumSelectAction
        {
            SelectAction000 = 0,
            SelectAction001 = 1,
            SelectAction010 = 2,
            SelectAction011 = 3,
            SelectAction100 = 4,
            SelectAction101 = 5,
            SelectAction110 = 6,
            SelectAction111 = 7
        }

        public static SelectActionClass SelectAction000 { get; } = new SelectActionClass(EnumSelectAction.SelectAction000);
        public static SelectActionClass SelectAction001 { get; } = new SelectActionClass(EnumSelectAction.SelectAction001);
        public static SelectActionClass SelectAction010 { get; } = new SelectActionClass(EnumSelectAction.SelectAction010);
        public static SelectActionClass SelectAction011 { get; } = new SelectActionClass(EnumSelectAction.SelectAction011);
        public static SelectActionClass SelectAction100 { get; } = new SelectActionClass(EnumSelectAction.SelectAction100);
        public static SelectActionClass SelectAction101 { get; } = new SelectActionClass(EnumSelectAction.SelectAction101);
        public static SelectActionClass SelectAction110 { get; } = new SelectActionClass(EnumSelectAction.SelectAction110);
        public static SelectActionClass SelectAction111 { get; } = new SelectActionClass(EnumSelectAction.SelectAction111);

        /// <summary>
        /// Must stay below the instances: static initializers run in order.
        /// </summary>
        public static List<SelectActionClass> SelectActions { get; } = new List<SelectActionClass>(8)
        {
            SelectAction000,
            SelectAction001,
            SelectAction010,
            SelectAction011,
            SelectAction100,
            SelectAction101,
            SelectAction110,
            SelectAction111
        };

        public string Key { get; }
        public EnumSelectAction Value { get; }

        /// <summary>
        /// Being private keeps the eight static instances as the only ones, so a lookup in
        /// SelectActions always finds a match.
        /// </summary>
        private SelectActionClass(EnumSelectAction value)
        {
            // Strips the prefix from the enum name, e.g. SelectAction101 gives "101".
            Key = value.ToString().Replace("SelectAction", String.Empty);
            Value = value;
        }

        /// <summary>
        /// Called only from Equals(object), after the type check, so other is never null here.
        /// </summary>
        private bool Equals(SelectActionClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Comparing GetType() rather than using "is" means a derived type never equals a
            // SelectActionClass.
            return obj.GetType() == GetType() && Equals((SelectActionClass)obj);
        }

        public override int GetHashCode()
        {
            // The code 0 to 7 is distinct for each action and matches Equals, which fits
            // dictionary and list lookups.
            return (int)Value;
        }

        public static bool operator ==(SelectActionClass left, SelectActionClass right)
        {
            // The static object.Equals returns true for two nulls and false when only one side is
            // null; otherwise it calls the override above.
            return Equals(left, right);
        }

        public static bool operator !=(SelectActionClass left, SelectActionClass right)
        {
            return !Equals(left, right);
        }
    }
}
