/*
 * Offers five fixed lock choices for a password location, each pairing an EnumLockAccessPassword
 * value with a display text and an optional tooltip. The instances are built once during static
 * initialization and gathered, in a fixed order, in LockAccessPasswords. Equality, the == and !=
 * operators and the hash all depend only on Value.
 */
using System.Collections.Generic;

namespace ReaderStartV3.Classes
{
    public class LockAccessPasswordClass
    {
        #region Constructors

        private LockAccessPasswordClass(EnumLockAccessPassword lockAccessPassword, string toolTip = null)
        {
            // Key is looked up once, using the member name and the culture that Resources holds at
            // that moment, so a later culture change leaves Key as it was. With no resource entry,
            // the raw name, e.g. "AccessiblePermalock", is used.
            Key = Properties.Resources.ResourceManager.GetString(lockAccessPassword.ToString(), Properties.Resources.Culture) ?? lockAccessPassword.ToString();
            Value = lockAccessPassword;
            ToolTip = toolTip;
        }

        #endregion Constructors

        #region Properties

        public string Key { get; }

        public EnumLockAccessPassword Value { get; }

        public string ToolTip { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Only reached from Equals(object) after the type check, so other is never null here.
        /// </summary>
        private bool Equals(LockAccessPasswordClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            return obj.GetType() == GetType() && Equals((LockAccessPasswordClass)obj);
        }

        public override int GetHashCode()
        {
            // The hash is the numeric value, e.g. Accessible gives 196608. All listed values fit
            // in int, so the cast does not change them.
            return (int)Value;
        }

        public static bool operator ==(LockAccessPasswordClass left, LockAccessPasswordClass right)
        {
            // object.Equals yields true for two nulls and false for one, and otherwise calls the
            // override, so == does not throw on null operands.
            return Equals(left, right);
        }

        public static bool operator !=(LockAccessPasswordClass left, LockAccessPasswordClass right)
        {
            return !Equals(left, right);
        }

        #endregion Methods

        #region Enums

        public enum EnumLockAccessPassword : uint
        {
            NoChange = 0,
            Accessible = 196608,
            AccessiblePermalock = 196672,
            AccessiblePassword = 196736,
            NotAccessiblePermalock = 196800
        }

        #endregion Enums

        #region Static

        public static LockAccessPasswordClass NoChange { get; } = new LockAccessPasswordClass(EnumLockAccessPassword.NoChange);

        public static LockAccessPasswordClass Accessible { get; } = new LockAccessPasswordClass(EnumLockAccessPassword.Accessible, "Associated password location is readable and writeable from either the open or secured states.");

        public static LockAccessPasswordClass AccessiblePermalock { get; } = new LockAccessPasswordClass(EnumLockAccessPassword.AccessiblePermalock, "Associated password location is permanently readable and writeable from either the open or secured states and may never be locked.");

        public static LockAccessPasswordClass AccessiblePassword { get; } = new LockAccessPasswordClass(EnumLockAccessPassword.AccessiblePassword, "Associated password location is readable and writeable from the secured state but not from the open state.");

        public static LockAccessPasswordClass NotAccessiblePermalock { get; } = new LockAccessPasswordClass(EnumLockAccessPassword.NotAccessiblePermalock, "Associated password location is not readable or writeable from any state.");

        /// <summary>
        /// Static properties initialize top to bottom, so this list must stay below the five
        /// instances. Placed above them, it would hold nulls.
        /// </summary>
        public static List<LockAccessPasswordClass> LockAccessPasswords { get; } = new List<LockAccessPasswordClass>(5) { NoChange, Accessible, AccessiblePermalock, AccessiblePassword, NotAccessiblePermalock };

        #endregion Static
    }
}
