/*
 * Holds four independent direction flags for data binding. Each setter raises a property-changed
 * notification only when the value actually changes, and no rule links one flag to another.
 */
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    public class KRAIAntenna4WayDirectionClass : PropertyChangedBase
    {
        private bool _direction1;

        private bool _direction2;

        private bool _direction3;

        private bool _direction4;

        public bool Direction1
        {
            get => _direction1;
            set => Set(ref _direction1, value);
        }

        public bool Direction2
        {
            get => _direction2;
            set => Set(ref _direction2, value);
        }

        public bool Direction3
        {
            get => _direction3;
            set => Set(ref _direction3, value);
        }

        public bool Direction4
        {
            get => _direction4;
            set => Set(ref _direction4, value);
        }
    }
}
