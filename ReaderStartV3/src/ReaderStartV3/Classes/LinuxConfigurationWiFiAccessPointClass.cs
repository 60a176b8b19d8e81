/*
 * Describes one WiFi access point for a data grid and for data-contract serialization, including
 * its password. Setting the password also refreshes a masked copy for display. Copy builds a fresh
 * instance from the seven public values and lets the Password setter regenerate the mask instead
 * of copying it.
 */
using Caliburn.Micro;
using System.Runtime.Serialization;

namespace ReaderStartV3.Classes
{
    [DataContract]
    public class LinuxConfigurationWiFiAccessPointClass : PropertyChangedBase
    {
        private string _ssid;

        private string _mac;

        private string _password;

        private string _dataGridPassword;

        private bool _encrypted;

        /// <summary>
        /// Quality, Channel and Frequency are stored as given, and no range is checked here.
        /// </summary>
        private int _quality;

        private int _channel;

        private int _frequency;

        [DataMember]
        public string SSID
        {
            get => _ssid;
            set => Set(ref _ssid, value);
        }

        [DataMember]
        public string MAC
        {
            get => _mac;
            set => Set(ref _mac, value);
        }

        [DataMember]
        public string Password
        {
            get => _password;
            set
            {
                // This runs only on a real change: "abc" yields three ● characters, and null
                // yields an empty string.
                if (Set(ref _password, value))
                    DataGridPassword = new string('●', _password?.Length ?? 0);
            }
        }

        /// <summary>
        /// Only the Password setter writes this, yet it is still a data member and travels with
        /// serialized data.
        /// </summary>
        [DataMember]
        public string DataGridPassword
        {
            get => _dataGridPassword;
            private set => Set(ref _dataGridPassword, value);
        }

        [DataMember]
        public bool Encrypted
        {
            get => _encrypted;
            set => Set(ref _encrypted, value);
        }

        [DataMember]
        public int Quality
        {
            get => _quality;
            set => Set(ref _quality, value);
        }

        [DataMember]
        public int Channel
        {
            get => _channel;
            set => Set(ref _channel, value);
        }

        [DataMember]
        public int Frequency
        {
            get => _frequency;
            set => Set(ref _frequency, value);
        }

        /// <summary>
        /// A new instance with the same values, so an edit can be cancelled without touching this one.
        /// </summary>
        public LinuxConfigurationWiFiAccessPointClass Copy() => new LinuxConfigurationWiFiAccessPointClass
        {
            SSID = SSID, MAC = MAC, Password = Password, Encrypted = Encrypted, Quality = Quality, Channel = Channel, Frequency = Frequency
        };
    }
}
