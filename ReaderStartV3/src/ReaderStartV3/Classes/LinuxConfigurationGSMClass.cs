/*
 * A bindable settings model for a GSM connection on a Linux target. Each property raises change
 * notification through Set.
 */
using System;
using System.Xml.Serialization;

// ReSharper disable InconsistentNaming

namespace ReaderStartV3.Classes
{
    using global::Caliburn.Micro;

    [Serializable]
    public class LinuxConfigurationGSMClass : PropertyChangedBase
    {
        #region Public properties

        public bool AutoStart
        {
            get => _autoStart;
            set => Set(ref _autoStart, value);
        }

        /// <summary>
        /// PIN is not written to XML, so after a copy is loaded it is null.
        /// </summary>
        [XmlIgnore]
        public string PIN
        {
            get => _pin;
            set => Set(ref _pin, value);
        }
        public string APN
        {
            get => _apn;
            set => Set(ref _apn, value);
        }
        public string Username
        {
            get => _username;
            set => Set(ref _username, value);
        }
        /// <summary>
        /// Unlike PIN, Username and Password carry no XmlIgnore, so they are written with the
        /// settings.
        /// </summary>
        public string Password
        {
            get => _password;
            set => Set(ref _password, value);
        }
        public bool LogEnabled
        {
            get => _logEnabled;
            set => Set(ref _logEnabled, value);
        }

        #endregion

        #region Private fields

        private bool _autoStart;
        private string _pin;
        private string _apn;
        private string _username;
        private string _password;
        private bool _logEnabled;

        #endregion
    }
}
