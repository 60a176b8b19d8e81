#if RRU4 || RRU4DOTNET || RFD8500 || RFD8500DOTNET
#if USE_Log4NetLogger || USE_NLOGLogger
using NLog;
#endif
using RRU4DotNet;
using System;
using System.Linq;

namespace RRU4DotNetEventHandlerClass
{
    internal static partial class RRU4DotNetEventHandler
    {
        #region GeneralHandler
        private static void ResultHandlerKBRPTInterProcComm(CRRU4 rru, tResultFlag resultFlag, UInt16 clientID, byte[] data)
        {
            var interProcCommEntry = new ClassKBRPTInterProcComm(rru, resultFlag, clientID, data);

            switch ((ReaderFunctionsClass.ReaderFunctions.EnumIPCClients)clientID)
            {
                case ReaderFunctionsClass.ReaderFunctions.EnumIPCClients.RRU4Configurator:
                    {
                        bool handled = false;
                        if (data.Length > 1)
                        {
                            var payload = data.Skip(2).ToArray();
                            switch ((ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator)((data[0] | (data[1] << 8)) & ~0x8000))
                            {
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetLinuxVersion:
                                    if (RRU4ConfiguratorGetLinuxVersion != null) { RRU4ConfiguratorGetLinuxVersion.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetKernelVersion:
                                    if (RRU4ConfiguratorGetKernelVersion != null) { RRU4ConfiguratorGetKernelVersion.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetConfig:
                                    if (RRU4ConfiguratorGetConfig != null) { RRU4ConfiguratorGetConfig.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.SetConfig:
                                    if (RRU4ConfiguratorSetConfig != null) { RRU4ConfiguratorSetConfig.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetSalt:
                                    if (RRU4ConfiguratorGetSalt != null) { RRU4ConfiguratorGetSalt.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.SetPassword:
                                    if (RRU4ConfiguratorSetPassword != null) { RRU4ConfiguratorSetPassword.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.StartFTPServer:
                                    if (RRU4ConfiguratorStartFTPServer != null) { RRU4ConfiguratorStartFTPServer.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.StopFTPServer:
                                    if (RRU4ConfiguratorStopFTPServer != null) { RRU4ConfiguratorStopFTPServer.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetVersion:
                                    if (RRU4ConfiguratorGetVersion != null) { RRU4ConfiguratorGetVersion.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetAllApps:
                                    if (RRU4ConfiguratorGetAllApps != null) { RRU4ConfiguratorGetAllApps.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.InstallApp:
                                    if (RRU4ConfiguratorInstallApp != null) { RRU4ConfiguratorInstallApp.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.UninstallApp:
                                    if (RRU4ConfiguratorUninstallApp != null) { RRU4ConfiguratorUninstallApp.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.StartApp:
                                    if (RRU4ConfiguratorStartApp != null) { RRU4ConfiguratorStartApp.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.StopApp:
                                    if (RRU4ConfiguratorStopApp != null) { RRU4ConfiguratorStopApp.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetAutoStartApp:
                                    if (RRU4ConfiguratorGetAutoStartApp != null) { RRU4ConfiguratorGetAutoStartApp.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.SetAutoStartApp:
                                    if (RRU4ConfiguratorSetAutoStartApp != null) { RRU4ConfiguratorSetAutoStartApp.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.IsAppAlive:
                                    if (RRU4ConfiguratorIsAppAlive != null) { RRU4ConfiguratorIsAppAlive.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.FirmwareUpdatePrepare:
                                    if (RRU4ConfiguratorFirmwareUpdatePrepare != null) { RRU4ConfiguratorFirmwareUpdatePrepare.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.FirmwareUpdateTransmitData:
                                    if (RRU4ConfiguratorFirmwareUpdateTransmitData != null) { RRU4ConfiguratorFirmwareUpdateTransmitData.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.FirmwareUpdateFlash:
                                    if (RRU4ConfiguratorFirmwareUpdateFlash != null) { RRU4ConfiguratorFirmwareUpdateFlash.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.Reboot:
                                    if (RRU4ConfiguratorReboot != null) { RRU4ConfiguratorReboot.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetSecureConnectionStatus:
                                    if (RRU4ConfiguratorGetSecureConnectionStatus != null) { RRU4ConfiguratorGetSecureConnectionStatus.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.SetSecureConnectionStatus:
                                    if (RRU4ConfiguratorSetSecureConnectionStatus != null) { RRU4ConfiguratorSetSecureConnectionStatus.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetTime:
                                    if (RRU4ConfiguratorGetTime != null) { RRU4ConfiguratorGetTime.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.SetTime:
                                    if (RRU4ConfiguratorSetTime != null) { RRU4ConfiguratorSetTime.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.SetTimeViaNTP:
                                    if (RRU4ConfiguratorSetTimeViaNTP != null) { RRU4ConfiguratorSetTimeViaNTP.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetNTPServer:
                                    if (RRU4ConfiguratorGetNTPServer != null) { RRU4ConfiguratorGetNTPServer.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.SetNTPServer:
                                    if (RRU4ConfiguratorSetNTPServer != null) { RRU4ConfiguratorSetNTPServer.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetNTPInterval:
                                    if (RRU4ConfiguratorGetNTPInterval != null) { RRU4ConfiguratorGetNTPInterval.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.SetNTPInterval:
                                    if (RRU4ConfiguratorSetNTPInterval != null) { RRU4ConfiguratorSetNTPInterval.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetUptime:
                                    if (RRU4ConfiguratorGetUptime != null) { RRU4ConfiguratorGetUptime.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetTemperature:
                                    if (RRU4ConfiguratorGetTemperature != null) { RRU4ConfiguratorGetTemperature.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetDNSServer:
                                    if (RRU4ConfiguratorGetDNSServer != null) { RRU4ConfiguratorGetDNSServer.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.SetDNSServer:
                                    if (RRU4ConfiguratorSetDNSServer != null) { RRU4ConfiguratorSetDNSServer.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetLinuxStatus:
                                    if (RRU4ConfiguratorGetLinuxStatus != null) { RRU4ConfiguratorGetLinuxStatus.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.InstallAppPrepare:
                                    if (RRU4ConfiguratorInstallAppPrepare != null) { RRU4ConfiguratorInstallAppPrepare.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.InstallAppTransmitData:
                                    if (RRU4ConfiguratorInstallAppTransmitData != null) { RRU4ConfiguratorInstallAppTransmitData.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.InstallAppFlash:
                                    if (RRU4ConfiguratorInstallAppFlash != null) { RRU4ConfiguratorInstallAppFlash.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetInterfaceStatus:
                                    if (RRU4ConfiguratorGetInterfaceStatus != null) { RRU4ConfiguratorGetInterfaceStatus.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.SetInterfaceStatus:
                                    if (RRU4ConfiguratorSetInterfaceStatus != null) { RRU4ConfiguratorSetInterfaceStatus.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetPasswordHashMethod:
                                    if (RRU4ConfiguratorGetPasswordHashMethod != null) { RRU4ConfiguratorGetPasswordHashMethod.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetLogs:
                                    if (RRU4ConfiguratorGetLogs != null) { RRU4ConfiguratorGetLogs.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.ClearOldLogs:
                                    if (RRU4ConfiguratorClearOldLogs != null) { RRU4ConfiguratorClearOldLogs.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GSMFirmwareUpdatePrepare:
                                    if (RRU4ConfiguratorGSMFirmwareUpdatePrepare != null) { RRU4ConfiguratorGSMFirmwareUpdatePrepare.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GSMFirmwareUpdateTransmitData:
                                    if (RRU4ConfiguratorGSMFirmwareUpdateTransmitData != null) { RRU4ConfiguratorGSMFirmwareUpdateTransmitData.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GSMFirmwareUpdateFlash:
                                    if (RRU4ConfiguratorGSMFirmwareUpdateFlash != null) { RRU4ConfiguratorGSMFirmwareUpdateFlash.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GSMGetRadioBands:
                                    if (RRU4ConfiguratorGSMGetRadioBands != null) { RRU4ConfiguratorGSMGetRadioBands.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GSMSetRadioBands:
                                    if (RRU4ConfiguratorGSMSetRadioBands != null) { RRU4ConfiguratorGSMSetRadioBands.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.GetDisabledUARTPort:
                                    if (RRU4ConfiguratorGetDisabledUARTPort != null) { RRU4ConfiguratorGetDisabledUARTPort.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumRRU4Configurator.SetDisabledUARTPort:
                                    if (RRU4ConfiguratorSetDisabledUARTPort != null) { RRU4ConfiguratorSetDisabledUARTPort.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                            }
                        }
                        if (!handled)
                        {
                            ListKBRPTInterProcCommRRU4Configurator.Add(interProcCommEntry);
                            EventKBRPTInterProcCommRRU4Configurator.Release();
                        }
                    }
                    break;

                case ReaderFunctionsClass.ReaderFunctions.EnumIPCClients.TorvozoEthernet:
                    {
                        bool handled = false;
                        if (data.Length > 1)
                        {
                            var payload = data.Skip(2).ToArray();
                            switch ((ReaderFunctionsClass.ReaderFunctions.EnumTorvozoEthernet)((data[0] | (data[1] << 8)) & ~0x8000))
                            {
                                case ReaderFunctionsClass.ReaderFunctions.EnumTorvozoEthernet.GetVersion:
                                    if (TorvozoEthernetGetVersion != null) { TorvozoEthernetGetVersion.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTorvozoEthernet.GetConfig:
                                    if (TorvozoEthernetGetConfig != null) { TorvozoEthernetGetConfig.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTorvozoEthernet.SetConfig:
                                    if (TorvozoEthernetSetConfig != null) { TorvozoEthernetSetConfig.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTorvozoEthernet.GetHardwareKey:
                                    if (TorvozoEthernetGetHardwareKey != null) { TorvozoEthernetGetHardwareKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTorvozoEthernet.GetLicenseKey:
                                    if (TorvozoEthernetGetLicenseKey != null) { TorvozoEthernetGetLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTorvozoEthernet.SetLicenseKey:
                                    if (TorvozoEthernetSetLicenseKey != null) { TorvozoEthernetSetLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTorvozoEthernet.ReleaseLicenseKey:
                                    if (TorvozoEthernetReleaseLicenseKey != null) { TorvozoEthernetReleaseLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                            }
                        }
                        if (!handled)
                        {
                            ListKBRPTInterProcCommRRU4Configurator.Add(interProcCommEntry);
                            EventKBRPTInterProcCommRRU4Configurator.Release();
                        }
                    }
                    break;

                case ReaderFunctionsClass.ReaderFunctions.EnumIPCClients.AccessManager:
                    {
                        bool handled = false;
                        if (data.Length > 1)
                        {
                            var payload = data.Skip(2).ToArray();
                            switch ((ReaderFunctionsClass.ReaderFunctions.EnumAccessManager)((data[0] | (data[1] << 8)) & ~0x8000))
                            {
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.SQLVersion:
                                    if (AccessManagerSQLVersion != null) { AccessManagerSQLVersion.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.SQLTableCommand:
                                    if (AccessManagerSQLTableCommand != null) { AccessManagerSQLTableCommand.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.BackupDB:
                                    if (AccessManagerBackupDB != null) { AccessManagerBackupDB.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.RestoreDB:
                                    if (AccessManagerRestoreDB != null) { AccessManagerRestoreDB.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.GetLicenseKeyOld:
                                    if (AccessManagerGetLicenseKeyOld != null) { AccessManagerGetLicenseKeyOld.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.SetLicenseKeyOld:
                                    if (AccessManagerSetLicenseKeyOld != null) { AccessManagerSetLicenseKeyOld.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.GetVersion:
                                    if (AccessManagerGetVersion != null) { AccessManagerGetVersion.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.GetLogByDateTime:
                                    if (AccessManagerGetLogByDateTime != null) { AccessManagerGetLogByDateTime.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.DeleteLogByDateTime:
                                    if (AccessManagerDeleteLogByDateTime != null) { AccessManagerDeleteLogByDateTime.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.GetLogEnabled:
                                    if (AccessManagerGetLogEnabled != null) { AccessManagerGetLogEnabled.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.SetLogEnabled:
                                    if (AccessManagerSetLogEnabled != null) { AccessManagerSetLogEnabled.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.GetLogDelay:
                                    if (AccessManagerGetLogDelay != null) { AccessManagerGetLogDelay.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.SetLogDelay:
                                    if (AccessManagerSetLogDelay != null) { AccessManagerSetLogDelay.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.GetLogDelayMode:
                                    if (AccessManagerGetLogDelayMode != null) { AccessManagerGetLogDelayMode.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.SetLogDelayMode:
                                    if (AccessManagerSetLogDelayMode != null) { AccessManagerSetLogDelayMode.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.GetHeartbeat:
                                    if (AccessManagerGetHeartbeat != null) { AccessManagerGetHeartbeat.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.SetHeartbeat:
                                    if (AccessManagerSetHeartbeat != null) { AccessManagerSetHeartbeat.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.GetHardwareKey:
                                    if (AccessManagerGetHardwareKey != null) { AccessManagerGetHardwareKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.GetLicenseKey:
                                    if (AccessManagerGetLicenseKey != null) { AccessManagerGetLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.SetLicenseKey:
                                    if (AccessManagerSetLicenseKey != null) { AccessManagerSetLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumAccessManager.ReleaseLicenseKey:
                                    if (AccessManagerReleaseLicenseKey != null) { AccessManagerReleaseLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                            }
                        }
                        if (!handled)
                        {
                            ListKBRPTInterProcCommRRU4Configurator.Add(interProcCommEntry);
                            EventKBRPTInterProcCommRRU4Configurator.Release();
                        }
                    }
                    break;
                case ReaderFunctionsClass.ReaderFunctions.EnumIPCClients.TagBlower:
                    {
                        bool handled = false;
                        if (data.Length > 1)
                        {
                            var payload = data.Skip(2).ToArray();
                            switch ((ReaderFunctionsClass.ReaderFunctions.EnumTagBlower)((data[0] | (data[1] << 8)) & ~0x8000))
                            {
                                case ReaderFunctionsClass.ReaderFunctions.EnumTagBlower.GetVersion:
                                    if (TagBlowerGetVersion != null) { TagBlowerGetVersion.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTagBlower.GetPort:
                                    if (TagBlowerGetPort != null) { TagBlowerGetPort.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTagBlower.SetPort:
                                    if (TagBlowerSetPort != null) { TagBlowerSetPort.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTagBlower.GetMagicWords:
                                    if (TagBlowerGetMagicWords != null) { TagBlowerGetMagicWords.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTagBlower.GetDatagrams:
                                    if (TagBlowerGetDatagrams != null) { TagBlowerGetDatagrams.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTagBlower.SetDatagrams:
                                    if (TagBlowerSetDatagrams != null) { TagBlowerSetDatagrams.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTagBlower.GetStatus:
                                    if (TagBlowerGetStatus != null) { TagBlowerGetStatus.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTagBlower.GetHardwareKey:
                                    if (TagBlowerGetHardwareKey != null) { TagBlowerGetHardwareKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTagBlower.GetLicenseKey:
                                    if (TagBlowerGetLicenseKey != null) { TagBlowerGetLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTagBlower.SetLicenseKey:
                                    if (TagBlowerSetLicenseKey != null) { TagBlowerSetLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumTagBlower.ReleaseLicenseKey:
                                    if (TagBlowerReleaseLicenseKey != null) { TagBlowerReleaseLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                            }
                        }
                        if (!handled)
                        {
                            ListKBRPTInterProcCommRRU4Configurator.Add(interProcCommEntry);
                            EventKBRPTInterProcCommRRU4Configurator.Release();
                        }
                    }
                    break;

                case ReaderFunctionsClass.ReaderFunctions.EnumIPCClients.ProfinetIO:
                    {
                        bool handled = false;
                        if (data.Length > 1)
                        {
                            var payload = data.Skip(2).ToArray();
                            switch ((ReaderFunctionsClass.ReaderFunctions.EnumProfinetIO)((data[0] | (data[1] << 8)) & ~0x8000))
                            {
                                case ReaderFunctionsClass.ReaderFunctions.EnumProfinetIO.GetVersion:
                                    if (ProfinetIOGetVersion != null) { ProfinetIOGetVersion.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumProfinetIO.GetStackStatus:
                                    if (ProfinetIOGetStackStatus != null) { ProfinetIOGetStackStatus.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumProfinetIO.GetHardwareKey:
                                    if (ProfinetIOGetHardwareKey != null) { ProfinetIOGetHardwareKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumProfinetIO.GetLicenseKey:
                                    if (ProfinetIOGetLicenseKey != null) { ProfinetIOGetLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumProfinetIO.SetLicenseKey:
                                    if (ProfinetIOSetLicenseKey != null) { ProfinetIOSetLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumProfinetIO.ReleaseLicenseKey:
                                    if (ProfinetIOReleaseLicenseKey != null) { ProfinetIOReleaseLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                            }
                        }
                        if (!handled)
                        {
                            ListKBRPTInterProcCommRRU4Configurator.Add(interProcCommEntry);
                            EventKBRPTInterProcCommRRU4Configurator.Release();
                        }
                    }
                    break;

                case ReaderFunctionsClass.ReaderFunctions.EnumIPCClients.SJ5511:
                    {
                        bool handled = false;
                        if (data.Length > 1)
                        {
                            var payload = data.Skip(2).ToArray();
                            switch ((ReaderFunctionsClass.ReaderFunctions.EnumSJ5511)((data[0] | (data[1] << 8)) & ~0x8000))
                            {
                                case ReaderFunctionsClass.ReaderFunctions.EnumSJ5511.GetVersion:
                                    if (SJ5511GetVersion != null) { SJ5511GetVersion.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumSJ5511.GetHardwareKey:
                                    if (SJ5511GetHardwareKey != null) { SJ5511GetHardwareKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumSJ5511.GetLicenseKey:
                                    if (SJ5511GetLicenseKey != null) { SJ5511GetLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumSJ5511.SetLicenseKey:
                                    if (SJ5511SetLicenseKey != null) { SJ5511SetLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumSJ5511.ReleaseLicenseKey:
                                    if (SJ5511ReleaseLicenseKey != null) { SJ5511ReleaseLicenseKey.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                            }
                        }
                        if (!handled)
                        {
                            ListKBRPTInterProcCommRRU4Configurator.Add(interProcCommEntry);
                            EventKBRPTInterProcCommRRU4Configurator.Release();
                        }
                    }
                    break;

                case ReaderFunctionsClass.ReaderFunctions.EnumIPCClients.MoBiLEGarrino:
                    {
                        bool handled = false;
                        if (data.Length > 1)
                        {
                            var payload = data.Skip(2).ToArray();
                            switch ((ReaderFunctionsClass.ReaderFunctions.EnumMoBiLEGarrino)((data[0] | (data[1] << 8)) & ~0x8000))
                            {
                                case ReaderFunctionsClass.ReaderFunctions.EnumMoBiLEGarrino.GetVersion:
                                    if (MoBiLEGarrinoGetVersion != null) { MoBiLEGarrinoGetVersion.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumMoBiLEGarrino.GetConfig:
                                    if (MoBiLEGarrinoGetConfig != null) { MoBiLEGarrinoGetConfig.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumMoBiLEGarrino.SetConfig:
                                    if (MoBiLEGarrinoSetConfig != null) { MoBiLEGarrinoSetConfig.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                            }
                        }
                        if (!handled)
                        {
                            ListKBRPTInterProcCommRRU4Configurator.Add(interProcCommEntry);
                            EventKBRPTInterProcCommRRU4Configurator.Release();
                        }
                    }
                    break;

                case ReaderFunctionsClass.ReaderFunctions.EnumIPCClients.JalteviaApp:
                    {
                        bool handled = false;
                        if (data.Length > 1)
                        {
                            var payload = data.Skip(2).ToArray();
                            switch ((ReaderFunctionsClass.ReaderFunctions.EnumJalteviaApp)((data[0] | (data[1] << 8)) & ~0x8000))
                            {
                                case ReaderFunctionsClass.ReaderFunctions.EnumJalteviaApp.GetVersion:
                                    if (JalteviaAppGetVersion != null) { JalteviaAppGetVersion.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumJalteviaApp.GetConfig:
                                    if (JalteviaAppGetConfig != null) { JalteviaAppGetConfig.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumJalteviaApp.SetConfig:
                                    if (JalteviaAppSetConfig != null) { JalteviaAppSetConfig.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumJalteviaApp.GetLog:
                                    if (JalteviaAppGetLog != null) { JalteviaAppGetLog.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                                case ReaderFunctionsClass.ReaderFunctions.EnumJalteviaApp.ClearLog:
                                    if (JalteviaAppClearLog != null) { JalteviaAppClearLog.Invoke(rru, resultFlag, payload); handled = true; }
                                    break;
                            }
                        }
                        if (!handled)
                        {
                            ListKBRPTInterProcCommRRU4Configurator.Add(interProcCommEntry);
                            EventKBRPTInterProcCommRRU4Configurator.Release();
                        }
                    }
                    break;

                default:
                    ListKBRPTInterProcCommDefault.Add(interProcCommEntry);
                    EventKBRPTInterProcCommDefault.Release();
                    break;
            }
        }
        #endregion
    }
}
#endif
