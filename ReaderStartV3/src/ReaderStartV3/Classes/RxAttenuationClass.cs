/*
 * Models the receive attenuation setting as a closed set of shared instances for the members
 * RxAttenuation0 through RxAttenuation31. Each instance pairs its enum value with a text Key
 * derived from the numeric value. The private constructor makes the static properties the only
 * instances, and RxAttenuations gathers all 32 in ascending order. Equality and hashing depend
 * only on Value, so two references compare equal exactly when they wrap the same enum member.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ReaderStartV3.Enums;

namespace ReaderStartV3.Classes
{
    public class RxAttenuationClass
    {
        /// <summary>
        /// Decimal text of the enum's underlying value, computed once in the constructor; a member
        /// whose value is 12 gives "12".
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Static properties are initialized in textual order, so all 32 singletons exist before
        /// RxAttenuations below reads them.
        /// </summary>
        public static RxAttenuationClass RxAttenuation0 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation0);

        public static RxAttenuationClass RxAttenuation1 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation1);

        public static RxAttenuationClass RxAttenuation2 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation2);

        public static RxAttenuationClass RxAttenuation3 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation3);

        public static RxAttenuationClass RxAttenuation4 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation4);

        public static RxAttenuationClass RxAttenuation5 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation5);

        public static RxAttenuationClass RxAttenuation6 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation6);

        public static RxAttenuationClass RxAttenuation7 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation7);

        public static RxAttenuationClass RxAttenuation8 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation8);

        public static RxAttenuationClass RxAttenuation9 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation9);

        public static RxAttenuationClass RxAttenuation10 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation10);

        public static RxAttenuationClass RxAttenuation11 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation11);

        public static RxAttenuationClass RxAttenuation12 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation12);

        public static RxAttenuationClass RxAttenuation13 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation13);

        public static RxAttenuationClass RxAttenuation14 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation14);

        public static RxAttenuationClass RxAttenuation15 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation15);

        public static RxAttenuationClass RxAttenuation16 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation16);

        public static RxAttenuationClass RxAttenuation17 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation17);

        public static RxAttenuationClass RxAttenuation18 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation18);

        public static RxAttenuationClass RxAttenuation19 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation19);

        public static RxAttenuationClass RxAttenuation20 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation20);

        public static RxAttenuationClass RxAttenuation21 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation21);

        public static RxAttenuationClass RxAttenuation22 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation22);

        public static RxAttenuationClass RxAttenuation23 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation23);

        public static RxAttenuationClass RxAttenuation24 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation24);

        public static RxAttenuationClass RxAttenuation25 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation25);

        public static RxAttenuationClass RxAttenuation26 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation26);

        public static RxAttenuationClass RxAttenuation27 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation27);

        public static RxAttenuationClass RxAttenuation28 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation28);

        public static RxAttenuationClass RxAttenuation29 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation29);

        public static RxAttenuationClass RxAttenuation30 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation30);

        public static RxAttenuationClass RxAttenuation31 { get; } = new RxAttenuationClass(EnumRxAttenuation.RxAttenuation31);

        /// <summary>
        /// Must stay after the 32 singleton properties: its initializer reads them, and if it ran
        /// first it would capture null entries. The capacity of 32 equals the element count, so the
        /// list does not reallocate while filling, and the element at index 5 is RxAttenuation5.
        /// </summary>
        public static List<RxAttenuationClass> RxAttenuations { get; } = new List<RxAttenuationClass>(32)
        {
            RxAttenuation0,
            RxAttenuation1,
            RxAttenuation2,
            RxAttenuation3,
            RxAttenuation4,
            RxAttenuation5,
            RxAttenuation6,
            RxAttenuation7,
            RxAttenuation8,
            RxAttenuation9,
            RxAttenuation10,
            RxAttenuation11,
            RxAttenuation12,
            RxAttenuation13,
            RxAttenuation14,
            RxAttenuation15,
            RxAttenuation16,
            RxAttenuation17,
            RxAttenuation18,
            RxAttenuation19,
            RxAttenuation20,
            RxAttenuation21,
            RxAttenuation22,
            RxAttenuation23,
            RxAttenuation24,
            RxAttenuation25,
            RxAttenuation26,
            RxAttenuation27,
            RxAttenuation28,
            RxAttenuation29,
            RxAttenuation30,
            RxAttenuation31
        };

        /// <summary>
        /// The enum member this instance wraps, and the only input to equality and the hash code.
        /// </summary>
        public EnumRxAttenuation Value { get; }

        /// <summary>
        /// Private, so no code outside this class can create further instances and the shared
        /// static ones are the full set.
        /// </summary>
        private RxAttenuationClass(EnumRxAttenuation rxAttenuation)
        {
            // Casts to byte before formatting, so the text is the plain number rather than the
            // member name. Properties.Resources.Culture supplies the format provider, and if it is
            // null, byte.ToString uses the current culture.
            Key = ((byte)rxAttenuation).ToString(Properties.Resources.Culture);
            Value = rxAttenuation;
        }

        /// <summary>
        /// Called only from the public Equals after the null and exact-type checks, so other is
        /// never null here.
        /// </summary>
        private bool Equals(RxAttenuationClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type to match, not just assignability, before casting and
            // comparing Value.
            return obj.GetType() == GetType() && Equals((RxAttenuationClass)obj);
        }

        public override int GetHashCode()
        {
            // Uses the enum's integer value directly, so equal instances share a hash, as Equals
            // requires.
            return (int)Value;
        }

        public static bool operator ==(RxAttenuationClass left, RxAttenuationClass right)
        {
            // Resolves to the static object.Equals(object, object), which returns true for two
            // nulls, false for one null, and otherwise calls the overridden Equals above.
            return Equals(left, right);
        }

        public static bool operator !=(RxAttenuationClass left, RxAttenuationClass right)
        {
            // Negates the same static object.Equals call, so == and != always give opposite
            // results, nulls included.
            return !Equals(left, right);
        }
    }
}
