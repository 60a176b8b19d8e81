/*
 * Holds Bluetooth settings that notify bindings when they change.
 */
using System.Xml.Serialization;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    public class LinuxConfigurationBluetoothClass : PropertyChangedBase
    {
        private bool _autoStart;

        private bool _visibility;

        private string _pin;

        public bool AutoStart
        {
            get => _autoStart;
            set => Set(ref _autoStart, value);
        }

        public bool Visibility
        {
            get => _visibility;
            set => Set(ref _visibility, value);
        }

        /// <summary>
        /// Left out of XML serialization, so the PIN is never written out and is null after the
        /// object is read back from XML.
        /// </summary>
        [XmlIgnore]
        public string PIN
        {
            get => _pin;
            set => Set(ref _pin, value);
        }
    }
}
