/*
 * Wraps each EnumMemoryBank value in one of four static instances with a display text from the
 * resources. MemoryBanks lists all four, while MemoryBanksWithoutRFU leaves out MemoryBankRFU and
 * holds the other three in the same order. Both lists share the same instances, and equality and
 * hashing rely only on Value.
 */
using System.Collections.Generic;
using ReaderStartV3.Enums;

namespace ReaderStartV3.Classes
{
    public class MemoryBankClass
    {
        #region Constructors

        private MemoryBankClass(EnumMemoryBank memoryBank)
        {
            // Unlike the lock choice classes, there is no ?? fallback here, so Key is null if the
            // resources have no entry for the member name.
            Key = Properties.Resources.ResourceManager.GetString(memoryBank.ToString(), Properties.Resources.Culture);
            Value = memoryBank;
        }

        #endregion Constructors

        #region Properties

        public string Key { get; }

        public EnumMemoryBank Value { get; }

        #endregion Properties

        #region Methods

        private bool Equals(MemoryBankClass other)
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
            return obj.GetType() == GetType() && Equals((MemoryBankClass)obj);
        }

        public override int GetHashCode()
        {
            // Equal Values convert to the same byte, which is all that Equals requires of the
            // hash.
            return (byte)Value;
        }

        public static bool operator ==(MemoryBankClass left, MemoryBankClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(MemoryBankClass left, MemoryBankClass right)
        {
            return !Equals(left, right);
        }

        #endregion Methods

        #region Static

        public static MemoryBankClass MemoryBankRFU { get; } = new MemoryBankClass(EnumMemoryBank.MemoryBankRFU);

        public static MemoryBankClass MemoryBankEPC { get; } = new MemoryBankClass(EnumMemoryBank.MemoryBankEPC);

        public static MemoryBankClass MemoryBankTID { get; } = new MemoryBankClass(EnumMemoryBank.MemoryBankTID);

        public static MemoryBankClass MemoryBankUser { get; } = new MemoryBankClass(EnumMemoryBank.MemoryBankUser);

        public static List<MemoryBankClass> MemoryBanks { get; } = new List<MemoryBankClass>(4) { MemoryBankRFU, MemoryBankEPC, MemoryBankTID, MemoryBankUser };

        /// <summary>
        /// Placed after the instances it reuses, since static initializers run in textual order.
        /// </summary>
        public static List<MemoryBankClass> MemoryBanksWithoutRFU { get; } = new List<MemoryBankClass>(3) { MemoryBankEPC, MemoryBankTID, MemoryBankUser };

        #endregion Static
    }
}
