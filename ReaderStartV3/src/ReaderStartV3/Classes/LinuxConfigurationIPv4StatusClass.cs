/*
 * Holds a reported IPv4 address as text and notifies bindings when it changes to a different
 * value.
 */
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    public class LinuxConfigurationIPv4StatusClass : PropertyChangedBase
    {
        private string _ipAddress;

        public string IPAddress
        {
            get => _ipAddress;
            set => Set(ref _ipAddress, value);
        }
    }
}
