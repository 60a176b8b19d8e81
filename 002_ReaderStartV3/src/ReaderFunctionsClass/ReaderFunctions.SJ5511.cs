namespace ReaderFunctionsClass
{
    using RRU4DotNetEventHandlerClass;
    using System;
    using System.Threading.Tasks;

    public static partial class ReaderFunctions
    {
        /// <summary>
        /// Sends one SJ5511 command and waits for its reply, with the rules of JalteviaAppTask.
        /// </summary>
        public static Task<AppResultClass> SJ5511Task(EnumSJ5511 command, byte[] data = null, int dataLength = -1, int timeout = -1)
        {
            Action<RRU4DotNetEventHandler.AppDelegate> slot = command switch
            {
                EnumSJ5511.GetVersion => d => RRU4DotNetEventHandler.SJ5511GetVersion = d,
                EnumSJ5511.GetHardwareKey => d => RRU4DotNetEventHandler.SJ5511GetHardwareKey = d,
                EnumSJ5511.GetLicenseKey => d => RRU4DotNetEventHandler.SJ5511GetLicenseKey = d,
                EnumSJ5511.SetLicenseKey => d => RRU4DotNetEventHandler.SJ5511SetLicenseKey = d,
                EnumSJ5511.ReleaseLicenseKey => d => RRU4DotNetEventHandler.SJ5511ReleaseLicenseKey = d,
                _ => null,
            };
            return AppTask(_sj5511SemaphoreSlim, EnumIPCClients.SJ5511, (ushort)command, slot, data, dataLength, timeout);
        }
    }
}
