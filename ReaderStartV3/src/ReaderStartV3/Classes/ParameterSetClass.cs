/*
 * Models parameter sets 0 to 7 as eight static instances, each with a byte Value, a display Key
 * and an IsActive flag that notifies bindings through Caliburn.Micro's PropertyChangedBase.
 * ParameterSets0To7 lists them in ascending order. Only Value decides equality and hashing, so
 * toggling IsActive leaves both unchanged.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Classes
{
    public class ParameterSetClass : PropertyChangedBase
    {
        #region Fields

        private bool _isActive;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Internal, so code outside the assembly gets instances only from the static properties.
        /// </summary>
        internal ParameterSetClass(byte parameterSet)
        {
            // Joins the localized ParameterSet text with the number, e.g. value 3 gives that text
            // followed by " 3". It is built once at type initialization, so a later language
            // change does not update it.
            Key = $"{Resources.ParameterSet} {parameterSet}";
            Value = parameterSet;
        }

        #endregion Constructors

        #region Properties

        public string Key { get; }

        public byte Value { get; }

        public bool IsActive {
            get => _isActive;
            // Set raises PropertyChanged only when the value actually changes.
            set => Set(ref _isActive, value);
        }

        #endregion Properties

        #region Methods

        private bool Equals(ParameterSetClass other)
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
            return obj.GetType() == GetType() && Equals((ParameterSetClass)obj);
        }

        public override int GetHashCode()
        {
            // The byte widens to int, so the static sets hash to 0 through 7 and never collide.
            return Value;
        }

        public static bool operator ==(ParameterSetClass left, ParameterSetClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(ParameterSetClass left, ParameterSetClass right)
        {
            return !Equals(left, right);
        }

        #endregion Methods

        #region Static

        public static ParameterSetClass ParameterSet0 { get; } = new ParameterSetClass(0);

        public static ParameterSetClass ParameterSet1 { get; } = new ParameterSetClass(1);

        public static ParameterSetClass ParameterSet2 { get; } = new ParameterSetClass(2);

        public static ParameterSetClass ParameterSet3 { get; } = new ParameterSetClass(3);

        public static ParameterSetClass ParameterSet4 { get; } = new ParameterSetClass(4);

        public static ParameterSetClass ParameterSet5 { get; } = new ParameterSetClass(5);

        public static ParameterSetClass ParameterSet6 { get; } = new ParameterSetClass(6);

        public static ParameterSetClass ParameterSet7 { get; } = new ParameterSetClass(7);

        /// <summary>
        /// Kept below the eight instances it holds, because static initializers run top to bottom.
        /// </summary>
        public static List<ParameterSetClass> ParameterSets0To7 { get; } = new List<ParameterSetClass>(8) { ParameterSet0, ParameterSet1, ParameterSet2, ParameterSet3, ParameterSet4, ParameterSet5, ParameterSet6, ParameterSet7 };

        #endregion Static
    }
}
