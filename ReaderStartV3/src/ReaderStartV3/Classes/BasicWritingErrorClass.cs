/*
 * Holds one write-error category for the UI: a message, a count and a fractional value, which is
 * also exposed as a whole-number percentage for a progress bar. The constructor assigns the fields
 * directly, so creating an instance raises no change notifications, and ErrorValue starts at 0.
 */
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    public class BasicWritingErrorClass : PropertyChangedBase
    {
        public BasicWritingErrorClass(string errorMessage, uint errorCount)
        {
            _errorMessage = errorMessage;
            _errorCount = errorCount;
        }

        private string _errorMessage;

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { Set(ref _errorMessage, value); }
        }

        private uint _errorCount;

        public uint ErrorCount
        {
            get { return _errorCount; }
            set { Set(ref _errorCount, value); }
        }

        private double _errorValue;

        public double ErrorValue
        {
            get { return _errorValue; }
            set
            {
                // Set returns true only when the value actually changed, so the derived percentage
                // is re-announced only then.
                if (Set(ref _errorValue, value))
                    NotifyOfPropertyChange("ProgressBarErrorValue");
            }
        }

        /// <summary>
        /// Scales the fraction to a percentage and truncates toward zero, for example 0.425 becomes
        /// 42 and 0.999 becomes 99.
        /// </summary>
        public int ProgressBarErrorValue => (int)(100.0 * _errorValue);
    }
}
