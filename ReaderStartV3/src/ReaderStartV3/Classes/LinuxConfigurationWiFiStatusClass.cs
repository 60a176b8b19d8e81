/*
 * Holds the reported WiFi connection state for display, and every property raises a change
 * notification only when its value differs.
 */
using System;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    [Serializable]
    public class LinuxConfigurationWiFiStatusClass : PropertyChangedBase
    {
        private string _status;

        private string _ipAddress;

        private string _ssid;

        private string _mac;

        private int _frequency;

        private int _quality;

        /// <summary>
        /// IsOnline is set on its own, and nothing here derives it from Status or from the presence
        /// of an address.
        /// </summary>
        private bool _isOnline;

        public string Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        public string IPAddress
        {
            get => _ipAddress;
            set => Set(ref _ipAddress, value);
        }

        public string SSID
        {
            get => _ssid;
            set => Set(ref _ssid, value);
        }

        public string MAC
        {
            get => _mac;
            set => Set(ref _mac, value);
        }

        /// <summary>
        /// Quality and Frequency start at 0 and keep that value until set, so an unset value reads
        /// as 0.
        /// </summary>
        public int Quality
        {
            get => _quality;
            set => Set(ref _quality, value);
        }

        public int Frequency
        {
            get => _frequency;
            set => Set(ref _frequency, value);
        }

        public bool IsOnline
        {
            get => _isOnline;
            set => Set(ref _isOnline, value);
        }
    }
}
