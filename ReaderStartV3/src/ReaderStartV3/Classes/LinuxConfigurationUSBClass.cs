/*
 * Holds the USB mode as one bindable property whose setter raises PropertyChanged through
 * Caliburn.Micro's Set when the value changes.
 */
using System;
using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    [Serializable]
    public class LinuxConfigurationUSBClass : PropertyChangedBase
    {
        private USBModeClass _usbMode;
        
        public USBModeClass USBMode
        {
            get => _usbMode;
            set => Set(ref _usbMode, value);
        }
    }
}
