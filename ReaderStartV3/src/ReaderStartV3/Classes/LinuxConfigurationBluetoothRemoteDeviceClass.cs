/*
 * Holds a device name and a MAC string as an immutable pair; the constructor sets both once and
 * does not check either value.
 */
namespace ReaderStartV3.Classes
{
    public class LinuxConfigurationBluetoothRemoteDeviceClass
    {
        public LinuxConfigurationBluetoothRemoteDeviceClass(string name, string mac)
        {
            Name = name;
            MAC = mac;
        }
        public string Name { get; }

        public string MAC { get; }
    }
}
