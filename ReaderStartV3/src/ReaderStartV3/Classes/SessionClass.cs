/*
 * Represents each of four session choices as a shared immutable object that pairs an EnumSession
 * value with a display key. The key is read from the application's resources, or falls back to the
 * enum name. The four static instances are gathered into Sessions for selection lists. Equality
 * and hashing depend only on Value, so instances with the same session compare equal even when
 * their keys differ.
 */
using System.Collections.Generic;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    public class SessionClass
    {
        public enum EnumSession
        {
            Session0,
            Session1,
            Session2,
            Session3
        };

        /// <summary>
        /// This public constructor accepts any key. For example, new
        /// SessionClass(EnumSession.Session0, "x") == SessionClass.Session0 is true, because Key is
        /// ignored in comparisons.
        /// </summary>
        public SessionClass(EnumSession value, string key)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }
        public EnumSession Value { get; }

        public static SessionClass Session0 { get; } = new(EnumSession.Session0);

        public static SessionClass Session1 { get; } = new(EnumSession.Session1);

        public static SessionClass Session2 { get; } = new(EnumSession.Session2);

        public static SessionClass Session3 { get; } = new(EnumSession.Session3);

        public static List<SessionClass> Sessions { get; } = new() { Session0, Session1, Session2, Session3 };

        private SessionClass(EnumSession value) : this(value, Resources.ResourceManager.GetString(value.ToString(), Resources.Culture) ?? value.ToString())
        {
        }

        #region Comparing

        private bool Equals(SessionClass other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((SessionClass)obj);
        }

        public override int GetHashCode()
        {
            // The hash is the enum's implicit number, 0 to 3 for Session0 to Session3.
            return (int)Value;
        }

        public static bool operator ==(SessionClass left, SessionClass right)
        {
            // The static object.Equals returns true when both sides are null and false when only
            // one is, so neither operator throws on null operands.
            return Equals(left, right);
        }

        public static bool operator !=(SessionClass left, SessionClass right)
        {
            return !Equals(left, right);
        }

        #endregion Comparing
    }
}
