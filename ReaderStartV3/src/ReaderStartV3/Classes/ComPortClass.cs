/*
 * Pairs a COM port's display text with its byte number, for example for a selection list. Equality
 * and hashing use only the byte value, so two instances with different Key text but the same Value
 * count as the same port.
 */
namespace ReaderStartV3.Classes
{
    public class ComPortClass
    {
        public ComPortClass(string key, byte value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public byte Value { get; }

        private bool Equals(ComPortClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // The exact type check means that an instance of a derived type never equals a base
            // instance.
            return other.GetType() == GetType() && Equals((ComPortClass)other);
        }

        public override int GetHashCode()
        {
            // Hashes only Value, which keeps it consistent with Equals because Key is ignored
            // there as well.
            return Value.GetHashCode();
        }

        public static bool operator ==(ComPortClass left, ComPortClass right)
        {
            // The static object.Equals handles null on either side, so comparing with null does
            // not throw.
            return Equals(left, right);
        }

        public static bool operator !=(ComPortClass left, ComPortClass right)
        {
            return !Equals(left, right);
        }
    }
}
