/*
 * Presents the two TAM2 block-size options as shared instances, each with a display key from the
 * resources, collected in TAM2BlockSizes for selection lists. The constructor is private, so only
 * these two instances exist, and equality by enum value agrees with identity for them.
 */
using ReaderStartV3.Properties;
using System.Collections.Generic;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    internal class TAM2BlockSizeClass : PropertyChangedBase
    {
        internal enum TAM2BlockSizeEnum
        {
            BlockSize64,
            BlockSize16
        };

        public static TAM2BlockSizeClass TAM2BlockSize64 { get; } = new(TAM2BlockSizeEnum.BlockSize64);

        public static TAM2BlockSizeClass TAM2BlockSize16 { get; } = new(TAM2BlockSizeEnum.BlockSize16);

        public static List<TAM2BlockSizeClass> TAM2BlockSizes { get; } = new(2) { TAM2BlockSize64, TAM2BlockSize16 };

        public string Key { get; }

        public TAM2BlockSizeEnum Value { get; }

        private TAM2BlockSizeClass(TAM2BlockSizeEnum tam2BlockSize)
        {
            // When no resource entry exists, Key falls back to the enum name, for example
            // "BlockSize64", so Key is never null.
            Key = Resources.ResourceManager.GetString(tam2BlockSize.ToString(), Resources.Culture) ?? $"{tam2BlockSize}";
            Value = tam2BlockSize;
        }

        #region Comparing

        protected bool Equals(TAM2BlockSizeClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a derived type never equals a base
            // instance, even with the same Value.
            return obj.GetType() == GetType() && Equals((TAM2BlockSizeClass)obj);
        }

        public override int GetHashCode()
        {
            // BlockSize64 hashes to 0 and BlockSize16 to 1, which are their implicit enum numbers.
            return (int)Value;
        }

        public static bool operator ==(TAM2BlockSizeClass left, TAM2BlockSizeClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(TAM2BlockSizeClass left, TAM2BlockSizeClass right)
        {
            return !Equals(left, right);
        }

        #endregion Comparing
    }
}
