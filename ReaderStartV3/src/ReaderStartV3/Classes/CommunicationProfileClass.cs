/*
 * Represents a communication profile as a byte code with a display key that shows in the debugger.
 * Equality and hashing use only the byte value, so a profile built with a different label still
 * matches by its code. Both properties are read-only despite the notifying base class, so no
 * change notifications are ever raised.
 */
using Caliburn.Micro;
using System.Diagnostics;

namespace ReaderStartV3.Classes
{
    [DebuggerDisplay("{Key}")]
    public class CommunicationProfileClass : PropertyChangedBase
    {
        public CommunicationProfileClass(byte value, string key, bool known = true)
        {
            // For a known profile the key is prefixed with the code, for example value 3 and key
            // "Name" give "3: Name"; when known is false, the key is used exactly as given.
            Key = known ? $"{value}: {key}" : key;
            Value = value;
        }

        public string Key { get; }
        public byte Value { get; }

        private bool Equals(CommunicationProfileClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The exact type check means that instances of a derived type never equal base
            // instances, even when their codes match.
            return other.GetType() == GetType() && Equals((CommunicationProfileClass)other);
        }

        public override int GetHashCode()
        {
            // Hashes only Value, which keeps it consistent with Equals because Key is ignored
            // there as well.
            return Value.GetHashCode();
        }

        public static bool operator ==(CommunicationProfileClass left, CommunicationProfileClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(CommunicationProfileClass left, CommunicationProfileClass right)
        {
            return !Equals(left, right);
        }
    }
}
