/*
 * Lists the five lock settings for the user memory bank, each an instance pairing an
 * EnumLockUserMemoryBank value with localized display text and an optional tooltip. The private
 * constructor means only the static properties below exist, gathered in LockUserMemoryBanks in a
 * fixed order. Equality, hashing and the operators all look only at Value.
 */
using System.Collections.Generic;

namespace ReaderStartV3.Classes
{
    public class LockUserMemoryBankClass
    {
        #region Constructors

        private LockUserMemoryBankClass(EnumLockUserMemoryBank lockUserMemoryBank, string toolTip = null)
        {
            // The display text is read once during static initialization. If the resource for the
            // member name is missing, the name itself is used, e.g. "NotWriteablePermalock".
            Key = Properties.Resources.ResourceManager.GetString(lockUserMemoryBank.ToString(), Properties.Resources.Culture) ?? lockUserMemoryBank.ToString();
            Value = lockUserMemoryBank;
            // Stays null for NoChange, the only instance built without a tooltip.
            ToolTip = toolTip;
        }

        #endregion Constructors

        #region Properties

        public string Key { get; }

        public EnumLockUserMemoryBank Value { get; }

        public string ToolTip { get; }

        #endregion Properties

        #region Methods

        private bool Equals(LockUserMemoryBankClass other)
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
            // Matching types are required before the cast, so the cast never throws and instances
            // of other classes are always unequal.
            return obj.GetType() == GetType() && Equals((LockUserMemoryBankClass)obj);
        }

        public override int GetHashCode()
        {
            // The hash equals the numeric value, e.g. WriteablePassword gives 3074, so equal
            // Values share the same hash bucket.
            return (int)Value;
        }

        public static bool operator ==(LockUserMemoryBankClass left, LockUserMemoryBankClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(LockUserMemoryBankClass left, LockUserMemoryBankClass right)
        {
            // The inverse of ==, so it also handles null operands without throwing.
            return !Equals(left, right);
        }

        #endregion Methods

        #region Enums

        public enum EnumLockUserMemoryBank : uint
        {
            NoChange = 0,
            Writeable = 3072,
            WriteablePermalock = 3073,
            WriteablePassword = 3074,
            NotWriteablePermalock = 3075
        }

        #endregion Enums

        #region Static

        public static LockUserMemoryBankClass NoChange { get; } = new LockUserMemoryBankClass(EnumLockUserMemoryBank.NoChange);

        public static LockUserMemoryBankClass Writeable { get; } = new LockUserMemoryBankClass(EnumLockUserMemoryBank.Writeable, "Associated memory bank is writeable from either the open or secured states.");

        public static LockUserMemoryBankClass WriteablePermalock { get; } = new LockUserMemoryBankClass(EnumLockUserMemoryBank.WriteablePermalock, "Associated memory bank is permanently writeable from either the open or secured states and may never be locked.");

        public static LockUserMemoryBankClass WriteablePassword { get; } = new LockUserMemoryBankClass(EnumLockUserMemoryBank.WriteablePassword, "Associated memory bank is writeable from the secured state but not from the open state.");

        public static LockUserMemoryBankClass NotWriteablePermalock { get; } = new LockUserMemoryBankClass(EnumLockUserMemoryBank.NotWriteablePermalock, "Associated memory bank is not writeable from any state.");

        /// <summary>
        /// Depends on the instance properties above already being set, which holds only while this
        /// stays below them.
        /// </summary>
        public static List<LockUserMemoryBankClass> LockUserMemoryBanks { get; } = new List<LockUserMemoryBankClass>(5) { NoChange, Writeable, WriteablePermalock, WriteablePassword, NotWriteablePermalock };

        #endregion Static
    }
}
