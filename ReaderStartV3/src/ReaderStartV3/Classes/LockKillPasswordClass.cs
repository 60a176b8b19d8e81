/*
 * Provides the five lock settings for the kill password location, each combining an
 * EnumLockKillPassword value with a display text from the resources and an optional tooltip. All
 * instances are static and are created when the type is first used; LockKillPasswords lists them
 * in order, with NoChange first. Only Value takes part in equality and hashing, so Key and ToolTip
 * never affect comparisons.
 */
using System.Collections.Generic;

namespace ReaderStartV3.Classes
{
    public class LockKillPasswordClass
    {
        #region Constructors

        private LockKillPasswordClass(EnumLockKillPassword lockKillPassword, string toolTip = null)
        {
            // Resolved once per instance during static initialization, with the culture set in
            // Resources at that time. A missing entry falls back to the member name.
            Key = Properties.Resources.ResourceManager.GetString(lockKillPassword.ToString(), Properties.Resources.Culture) ?? lockKillPassword.ToString();
            Value = lockKillPassword;
            // Null for NoChange, which is built without a tooltip.
            ToolTip = toolTip;
        }

        #endregion Constructors

        #region Properties

        public string Key { get; }

        public EnumLockKillPassword Value { get; }

        public string ToolTip { get; }

        #endregion Properties

        #region Methods

        private bool Equals(LockKillPasswordClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            // A null argument is never equal, which also keeps the private Equals from seeing
            // null.
            if (ReferenceEquals(null, obj)) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            return obj.GetType() == GetType() && Equals((LockKillPasswordClass)obj);
        }

        public override int GetHashCode()
        {
            // For example, NotAccessiblePermalock hashes to 787200. Because equal Values give
            // equal hashes, instances work as dictionary keys.
            return (int)Value;
        }

        public static bool operator ==(LockKillPasswordClass left, LockKillPasswordClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(LockKillPasswordClass left, LockKillPasswordClass right)
        {
            // Negates the same null-tolerant comparison, so != with one null operand returns true.
            return !Equals(left, right);
        }

        #endregion Methods

        #region Enums

        public enum EnumLockKillPassword : uint
        {
            NoChange = 0,
            Accessible = 786432,
            AccessiblePermalock = 786688,
            AccessiblePassword = 786944,
            NotAccessiblePermalock = 787200
        }

        #endregion Enums

        #region Static

        public static LockKillPasswordClass NoChange { get; } = new LockKillPasswordClass(EnumLockKillPassword.NoChange);

        public static LockKillPasswordClass Accessible { get; } = new LockKillPasswordClass(EnumLockKillPassword.Accessible, "Associated password location is readable and writeable from either the open or secured states.");

        public static LockKillPasswordClass AccessiblePermalock { get; } = new LockKillPasswordClass(EnumLockKillPassword.AccessiblePermalock, "Associated password location is permanently readable and writeable from either the open or secured states and may never be locked.");

        public static LockKillPasswordClass AccessiblePassword { get; } = new LockKillPasswordClass(EnumLockKillPassword.AccessiblePassword, "Associated password location is readable and writeable from the secured state but not from the open state.");

        public static LockKillPasswordClass NotAccessiblePermalock { get; } = new LockKillPasswordClass(EnumLockKillPassword.NotAccessiblePermalock, "Associated password location is not readable or writeable from any state.");

        /// <summary>
        /// Built from the properties above. Reordering so that this comes first would leave null
        /// entries, because static initializers run top to bottom.
        /// </summary>
        public static List<LockKillPasswordClass> LockKillPasswords { get; } = new List<LockKillPasswordClass>(5) { NoChange, Accessible, AccessiblePermalock, AccessiblePassword, NotAccessiblePermalock };

        #endregion Static
    }
}
