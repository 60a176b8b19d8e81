/*
 * Holds GSM modem status values as notifying properties for binding. Every setter goes through
 * Set, so a notification is raised only when the value really changes, and no value is checked or
 * converted here. Nearly all fields are strings, which keeps formatting with whoever fills them;
 * only ModuleTemperature, IsOnline and Quality are typed.
 */
using System;

using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    public class LinuxConfigurationGSMStatusClass : PropertyChangedBase
    {
        #region Fields

        private String _status;
        private String _operator;
        private String _firmwareVersion;
        private String _imei;
        private String _iccid;
        private String _phoneNumber;
        /// <summary>
        /// The only floating-point field; a value equal to the current one raises no notification.
        /// </summary>
        private Double _moduleTemperature;
        private Boolean _isOnline;
        private String _type;
        private String _channelNumber;
        /// <summary>
        /// The signal label and the signal value are separate strings and notify independently, so
        /// changing both raises two notifications.
        /// </summary>
        private String _rssiRSCPRSRPLabel;
        private String _rssiRSCPRSRPValue;
        /// <summary>
        /// Byte limits the quality to 0 through 255; nothing here scales or clamps the incoming
        /// value.
        /// </summary>
        private Byte _quality;
        private String _mcc;
        private String _mnc;
        private String _lac;
        private String _id;

        #endregion

        #region Properties

        public String Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        public String Operator
        {
            get => _operator;
            set => Set(ref _operator, value);
        }

        public String FirmwareVersion
        {
            get => _firmwareVersion;
            set => Set(ref _firmwareVersion, value);
        }

        public String IMEI
        {
            get => _imei;
            set => Set(ref _imei, value);
        }

        public String ICCID
        {
            get => _iccid;
            set => Set(ref _iccid, value);
        }

        public String PhoneNumber
        {
            get => _phoneNumber;
            set => Set(ref _phoneNumber, value);
        }

        public Double ModuleTemperature
        {
            get => _moduleTemperature;
            set => Set(ref _moduleTemperature, value);
        }

        /// <summary>
        /// Plain flag with no relation to Status enforced in this class.
        /// </summary>
        public Boolean IsOnline
        {
            get => _isOnline;
            set => Set(ref _isOnline, value);
        }

        public String Type
        {
            get => _type;
            set => Set(ref _type, value);
        }

        public String ChannelNumber
        {
            get => _channelNumber;
            set => Set(ref _channelNumber, value);
        }

        public String RSSIRSCPRSRPLabel
        {
            get => _rssiRSCPRSRPLabel;
            set => Set(ref _rssiRSCPRSRPLabel, value);
        }

        public String RSSIRSCPRSRPValue
        {
            get => _rssiRSCPRSRPValue;
            set => Set(ref _rssiRSCPRSRPValue, value);
        }

        public String MCC
        {
            get => _mcc;
            set => Set(ref _mcc, value);
        }

        public String MNC
        {
            get => _mnc;
            set => Set(ref _mnc, value);
        }

        public String LAC
        {
            get => _lac;
            set => Set(ref _lac, value);
        }

        public String ID
        {
            get => _id;
            set => Set(ref _id, value);
        }

        /// <summary>
        /// Declared last among the properties but backed by _quality like the others; the order of
        /// declaration has no effect on behavior.
        /// </summary>
        public Byte Quality
        {
            get => _quality;
            set => Set(ref _quality, value);
        }
        #endregion
    }
}
