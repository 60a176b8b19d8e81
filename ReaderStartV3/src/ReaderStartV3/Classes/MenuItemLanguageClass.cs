/*
 * Represents one language entry of a menu, wrapping a CultureInfo and exposing its LCID, a display
 * header and a checked flag that notifies bindings through Caliburn.Micro's PropertyChangedBase.
 * Two entries are equal when their cultures are equal, and IsChecked plays no part in equality or
 * hashing.
 */
using System.Globalization;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    public class MenuItemLanguageClass : PropertyChangedBase
    {
        #region Fields

        private readonly CultureInfo _culture;
        private bool _isChecked;

        #endregion Fields

        #region Constructors

        public MenuItemLanguageClass(CultureInfo culture)
        {
            _culture = culture;
        }

        #endregion Constructors

        #region Properties

        public int LCID => _culture.LCID;

        /// <summary>
        /// Specific cultures show their parent's native name, e.g. de-DE shows the name of de,
        /// while neutral cultures show their own.
        /// </summary>
        public string Header => !_culture.IsNeutralCulture ? _culture.Parent.NativeName : _culture.NativeName;

        public bool IsChecked {
            get => _isChecked;
            // Set updates the field and raises PropertyChanged only when the value differs.
            set => Set(ref _isChecked, value);
        }

        #endregion Properties

        #region Methods

        private bool Equals(MenuItemLanguageClass other)
        {
            return Equals(_culture, other._culture);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            return obj.GetType() == GetType() && Equals((MenuItemLanguageClass)obj);
        }

        public override int GetHashCode()
        {
            return _culture.GetHashCode();
        }

        public static bool operator ==(MenuItemLanguageClass left, MenuItemLanguageClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(MenuItemLanguageClass left, MenuItemLanguageClass right)
        {
            return !Equals(left, right);
        }

        #endregion Methods
    }
}
