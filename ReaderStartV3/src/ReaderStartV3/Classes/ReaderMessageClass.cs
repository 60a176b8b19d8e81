/*
 * Exposes the reader message enum values as bindable key/value pairs, each with display text
 * looked up in the localized resources. The private constructor means the only instances are the
 * static ones built here, and ReaderMessages collects them in a fixed order, for example as a
 * list's items. Because each enum value gets exactly one instance, equality by Value and reference
 * equality give the same answer for these instances.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ReaderStartV3.Enums;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Helper class for binding reader messages
    /// </summary>
    internal class ReaderMessageClass
    {
        /// <summary>
        /// Display text, fixed once at type initialization, so a culture change made afterwards
        /// does not alter it.
        /// </summary>
        public string Key { get; }

        public EnumReaderMessage Value { get; }

        private ReaderMessageClass(EnumReaderMessage readerMessage)
        {
            // The resource key is the enum member's name; with no matching resource entry, that
            // name itself becomes the text.
            Key = Properties.Resources.ResourceManager.GetString(readerMessage.ToString(), Properties.Resources.Culture) ?? readerMessage.ToString();

            Value = readerMessage;
        }

        /// <summary>
        /// One instance per message: NoFreeChannel, then eight each of the antenna error, ETSI
        /// power check and over-current messages, 25 in all.
        /// </summary>
        public static ReaderMessageClass NoFreeChannel       { get; } = new ReaderMessageClass(EnumReaderMessage.NoFreeChannel);
        public static ReaderMessageClass AntennaError1       { get; } = new ReaderMessageClass(EnumReaderMessage.AntennaError1);
        public static ReaderMessageClass AntennaError2       { get; } = new ReaderMessageClass(EnumReaderMessage.AntennaError2);
        public static ReaderMessageClass AntennaError3       { get; } = new ReaderMessageClass(EnumReaderMessage.AntennaError3);
        public static ReaderMessageClass AntennaError4       { get; } = new ReaderMessageClass(EnumReaderMessage.AntennaError4);
        public static ReaderMessageClass AntennaError5       { get; } = new ReaderMessageClass(EnumReaderMessage.AntennaError5);
        public static ReaderMessageClass AntennaError6       { get; } = new ReaderMessageClass(EnumReaderMessage.AntennaError6);
        public static ReaderMessageClass AntennaError7       { get; } = new ReaderMessageClass(EnumReaderMessage.AntennaError7);
        public static ReaderMessageClass AntennaError8       { get; } = new ReaderMessageClass(EnumReaderMessage.AntennaError8);
        public static ReaderMessageClass ETSIPowerCheckAntenna1 { get; } = new ReaderMessageClass(EnumReaderMessage.ETSIPowerCheckAntenna1);
        public static ReaderMessageClass ETSIPowerCheckAntenna2 { get; } = new ReaderMessageClass(EnumReaderMessage.ETSIPowerCheckAntenna2);
        public static ReaderMessageClass ETSIPowerCheckAntenna3 { get; } = new ReaderMessageClass(EnumReaderMessage.ETSIPowerCheckAntenna3);
        public static ReaderMessageClass ETSIPowerCheckAntenna4 { get; } = new ReaderMessageClass(EnumReaderMessage.ETSIPowerCheckAntenna4);
        public static ReaderMessageClass ETSIPowerCheckAntenna5 { get; } = new ReaderMessageClass(EnumReaderMessage.ETSIPowerCheckAntenna5);
        public static ReaderMessageClass ETSIPowerCheckAntenna6 { get; } = new ReaderMessageClass(EnumReaderMessage.ETSIPowerCheckAntenna6);
        public static ReaderMessageClass ETSIPowerCheckAntenna7 { get; } = new ReaderMessageClass(EnumReaderMessage.ETSIPowerCheckAntenna7);
        public static ReaderMessageClass ETSIPowerCheckAntenna8 { get; } = new ReaderMessageClass(EnumReaderMessage.ETSIPowerCheckAntenna8);
        public static ReaderMessageClass KRAIOverCurrent1    { get; } = new ReaderMessageClass(EnumReaderMessage.KRAIOverCurrent1);
        public static ReaderMessageClass KRAIOverCurrent2    { get; } = new ReaderMessageClass(EnumReaderMessage.KRAIOverCurrent2);
        public static ReaderMessageClass KRAIOverCurrent3    { get; } = new ReaderMessageClass(EnumReaderMessage.KRAIOverCurrent3);
        public static ReaderMessageClass KRAIOverCurrent4    { get; } = new ReaderMessageClass(EnumReaderMessage.KRAIOverCurrent4);
        public static ReaderMessageClass KRAIOverCurrent5    { get; } = new ReaderMessageClass(EnumReaderMessage.KRAIOverCurrent5);
        public static ReaderMessageClass KRAIOverCurrent6    { get; } = new ReaderMessageClass(EnumReaderMessage.KRAIOverCurrent6);
        public static ReaderMessageClass KRAIOverCurrent7    { get; } = new ReaderMessageClass(EnumReaderMessage.KRAIOverCurrent7);
        public static ReaderMessageClass KRAIOverCurrent8    { get; } = new ReaderMessageClass(EnumReaderMessage.KRAIOverCurrent8);

        /// <summary>
        /// Static initializers run in textual order, so this list must stay below the properties it
        /// references, or it would be filled with nulls.
        /// </summary>
        public static List<ReaderMessageClass> ReaderMessages { get; } = new List<ReaderMessageClass>
        {
             NoFreeChannel, AntennaError1, AntennaError2, AntennaError3, AntennaError4, AntennaError5, AntennaError6, AntennaError7, AntennaError8, ETSIPowerCheckAntenna1, ETSIPowerCheckAntenna2, ETSIPowerCheckAntenna3, ETSIPowerCheckAntenna4, ETSIPowerCheckAntenna5, ETSIPowerCheckAntenna6, ETSIPowerCheckAntenna7, ETSIPowerCheckAntenna8, KRAIOverCurrent1, KRAIOverCurrent2, KRAIOverCurrent3, KRAIOverCurrent4, KRAIOverCurrent5, KRAIOverCurrent6, KRAIOverCurrent7, KRAIOverCurrent8
        };

        /// <summary>
        /// Compares only the enum value; Key is derived from it and needs no check.
        /// </summary>
        private bool Equals(ReaderMessageClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj)) return false;
            if(ReferenceEquals(this, obj)) return true;
            // Exact type match is required before the cast, so unrelated objects compare unequal
            // instead of throwing.
            return obj.GetType() == GetType() && Equals((ReaderMessageClass) obj);
        }

        public override int GetHashCode()
        {
            // The enum's underlying number serves as the hash, matching Equals on Value.
            return (int) Value;
        }

        /// <summary>
        /// object.Equals handles nulls, so comparing against null or between two nulls is safe to
        /// write with these operators.
        /// </summary>
        public static bool operator ==(ReaderMessageClass left, ReaderMessageClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ReaderMessageClass left, ReaderMessageClass right)
        {
            return !Equals(left, right);
        }
    }
}
