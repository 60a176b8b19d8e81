/*
 * Sends a command to the JalteviaApp client over the reader's inter-process channel and waits for
 * the matching event reply. A shared semaphore lets only one such request run at a time. For each
 * call, a callback is put into the static handler slot for that command. The callback stores the
 * result flag and data and releases a per-call semaphore that the sender waits on. Afterwards the
 * slot is set back to null.
 */
namespace ReaderFunctionsClass
{
    using RRU4DotNet;
    using RRU4DotNetEventHandlerClass;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public static partial class ReaderFunctions
    {
        /// <summary>
        /// A timeout of -1 means _timeout is used, and a dataLength of -1 means the whole data
        /// array. The same timeout covers both the queue wait and the reply wait, so a call can
        /// take about twice as long.
        /// </summary>
        public static async Task<AppResultClass> JalteviaAppTask(EnumJalteviaApp command, byte[] data = null, int dataLength = -1, int timeout = -1)
        {
            AppResultClass AppResult = new AppResultClass();

            if (timeout == -1)
                timeout = _timeout;
            // If the gate is not acquired in time, nothing is sent and only Timeout is set.
            if (await _jalteviaAppSemaphoreSlim.WaitAsync(timeout))
            {
                try
                {
                    var semaphoreSlim = new SemaphoreSlim(0);
                    // The command is written as a little-endian ushort, low byte first; for
                    // example, 0x0102 becomes {0x02, 0x01}.
                    byte[] JalteviaAppData = new byte[2] { (byte)((ushort)command), (byte)(((ushort)command) >> 8) };
                    if ((data != null) && (dataLength == -1))
                        dataLength = data.Length;
                    // The payload is appended only when dataLength is between 1 and data.Length.
                    // Otherwise only the two command bytes are sent; for example, a 4-byte array
                    // with dataLength 6 sends just the command.
                    if ((data != null) && (dataLength > 0) && (dataLength <= data.Length))
                    {
                        Array.Resize(ref JalteviaAppData, JalteviaAppData.Length + dataLength);
                        Array.Copy(data, 0, JalteviaAppData, 2, dataLength);
                    }

                    switch (command)
                    {
                        // A command outside these five cases gets no handler, so its wait can end
                        // only by timeout.
                        case EnumJalteviaApp.GetVersion    : RRU4DotNetEventHandler.JalteviaAppGetVersion     = new RRU4DotNetEventHandler.AppDelegate((_, resultFlag, resultData) => { AppResult.ResultFlag = resultFlag; AppResult.ResultData = CopyArray(resultData); semaphoreSlim.Release(); }); break;
                        case EnumJalteviaApp.GetConfig     : RRU4DotNetEventHandler.JalteviaAppGetConfig      = new RRU4DotNetEventHandler.AppDelegate((_, resultFlag, resultData) => { AppResult.ResultFlag = resultFlag; AppResult.ResultData = CopyArray(resultData); semaphoreSlim.Release(); }); break;
                        case EnumJalteviaApp.SetConfig     : RRU4DotNetEventHandler.JalteviaAppSetConfig      = new RRU4DotNetEventHandler.AppDelegate((_, resultFlag, resultData) => { AppResult.ResultFlag = resultFlag; AppResult.ResultData = CopyArray(resultData); semaphoreSlim.Release(); }); break;
                        case EnumJalteviaApp.GetLog        : RRU4DotNetEventHandler.JalteviaAppGetLog         = new RRU4DotNetEventHandler.AppDelegate((_, resultFlag, resultData) => { AppResult.ResultFlag = resultFlag; AppResult.ResultData = CopyArray(resultData); semaphoreSlim.Release(); }); break;
                        case EnumJalteviaApp.ClearLog      : RRU4DotNetEventHandler.JalteviaAppClearLog       = new RRU4DotNetEventHandler.AppDelegate((_, resultFlag, resultData) => { AppResult.ResultFlag = resultFlag; AppResult.ResultData = CopyArray(resultData); semaphoreSlim.Release(); }); break;
                    }
                    AppResult.ReaderErrorCode = await Task.Run(() =>
                    {
                        return _reader.KBRPTInterProcComm((ushort)EnumIPCClients.JalteviaApp, JalteviaAppData);
                    });
                    // The call waits for a reply only after a CMD_NoError send. On any other code
                    // it returns that code without setting Timeout.
                    if (AppResult.ReaderErrorCode == tReaderErrorCode.CMD_NoError)
                        if (!await semaphoreSlim.WaitAsync(timeout))
                            AppResult.Timeout = true;
                    // The slot is cleared after a timeout too, so a late reply finds no handler.
                    switch (command)
                    {
                        case EnumJalteviaApp.GetVersion    : RRU4DotNetEventHandler.JalteviaAppGetVersion     = null; break;
                        case EnumJalteviaApp.GetConfig     : RRU4DotNetEventHandler.JalteviaAppGetConfig      = null; break;
                        case EnumJalteviaApp.SetConfig     : RRU4DotNetEventHandler.JalteviaAppSetConfig      = null; break;
                        case EnumJalteviaApp.GetLog        : RRU4DotNetEventHandler.JalteviaAppGetLog         = null; break;
                        case EnumJalteviaApp.ClearLog      : RRU4DotNetEventHandler.JalteviaAppClearLog       = null; break;
                    }
                    semaphoreSlim.Dispose();
                }
                finally
                {
                    // The shared gate is released in finally, so an exception from the send does
                    // not lock out later calls.
                    _jalteviaAppSemaphoreSlim.Release();
                }
            }
            else
                AppResult.Timeout = true;
            return AppResult;
        }
    }
}
