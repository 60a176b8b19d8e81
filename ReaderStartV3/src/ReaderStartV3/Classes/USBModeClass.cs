/*
 * Offers three USB mode choices, None, Serial and SerialKBRP, each with a label and an enum value,
 * gathered in USBModes. Instances compare and hash by enum value, and the equality operators route
 * through the override so that null is handled.
 */
using System;
using ReaderStartV3.Enums;

namespace ReaderStartV3.Classes
{
    [Serializable]
    public class USBModeClass
    {
        public string Key { get; }

        public EnumUSBMode Value { get; }

        private USBModeClass(EnumUSBMode usbMode)
        {
            // The label is the resource string with the member's name, for example "Serial", or
            // the member name itself when no such resource exists.
            Key = Properties.Resources.ResourceManager.GetString(usbMode.ToString(),
                       Properties.Resources.Culture) ?? usbMode.ToString();
            Value = usbMode;
        }

        bool Equals(USBModeClass other)
        {
            return Value == other?.Value;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime types must match before Value is compared, so a derived type never
            // equals a base instance.
            return obj.GetType() == GetType() && Equals((USBModeClass)obj);
        }

        public override int GetHashCode()
        {
            return (int) Value;
        }

        public static bool operator ==(USBModeClass left, USBModeClass right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(USBModeClass left, USBModeClass right)
        {
            return !Equals(left, right);
        }

        public static USBModeClass USBModeNone { get; } = new USBModeClass(EnumUSBMode.None);

        public static USBModeClass USBModeSerial { get; } = new USBModeClass(EnumUSBMode.Serial);

        public static USBModeClass USBModeSerialKBRP { get; } = new USBModeClass(EnumUSBMode.SerialKBRP);

        public static System.Collections.Generic.List<USBModeClass> USBModes { get; } =
            new System.Collections.Generic.List<USBModeClass>
            {
                USBModeNone,
                USBModeSerial,
                USBModeSerialKBRP
            };
    }
}
