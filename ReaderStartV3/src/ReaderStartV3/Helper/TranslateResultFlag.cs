/*
 * Turns a tResultFlag into a localized message from Resources through an extension method, with
 * one case per listed flag. Several messages are shared with the other translators: NoError is
 * also used for reader and tag error codes, and AccessDenied and NonSpecific are also used for tag
 * error codes, so editing one of those resource strings changes all of them. Unlisted values fall
 * back to the enum name and the value's low byte in two-digit hex.
 */
using RRU4DotNet;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Helper
{
    public static class TranslateResultFlag
    {
        /// <summary>
        /// A flag value added to the enum without a new case here still translates, but only in the
        /// raw name-and-hex form.
        /// </summary>
        public static string Translate(this tResultFlag resultFlag)
        {
            string result;
            switch (resultFlag)
            {
                case tResultFlag.RCP_ERR_ACCESS:
                    result = Resources.AccessDenied;
                    break;

                case tResultFlag.RCP_ERR_ANT:
                    result = Resources.AntennaError;
                    break;

                case tResultFlag.RCP_ERR_CRC:
                    result = Resources.CRCError;
                    break;

                case tResultFlag.RCP_ERR_FIRMWARE_REJECTED:
                    result = Resources.FirmwareRejected;
                    break;

                case tResultFlag.RCP_ERR_MUL:
                    result = Resources.MoreThanOneTagInField;
                    break;

                case tResultFlag.RCP_ERR_NO_ANT:
                    result = Resources.NoAntenna;
                    break;

                case tResultFlag.RCP_ERR_NO_CARRIER:
                    result = Resources.NoCarrier;
                    break;

                case tResultFlag.RCP_ERR_NO_DATA:
                    result = Resources.NoData;
                    break;

                case tResultFlag.RCP_ERR_NO_ERROR:
                    result = Resources.NoError;
                    break;

                case tResultFlag.RCP_ERR_NO_FRQ:
                    result = Resources.NoFrequency;
                    break;


                case tResultFlag.RCP_ERR_NO_HANDLE:
                    result = Resources.NoHandle;
                    break;

                case tResultFlag.RCP_ERR_NO_LIC:
                    result = Resources.NoLicense;
                    break;

                case tResultFlag.RCP_ERR_NON_SPEC:
                    result = Resources.NonSpecific;
                    break;

                case tResultFlag.RCP_ERR_NO_PROFILE:
                    result = Resources.NoProfile;
                    break;

                case tResultFlag.RCP_ERR_NO_STD:
                    result = Resources.NoStandard;
                    break;

                case tResultFlag.RCP_ERR_NO_TAG:
                    result = Resources.NoTag;
                    break;

                case tResultFlag.RCP_ERR_OUT_OF_RANGE:
                    result = Resources.OutOfRange;
                    break;

                case tResultFlag.RCP_ERR_WRONG_CFM:
                    result = Resources.WrongCFM;
                    break;

                case tResultFlag.RCP_ERR_WRONG_LICENSE_KEY:
                    result = Resources.WrongLicenseKey;
                    break;

                default:
                    // Enum.ToString prints the number when no name matches, so if 250 were not a
                    // defined flag it would give "250 (0xFA)".
                    result = $"{resultFlag} (0x{(byte)(int)resultFlag:X2})";
                    break;
            }
            return result;
        }
    }
}
