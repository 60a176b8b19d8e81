/*
 * Holds a Bluetooth status string and the list of remote devices as notifying properties for
 * binding.
 */
using System;
using System.Collections.Generic;

using Caliburn.Micro;

namespace ReaderStartV3.Classes
{
    public class LinuxConfigurationBluetoothStatusClass : PropertyChangedBase
    {
        #region Fields

        private String _status;
        private List<LinuxConfigurationBluetoothRemoteDeviceClass> _remoteDevices;

        #endregion

        #region Properties

        public String Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        public List<LinuxConfigurationBluetoothRemoteDeviceClass> RemoteDevices
        {
            get => _remoteDevices;
            // Set compares list references, so adding to or removing from the existing list raises
            // no notification; only assigning a different list does.
            set => Set(ref _remoteDevices, value);
        }

        #endregion
    }
}
