/*
 * Maps a tReaderErrorCode to a localized message from the Resources strings, as an extension
 * method so callers write code.Translate(). Codes without a case get the enum name with its value
 * in hex.
 */
using RRU4DotNet;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Helper
{
    public static class TranslateReaderErrorCode
    {
        public static string Translate(this tReaderErrorCode readerErrorCode)
        {
            string result;
            switch (readerErrorCode)
            {
                case tReaderErrorCode.RCP_ERC_COMMUNICATION_ERROR:
                    result = Resources.CommunicationError;
                    break;

                case tReaderErrorCode.RCP_ERC_NO_ERROR:
                    result = Resources.NoError;
                    break;

                case tReaderErrorCode.RCP_ERC_NO_MEMORY:
                    result = Resources.NoMemory;
                    break;

                case tReaderErrorCode.RCP_ERC_NO_VALID_HANDLE:
                    result = Resources.NoValidHandle;
                    break;

                case tReaderErrorCode.RCP_ERC_NOT_INITIALIZED:
                    result = Resources.NotInitialized;
                    break;

                case tReaderErrorCode.RCP_ERC_WRONG_PARAMETERS:
                    result = Resources.WrongParameters;
                    break;

                default:
                    // The int-then-byte cast keeps only the low 8 bits, so a value of 300 (0x12C)
                    // would print as 0x2C. An undefined value prints its number in place of the
                    // name.
                    result = $"{readerErrorCode} (0x{(byte)(int)readerErrorCode:X2})";
                    break;
            }
            return result;
        }
    }
}
