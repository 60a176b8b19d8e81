/*
 * Models the sixteen TAM2 profile numbers 0 to 15 as fixed instances; the first three are named
 * EPC, TID and User, and the rest are numbered. Each instance takes its display key from the
 * resources or from a generated label built from the profile number. TAM2Profiles holds all
 * sixteen in numeric order for selection lists. Equality and hashing rely on the enum value alone,
 * and the private constructor keeps the set of instances closed.
 */
using ReaderStartV3.Properties;
using System.Collections.Generic;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    internal class TAM2ProfileClass : PropertyChangedBase
    {
        /// <summary>
        /// The numbers are explicit because the key fallback and the hash both use the numeric
        /// value, so renumbering a member changes its label and its hash.
        /// </summary>
        internal enum TAM2ProfileEnum
        {
            EPC = 0,
            TID = 1,
            User = 2,
            Profile3 = 3,
            Profile4 = 4,
            Profile5 = 5,
            Profile6 = 6,
            Profile7 = 7,
            Profile8 = 8,
            Profile9 = 9,
            Profile10 = 10,
            Profile11 = 11,
            Profile12 = 12,
            Profile13 = 13,
            Profile14 = 14,
            Profile15 = 15
        };

        public static TAM2ProfileClass TAM2ProfileEPC { get; } = new(TAM2ProfileEnum.EPC);

        public static TAM2ProfileClass TAM2ProfileTID { get; } = new(TAM2ProfileEnum.TID);

        public static TAM2ProfileClass TAM2ProfileUser { get; } = new(TAM2ProfileEnum.User);

        public static TAM2ProfileClass TAM2Profile3 { get; } = new(TAM2ProfileEnum.Profile3);

        public static TAM2ProfileClass TAM2Profile4 { get; } = new(TAM2ProfileEnum.Profile4);

        public static TAM2ProfileClass TAM2Profile5 { get; } = new(TAM2ProfileEnum.Profile5);

        public static TAM2ProfileClass TAM2Profile6 { get; } = new(TAM2ProfileEnum.Profile6);

        public static TAM2ProfileClass TAM2Profile7 { get; } = new(TAM2ProfileEnum.Profile7);

        public static TAM2ProfileClass TAM2Profile8 { get; } = new(TAM2ProfileEnum.Profile8);

        public static TAM2ProfileClass TAM2Profile9 { get; } = new(TAM2ProfileEnum.Profile9);

        public static TAM2ProfileClass TAM2Profile10 { get; } = new(TAM2ProfileEnum.Profile10);

        public static TAM2ProfileClass TAM2Profile11 { get; } = new(TAM2ProfileEnum.Profile11);

        public static TAM2ProfileClass TAM2Profile12 { get; } = new(TAM2ProfileEnum.Profile12);

        public static TAM2ProfileClass TAM2Profile13 { get; } = new(TAM2ProfileEnum.Profile13);

        public static TAM2ProfileClass TAM2Profile14 { get; } = new(TAM2ProfileEnum.Profile14);

        public static TAM2ProfileClass TAM2Profile15 { get; } = new(TAM2ProfileEnum.Profile15);

        /// <summary>
        /// The instances are listed in enum order, so each element's index equals its numeric
        /// Value; for example, TAM2Profiles[7] is TAM2Profile7. Keeping this order keeps that
        /// match.
        /// </summary>
        public static List<TAM2ProfileClass> TAM2Profiles { get; } = new(16) { TAM2ProfileEPC, TAM2ProfileTID, TAM2ProfileUser, TAM2Profile3, TAM2Profile4, TAM2Profile5, TAM2Profile6, TAM2Profile7, TAM2Profile8,
            TAM2Profile9, TAM2Profile10, TAM2Profile11, TAM2Profile12, TAM2Profile13, TAM2Profile14, TAM2Profile15};

        public string Key { get; }

        public TAM2ProfileEnum Value { get; }

        private TAM2ProfileClass(TAM2ProfileEnum tam2Profile)
        {
            // When a member has no resource entry, the key is the localized Resources.Profile
            // text, a space and the number. For example, Profile12 becomes that text followed by "
            // 12". The byte cast makes the number print instead of the member name.
            Key = Resources.ResourceManager.GetString(tam2Profile.ToString(), Resources.Culture) ?? $"{Resources.Profile} {(byte)tam2Profile}";
            Value = tam2Profile;
        }

        #region Comparing

        protected bool Equals(TAM2ProfileClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a derived type never equals a base
            // instance, even with the same Value.
            return obj.GetType() == GetType() && Equals((TAM2ProfileClass)obj);
        }

        public override int GetHashCode()
        {
            // The hash equals the profile number, 0 to 15.
            return (int)Value;
        }

        public static bool operator ==(TAM2ProfileClass left, TAM2ProfileClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(TAM2ProfileClass left, TAM2ProfileClass right)
        {
            return !Equals(left, right);
        }

        #endregion Comparing
    }
}
