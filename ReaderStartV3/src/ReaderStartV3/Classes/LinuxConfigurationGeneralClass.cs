/*
 * Holds general device settings as bindable properties, which the constructor seeds from the
 * Default constants.
 */
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    public class LinuxConfigurationGeneralClass : PropertyChangedBase
    {
        private string _hostname;

        private uint _keepAliveTime;

        public LinuxConfigurationGeneralClass()
        {
            Hostname = Default.Hostname;
            KeepAliveTime = Default.KeepAliveTime;
        }

        public string Hostname
        {
            get => _hostname;
            set => Set(ref _hostname, value);
        }

        /// <summary>
        /// This upper bound for the hostname is 255 unless changed, and nothing here enforces it on
        /// Hostname.
        /// </summary>
        private int _hostnameMaxLength = 255;

        public int HostnameMaxLength
        {
            get => _hostnameMaxLength;
            set => Set(ref _hostnameMaxLength, value);
        }

        /// <summary>
        /// Exposed as nullable for binding, but a null value is stored as 0, so the getter never
        /// returns null.
        /// </summary>
        public uint? KeepAliveTime
        {
            get => _keepAliveTime;
            set => Set(ref _keepAliveTime, value ?? 0);
        }
        internal static class Default
        {
            public const string Hostname = "UHF-RFID-Dev";
            public const uint KeepAliveTime = 2000;
        }
    }
}
