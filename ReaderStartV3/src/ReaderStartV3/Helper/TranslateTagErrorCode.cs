/*
 * Converts a tTagErrorCode into a localized Resources message through a Translate extension
 * method, shaped like the other translators. A few codes share strings with them: AccessDenied and
 * NonSpecific with result flags, and NoError with both the reader error and result flag
 * translators. Codes without a case fall back to the enum name plus the low byte in hex.
 */
using RRU4DotNet;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Helper
{
    public static class TranslateTagErrorCode
    {
        public static string Translate(this tTagErrorCode tagErrorCode)
        {
            string result;
            switch (tagErrorCode)
            {
                case tTagErrorCode.RCP_TAG_ERC_ACCESS_DENIED:
                    result = Resources.AccessDenied;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_CRYPTO_SUITE_ERROR:
                    result = Resources.CryptoSuiteError;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_INSUFFICIENT_POWER:
                    result = Resources.InsufficientPower;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_MEMORY_LOCKED:
                    result = Resources.MemoryLocked;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_MEMORY_OVERRUN:
                    result = Resources.MemoryOverrun;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_NO_ANSWER:
                    result = Resources.NoAnswer;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_NO_ERROR:
                    result = Resources.NoError;
                    break;

                // NON_SPECIFIC_ERROR, OTHER_ERROR and UNSPECIFIED_ERROR each have their own case
                // and string, so the three stay distinguishable in the UI.
                case tTagErrorCode.RCP_TAG_ERC_NON_SPECIFIC_ERROR:
                    result = Resources.NonSpecific;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_OTHER_ERROR:
                    result = Resources.Other;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_UNSPECIFIED_ERROR:
                    result = Resources.Unspecified;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_VERIFY_FAILED:
                    result = Resources.VerifyFailed;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_NOT_SUPPORTED:
                    result = Resources.NotSupported;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_INSUFFICIENT_PRIVILEGES:
                    result = Resources.InsufficientPrivileges;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_CMD_NOT_ENCAPSULATED:
                    result = Resources.CommandNotEncapsulated;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_RESPONSE_BUFFER_OVERFLOW:
                    result = Resources.ResponseBufferOverflow;
                    break;

                case tTagErrorCode.RCP_TAG_ERC_SECURE_COMM_TIMEOUT:
                    // SECURE_COMM_TIMEOUT uses the SecurityTimeout resource, whose name differs
                    // from the enum member's.
                    result = Resources.SecurityTimeout;
                    break;

                default:
                    // Because of the byte cast, two values that differ only above the low 8 bits
                    // show the same hex; for example, 0x101 and 0x01 both show as 0x01.
                    result = $"{tagErrorCode} (0x{(byte)(int)tagErrorCode:X2})";
                    break;
            }
            return result;
        }
    }
}
