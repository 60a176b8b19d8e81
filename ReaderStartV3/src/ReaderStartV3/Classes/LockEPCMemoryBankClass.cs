/*
 * Offers five fixed lock choices for the EPC memory bank, each an EnumLockEPCMemoryBank value with
 * a localized display text and an optional tooltip; NoChange has no tooltip. The private
 * constructor limits the set to the static instances, which LockEPCMemoryBanks collects in a fixed
 * order. Instances compare equal exactly when their Values are equal.
 */
using System.Collections.Generic;

namespace ReaderStartV3.Classes
{
    public class LockEPCMemoryBankClass
    {
        #region Constructors

        private LockEPCMemoryBankClass(EnumLockEPCMemoryBank lockEPCMemoryBank, string toolTip = null)
        {
            // If the resources lack the member name, GetString returns null and the ?? keeps the
            // enum name, so Key is not null for these five members.
            Key = Properties.Resources.ResourceManager.GetString(lockEPCMemoryBank.ToString(), Properties.Resources.Culture) ?? lockEPCMemoryBank.ToString();
            Value = lockEPCMemoryBank;
            ToolTip = toolTip;
        }

        #endregion Constructors

        #region Properties

        public string Key { get; }

        public EnumLockEPCMemoryBank Value { get; }

        public string ToolTip { get; }

        #endregion Properties

        #region Methods

        private bool Equals(LockEPCMemoryBankClass other)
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
            // An exact type comparison is used instead of is, so an object of another type is
            // never equal, even one with the same Value.
            return obj.GetType() == GetType() && Equals((LockEPCMemoryBankClass)obj);
        }

        public override int GetHashCode()
        {
            // Uses the numeric value as the hash, e.g. WriteablePassword gives 49184, so equal
            // Values hash alike.
            return (int)Value;
        }

        public static bool operator ==(LockEPCMemoryBankClass left, LockEPCMemoryBankClass right)
        {
            // Relies on the static object.Equals, which handles null on either side before calling
            // the override.
            return Equals(left, right);
        }

        public static bool operator !=(LockEPCMemoryBankClass left, LockEPCMemoryBankClass right)
        {
            return !Equals(left, right);
        }

        #endregion Methods

        #region Enums

        public enum EnumLockEPCMemoryBank : uint
        {
            NoChange = 0,
            Writeable = 49152,
            WriteablePermalock = 49168,
            WriteablePassword = 49184,
            NotWriteablePermalock = 49200
        }

        #endregion Enums

        #region Static

        public static LockEPCMemoryBankClass NoChange { get; } = new LockEPCMemoryBankClass(EnumLockEPCMemoryBank.NoChange);

        public static LockEPCMemoryBankClass Writeable { get; } = new LockEPCMemoryBankClass(EnumLockEPCMemoryBank.Writeable, "Associated memory bank is writeable from either the open or secured states.");

        public static LockEPCMemoryBankClass WriteablePermalock { get; } = new LockEPCMemoryBankClass(EnumLockEPCMemoryBank.WriteablePermalock, "Associated memory bank is permanently writeable from either the open or secured states and may never be locked.");

        public static LockEPCMemoryBankClass WriteablePassword { get; } = new LockEPCMemoryBankClass(EnumLockEPCMemoryBank.WriteablePassword, "Associated memory bank is writeable from the secured state but not from the open state.");

        public static LockEPCMemoryBankClass NotWriteablePermalock { get; } = new LockEPCMemoryBankClass(EnumLockEPCMemoryBank.NotWriteablePermalock, "Associated memory bank is not writeable from any state.");

        /// <summary>
        /// Must follow the five instance properties, because static initializers run in textual
        /// order. The list order is the order in which callers enumerate the choices.
        /// </summary>
        public static List<LockEPCMemoryBankClass> LockEPCMemoryBanks { get; } = new List<LockEPCMemoryBankClass>(5) { NoChange, Writeable, WriteablePermalock, WriteablePassword, NotWriteablePermalock };

        #endregion Static
    }
}
