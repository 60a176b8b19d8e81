using System.Threading.Tasks;
using RRU4DotNet;
using RRU4DotNetEventHandlerClass;
using static RRU4DotNetEventHandlerClass.RRU4DotNetEventHandler;

namespace ReaderFunctionsClass
{
    public static partial class ReaderFunctions
    {
        /// <summary>
        /// Starts a new inventory round in direct mode; the tags of the round are then opened one
        /// by one with OpenNoninventoriedTagTask. Same steps as the other tasks: lock, clear the
        /// reply event, send, wait for the reply only if the send succeeded.
        /// </summary>
        internal static async Task<ResultClass<StructStartInventory>> StartInventoryTask()
        {
            ResultClass<StructStartInventory> result = new ResultClass<StructStartInventory>();
            if (await _startInventoryLock.WaitAsync(_timeout))
            {
                try
                {
                Reset(RRU4DotNetEventHandler.EventStartInventory);
                result.ReaderErrorCode = await Task.Run(() =>
                {
                    return _reader.StartInventory();
                });
                if (result.ReaderErrorCode == tReaderErrorCode.RRU_SUCCESS)
                {
                    if (await RRU4DotNetEventHandler.EventStartInventory.WaitAsync(_timeout))
                    {
                        result.ResultData = RRU4DotNetEventHandler.DataStartInventory;
                    }
                    else
                    {
                        result.Timeout = true;
                    }
                }
                }
                finally
                {
                _startInventoryLock.Release();
                }
            }
            else
            {
                result.Timeout = true;
            }
            return result;
        }
    }
}
