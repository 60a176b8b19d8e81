/*
 * Wraps each of the sixteen EnumInitialQ values in a fixed, shared instance that pairs the value
 * with a text key, and lists those instances in InitialQs for selection. The private constructor
 * builds each key from the enum's underlying number. Equality and hashing depend only on Value, so
 * an instance created through the public constructor with a different key still equals the shared
 * instance for the same value.
 */
using System.Collections.Generic;
using ReaderStartV3.Enums;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    public class InitialQClass
    {
        public InitialQClass(EnumInitialQ value, string key)
        {
            Key = key;
            Value = value;
        }

        public string      Key    { get; }
        public EnumInitialQ Value { get; }

        public static InitialQClass InitialQ0  { get; } = new InitialQClass(EnumInitialQ.InitialQ0);
        public static InitialQClass InitialQ1  { get; } = new InitialQClass(EnumInitialQ.InitialQ1);
        public static InitialQClass InitialQ2  { get; } = new InitialQClass(EnumInitialQ.InitialQ2);
        public static InitialQClass InitialQ3  { get; } = new InitialQClass(EnumInitialQ.InitialQ3);
        public static InitialQClass InitialQ4  { get; } = new InitialQClass(EnumInitialQ.InitialQ4);
        public static InitialQClass InitialQ5  { get; } = new InitialQClass(EnumInitialQ.InitialQ5);
        public static InitialQClass InitialQ6  { get; } = new InitialQClass(EnumInitialQ.InitialQ6);
        public static InitialQClass InitialQ7  { get; } = new InitialQClass(EnumInitialQ.InitialQ7);
        public static InitialQClass InitialQ8  { get; } = new InitialQClass(EnumInitialQ.InitialQ8);
        public static InitialQClass InitialQ9  { get; } = new InitialQClass(EnumInitialQ.InitialQ9);
        public static InitialQClass InitialQ10 { get; } = new InitialQClass(EnumInitialQ.InitialQ10);
        public static InitialQClass InitialQ11 { get; } = new InitialQClass(EnumInitialQ.InitialQ11);
        public static InitialQClass InitialQ12 { get; } = new InitialQClass(EnumInitialQ.InitialQ12);
        public static InitialQClass InitialQ13 { get; } = new InitialQClass(EnumInitialQ.InitialQ13);
        public static InitialQClass InitialQ14 { get; } = new InitialQClass(EnumInitialQ.InitialQ14);
        public static InitialQClass InitialQ15 { get; } = new InitialQClass(EnumInitialQ.InitialQ15);

        /// <summary>
        /// Static property initializers run in textual order, so this list must stay below the
        /// sixteen properties it reads. Moved above them, it would hold sixteen nulls.
        /// </summary>
        public static List<InitialQClass> InitialQs { get; } = new List<InitialQClass>(16)
        {
            InitialQ0,  InitialQ1,  InitialQ2,  InitialQ3,
            InitialQ4,  InitialQ5,  InitialQ6,  InitialQ7,
            InitialQ8,  InitialQ9,  InitialQ10, InitialQ11,
            InitialQ12, InitialQ13, InitialQ14, InitialQ15
        };

        /// <summary>
        /// The key is the underlying value cast to byte and formatted with Resources.Culture; for
        /// example, a member whose value is 12 gets the key "12".
        /// </summary>
        private InitialQClass(EnumInitialQ value) : this(value, ((byte)value).ToString(Resources.Culture)) { }

        private bool Equals(InitialQClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
            {
                return false;
            }

            // Because GetType is compared exactly, an instance of a derived type never equals one
            // of this type, even when Value matches.
            return ReferenceEquals(this, obj) || obj.GetType() == GetType() && Equals((InitialQClass) obj);
        }

        public override int GetHashCode()
        {
            // The hash is the enum's numeric value, which keeps it consistent with Equals
            // comparing Value.
            return (int) Value;
        }

        public static bool operator ==(InitialQClass left, InitialQClass right)
        {
            // The static object.Equals handles null operands before it calls the override.
            return Equals(left, right);
        }

        public static bool operator !=(InitialQClass left, InitialQClass right)
        {
            return !Equals(left, right);
        }
    }
}
