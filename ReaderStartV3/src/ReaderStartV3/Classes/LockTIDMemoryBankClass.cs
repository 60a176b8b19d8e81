/*
 * Defines the five lock choices for the TID memory bank as static instances of a class that cannot
 * be built elsewhere. Each holds an EnumLockTIDMemoryBank value, a resource-based display text and
 * an optional tooltip, and LockTIDMemoryBanks returns them in a fixed order. Comparison and
 * hashing use Value alone, so any two instances wrapping the same value are treated as equal.
 */
using System.Collections.Generic;

namespace ReaderStartV3.Classes
{
    public class LockTIDMemoryBankClass
    {
        #region Constructors

        private LockTIDMemoryBankClass(EnumLockTIDMemoryBank lockTIDMemoryBank, string toolTip = null)
        {
            // The enum member name is the resource key, e.g. "WriteablePermalock". When no entry
            // exists, that same name becomes Key.
            Key = Properties.Resources.ResourceManager.GetString(lockTIDMemoryBank.ToString(), Properties.Resources.Culture) ?? lockTIDMemoryBank.ToString();
            Value = lockTIDMemoryBank;
            ToolTip = toolTip;
        }

        #endregion Constructors

        #region Properties

        public string Key { get; }

        public EnumLockTIDMemoryBank Value { get; }

        public string ToolTip { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// No null check is needed, since only Equals(object) calls this, after ruling out null and
        /// other types.
        /// </summary>
        private bool Equals(LockTIDMemoryBankClass other)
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
            return obj.GetType() == GetType() && Equals((LockTIDMemoryBankClass)obj);
        }

        public override int GetHashCode()
        {
            // The cast to int keeps the numbers as they are, e.g. Writeable hashes to 12288 and
            // NoChange to 0.
            return (int)Value;
        }

        public static bool operator ==(LockTIDMemoryBankClass left, LockTIDMemoryBankClass right)
        {
            // Two nulls compare equal, while a null and an instance do not; otherwise the virtual
            // Equals decides.
            return Equals(left, right);
        }

        public static bool operator !=(LockTIDMemoryBankClass left, LockTIDMemoryBankClass right)
        {
            return !Equals(left, right);
        }

        #endregion Methods

        #region Enums

        public enum EnumLockTIDMemoryBank : uint
        {
            NoChange = 0,
            Writeable = 12288,
            WriteablePermalock = 12292,
            WriteablePassword = 12296,
            NotWriteablePermalock = 12300
        }

        #endregion Enums

        #region Static

        public static LockTIDMemoryBankClass NoChange { get; } = new LockTIDMemoryBankClass(EnumLockTIDMemoryBank.NoChange);

        public static LockTIDMemoryBankClass Writeable { get; } = new LockTIDMemoryBankClass(EnumLockTIDMemoryBank.Writeable, "Associated memory bank is writeable from either the open or secured states.");

        public static LockTIDMemoryBankClass WriteablePermalock { get; } = new LockTIDMemoryBankClass(EnumLockTIDMemoryBank.WriteablePermalock, "Associated memory bank is permanently writeable from either the open or secured states and may never be locked.");

        public static LockTIDMemoryBankClass WriteablePassword { get; } = new LockTIDMemoryBankClass(EnumLockTIDMemoryBank.WriteablePassword, "Associated memory bank is writeable from the secured state but not from the open state.");

        public static LockTIDMemoryBankClass NotWriteablePermalock { get; } = new LockTIDMemoryBankClass(EnumLockTIDMemoryBank.NotWriteablePermalock, "Associated memory bank is not writeable from any state.");

        /// <summary>
        /// Initialized after the instances it lists, because static property initializers run in
        /// textual order. The capacity of 5 matches the entries.
        /// </summary>
        public static List<LockTIDMemoryBankClass> LockTIDMemoryBanks { get; } = new List<LockTIDMemoryBankClass>(5) { NoChange, Writeable, WriteablePermalock, WriteablePassword, NotWriteablePermalock };

        #endregion Static
    }
}
