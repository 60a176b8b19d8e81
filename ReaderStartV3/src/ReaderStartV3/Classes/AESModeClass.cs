/*
 * Wraps each AES mode of the RRU4DotNet library in an immutable object that pairs the enum value
 * with a display key, and offers two shared instances and a list of them for selection. Equality
 * and hash code use only the wrapped enum value, so the key plays no part in comparisons.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RRU4DotNet;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    class AESModeClass
    {
        private AESModeClass(tAESMode aesMode)
        {
            // The key is the resource string named after the enum member, in the resource culture;
            // when none exists it falls back to the formatted name, e.g. "AESMode tAESMode_CBC".
            Key = Resources.ResourceManager.GetString(aesMode.ToString(), Resources.Culture) ?? String.Format("AESMode {0}", aesMode);
            Value = aesMode;
        }

        public string Key { get; }
        public tAESMode Value { get; }

        public bool Equals(AESModeClass other)
        {
            if (other is null)
                return false;
            
            if (ReferenceEquals(this, other))
                return true;
            
            return Value == other.Value;
        }

        public override bool Equals(object other)
        {
            if (other is null)
                return false;
            
            if (ReferenceEquals(this, other))
                return true;
            
            return other.GetType() == GetType() && Equals((AESModeClass) other);
        }

        public override int GetHashCode() => (int) Value;
        public static bool operator ==(AESModeClass left, AESModeClass right) => object.Equals(left, right);
        public static bool operator !=(AESModeClass left, AESModeClass right) => !object.Equals(left, right);
        
        public static AESModeClass AESModeECB { get; } = new AESModeClass(RRU4DotNet.tAESMode.tAESMode_ECB);
        public static AESModeClass AESModeCBC { get; } = new AESModeClass(RRU4DotNet.tAESMode.tAESMode_CBC);

        /// <summary>
        /// Static initializers run in textual order, so both instances must stay declared above
        /// this list or it would hold nulls.
        /// </summary>
        public static List<AESModeClass> AESModes { get; } = new List<AESModeClass>(capacity: 2)
        {
            AESModeECB,
            AESModeCBC
        };
    }
}
