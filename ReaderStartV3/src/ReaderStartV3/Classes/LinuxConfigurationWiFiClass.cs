/*
 * Holds WiFi settings in which only AutoStart is written by XML serialization. The list of access
 * points and the selected one exist only for binding, and they are also marked as non-serialized
 * for binary formatting.
 */
using Caliburn.Micro;
using System;
using System.Xml.Serialization;

namespace ReaderStartV3.Classes
{
    [Serializable]
    public class LinuxConfigurationWiFiClass : PropertyChangedBase
    {
        private bool _autoStart;

        [NonSerialized]
        private BindableCollection<LinuxConfigurationWiFiAccessPointClass> _accessPoints =
            new BindableCollection<LinuxConfigurationWiFiAccessPointClass>();

        [NonSerialized]
        private LinuxConfigurationWiFiAccessPointClass _accessPoint;

        public bool AutoStart
        {
            get => _autoStart;
            set => Set(ref _autoStart, value);
        }

        [XmlIgnore]
        public BindableCollection<LinuxConfigurationWiFiAccessPointClass> AccessPoints
        {
            get => _accessPoints;
            set => Set(ref _accessPoints, value);
        }

        /// <summary>
        /// The selected access point is tracked separately, and nothing here keeps it inside
        /// AccessPoints.
        /// </summary>
        [XmlIgnore]
        public LinuxConfigurationWiFiAccessPointClass AccessPoint
        {
            get => _accessPoint;
            set => Set(ref _accessPoint, value);
        }
    }
}
