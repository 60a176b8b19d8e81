/*
 * Holds the reading results for one profile so a bound view can show them, raising a change
 * notification through Caliburn.Micro's Set whenever a value actually changes. Scalar statistics
 * are assigned from outside, while AddError builds a two-level tally of errors, first by frequency
 * and then by error text, and recomputes each error's share of its frequency's total. MinRSSI,
 * MaxRSSI and ErrorLevel also announce their derived properties, RSSIDelta and ErrorLevelBrush, so
 * the view refreshes those too. Equality and hashing use only the profile byte.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using RRU4DotNet;
using ReaderStartV3.Globals;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Helper class used in TagReading for displaying the results of one profile
    /// </summary>
    internal class ProfileSpecificTagReadingClass : PropertyChangedBase
    {
        /// <summary>
        /// None is the enum's zero value, so a new instance starts at None and shows a transparent
        /// brush until ErrorLevel is assigned.
        /// </summary>
        public enum EnumErrorLevel { None, OK, Warning, Error }

        private byte _profile;
        private string _description;
        private uint _inventories;
        private byte _rssi;
        private byte _minRSSI;
        private byte _maxRSSI;
        private uint _readSuccess;
        private uint _readError;
        private double _minVSWR;
        private double _maxVSWR;
        private double _minIsolation;
        private double _maxIsolation;
        private double _minIsolation2;
        private double _maxIsolation2;
        private EnumErrorLevel _errorLevel;
        private double _time;
        private int _errorRate;
        private bool _checked;
        private bool _enabled;
        /// <summary>
        /// Not created by the constructor, so it stays null until a caller assigns a collection,
        /// and AddError records nothing while it is null.
        /// </summary>
        private BindableCollection<FrequencyErrorClass> _frequencyErrors;

        /// <summary>
        /// Tally of one error text within one frequency; Percentage is this error's share of that
        /// frequency's ErrorCount, as set by AddError.
        /// </summary>
        internal class ErrorClass : PropertyChangedBase
        {
            private string _error;
            private uint _errorCount;
            private int _percentage;

            public ErrorClass(string error)
            {
                _error = error;
            }

            public string Error
            {
                get => _error;
                set => Set(ref _error, value, nameof(Error));
            }

            public uint ErrorCount
            {
                get => _errorCount;
                set => Set(ref _errorCount, value, nameof(ErrorCount));
            }

            public int Percentage
            {
                get => _percentage;
                set => Set(ref _percentage, value, nameof(Percentage));
            }
        }

        /// <summary>
        /// Groups the errors seen at one frequency; Frequency is fixed at construction and Errors
        /// is created there, so it is never null.
        /// </summary>
        internal class FrequencyErrorClass : PropertyChangedBase
        {
            private uint _errorCount;
            private int _percentage;
            private bool _isExpanded;

            public FrequencyErrorClass(uint frequency)
            {
                Errors = new BindableCollection<ErrorClass>();
                Frequency = frequency;
            }

            public BindableCollection<ErrorClass> Errors { get; }

            public uint ErrorCount
            {
                get => _errorCount;
                set => Set(ref _errorCount, value, nameof(ErrorCount));
            }

            public int Percentage
            {
                get => _percentage;
                set => Set(ref _percentage, value, nameof(Percentage));
            }

            public bool IsExpanded
            {
                get => _isExpanded;
                set => Set(ref _isExpanded, value, nameof(IsExpanded));
            }

            public uint Frequency { get; }
        }

        public ProfileSpecificTagReadingClass(string description, byte profile)
        {
            _profile          = profile;
            _description      = description;
            // The min/max measurements start as NaN rather than 0, so any comparison with them is
            // false until a real value is assigned.
            _minVSWR          = Double.NaN;
            _maxVSWR          = Double.NaN;
            _minIsolation     = Double.NaN;
            _maxIsolation     = Double.NaN;
            _minIsolation2    = Double.NaN;
            _maxIsolation2    = Double.NaN;
            // New profiles start checked and enabled.
            _checked          = true;
            _enabled          = true;
        }

        public byte Profile
        {
            get => _profile;
            set => Set(ref _profile, value, nameof(Profile));
        }

        public string          Description
        {
            get => _description;
            set => Set(ref _description, value,  nameof(Description));
        }

        public uint            Inventories
        {
            get => _inventories;
            set => Set(ref _inventories, value, nameof(Inventories));
        }

        public byte            RSSI
        {
            get => _rssi;
            set => Set(ref _rssi, value,  nameof(RSSI));
        }

        public byte            MinRSSI
        {
            get => _minRSSI;
            set
            {
                // Set returns true only when the value really changed, so RSSIDelta is
                // re-announced only then; MaxRSSI below does the same.
                if (Set(ref _minRSSI, value, nameof(MinRSSI))) NotifyOfPropertyChange(nameof(RSSIDelta));
            }
        }

        public byte            MaxRSSI
        {
            get => _maxRSSI;
            set
            {
                if (Set(ref _maxRSSI, value, nameof(MaxRSSI))) NotifyOfPropertyChange(nameof(RSSIDelta));
            }
        }

        /// <summary>
        /// The bytes are widened to int before subtracting, so the order of min and max does not
        /// matter: max 60 and min 45, or the reverse, both give 15.
        /// </summary>
        public byte            RSSIDelta => (byte)Math.Abs(_maxRSSI - _minRSSI);

        public uint            ReadSuccess
        {
            get => _readSuccess;
            set => Set(ref _readSuccess, value, nameof(ReadSuccess));
        }

        public uint            ReadError
        {
            get => _readError;
            set => Set(ref _readError, value, nameof(ReadError));
        }

        public double          MinVSWR
        {
            get => _minVSWR;
            set => Set(ref _minVSWR, value, nameof(MinVSWR));
        }

        public double          MaxVSWR
        {
            get => _maxVSWR;
            set => Set(ref _maxVSWR, value, nameof(MaxVSWR));
        }

        public double          MinIsolation
        {
            get => _minIsolation;
            set => Set(ref _minIsolation, value, nameof(MinIsolation));
        }

        public double          MaxIsolation
        {
            get => _maxIsolation;
            set => Set(ref _maxIsolation, value, nameof(MaxIsolation));
        }

        public double          MinIsolation2
        {
            get => _minIsolation2;
            set => Set(ref _minIsolation2, value, nameof(MinIsolation2));
        }

        public double          MaxIsolation2
        {
            get => _maxIsolation2;
            set => Set(ref _maxIsolation2, value, nameof(MaxIsolation2));
        }

        public EnumErrorLevel  ErrorLevel
        {
            get => _errorLevel;
            set
            {
                // ErrorLevelBrush has no setter of its own, so its change must be raised here or
                // the view would keep the old colour.
                if (Set(ref _errorLevel, value, nameof(ErrorLevel))) NotifyOfPropertyChange(nameof(ErrorLevelBrush));
            }
        }

        public System.Windows.Media.Brush      ErrorLevelBrush
        {
            get
            {
                // OK, Warning and Error map to the global status brushes; None and any value
                // outside the enum fall through to Transparent.
                switch (_errorLevel)
                {
                    case EnumErrorLevel.OK:      return GlobalBrushes.StatusViewGoingBrush;
                    case EnumErrorLevel.Warning: return GlobalBrushes.StatusViewWarningBrush;
                    case EnumErrorLevel.Error:   return GlobalBrushes.StatusViewErrorBrush;
                    default:                     return System.Windows.Media.Brushes.Transparent;
                }
            }
        }

        public double          Time
        {
            get => _time;
            set => Set(ref _time,       value, nameof(Time));
        }

        public int             ErrorRate
        {
            get => _errorRate;
            set => Set(ref _errorRate, value,  nameof(ErrorRate));
        }

        public BindableCollection<FrequencyErrorClass>        FrequencyErrors
        {
            get => _frequencyErrors;
            set => Set(ref _frequencyErrors, value, nameof(FrequencyErrors));
        }

        public bool            Checked
        {
            get => _checked;
            set => Set(ref _checked, value, nameof(Checked));
        }

        public bool           Enabled
        {
            get => _enabled;
            set => Set(ref _enabled, value, nameof(Enabled));
        }

        /// <summary>
        /// Counts one error for a frequency and error text, adding a frequency entry or an error
        /// entry the first time either is seen.
        /// </summary>
        public void AddError(uint frequency, string errorType)
        {
            if(FrequencyErrors == null) return;

            // Linear search by exact frequency, so each frequency appears in the collection at
            // most once.
            var errorPerFrequency = FrequencyErrors.FirstOrDefault(c => c.Frequency == frequency);
            if(errorPerFrequency == null)
            {
                errorPerFrequency = new FrequencyErrorClass(frequency);
                FrequencyErrors.Add(errorPerFrequency);
            }

            // The frequency total is raised before percentages are computed, so the denominator
            // already includes this error and is at least 1.
            errorPerFrequency.ErrorCount++;
            // Error texts are matched with string ==, which is case-sensitive, so texts differing
            // only in case get separate entries.
            var error = errorPerFrequency.Errors.FirstOrDefault(c => c.Error == errorType);
            if(error == null)
            {
                error = new ErrorClass(errorType);
                errorPerFrequency.Errors.Add(error);
            }

            error.ErrorCount++;
            // Every entry under this frequency is recomputed, because the total changed; with 2
            // "A" and 1 "B" errors the total is 3, giving 66 and 33, truncated by the int cast.
            errorPerFrequency.Errors.Apply(c => c.Percentage = (int)(100.0 * c.ErrorCount / errorPerFrequency.ErrorCount));
        }

        #region Equals...

        /// <summary>
        /// Only the profile byte counts, so two instances with the same profile but different
        /// descriptions or counts are equal.
        /// </summary>
        private bool Equals(ProfileSpecificTagReadingClass other)
        {
            return _profile == other._profile;
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj)) return false;
            if(ReferenceEquals(this, obj)) return true;
            // Exact type match, so an instance of a derived type never equals a base instance with
            // the same profile.
            return obj.GetType() == GetType() && Equals((ProfileSpecificTagReadingClass)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same field Equals compares, which keeps equal instances in the same hash
            // bucket.
            return _profile.GetHashCode();
        }

        public static bool operator ==(ProfileSpecificTagReadingClass left, ProfileSpecificTagReadingClass right)
        {
            // object.Equals returns true for two nulls and false for one null before calling the
            // override, so these operators never throw on null.
            return Equals(left, right);
        }

        public static bool operator !=(ProfileSpecificTagReadingClass left, ProfileSpecificTagReadingClass right)
        {
            return !Equals(left, right);
        }
        #endregion
    }


}
