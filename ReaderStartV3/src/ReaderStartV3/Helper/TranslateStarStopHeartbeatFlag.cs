/*
 * Gives a localized label for a start, stop or heartbeat flag from Resources, as an extension
 * method; any other value is shown as its enum name followed by its low byte in hex.
 */
using RRU4DotNet;
using ReaderStartV3.Properties;

namespace ReaderStartV3.Helper
{
    public static class TranslateStarStopHeartbeatFlag
    {
        public static string Translate(this tStartStopHeartbeatFlag startStopHeartbeatFlag)
        {
            string result;
            switch (startStopHeartbeatFlag)
            {
                case tStartStopHeartbeatFlag.RCP_FLAG_HEARBEAT:
                    result = Resources.Heartbeat;
                    break;

                case tStartStopHeartbeatFlag.RCP_FLAG_START:
                    result = Resources.Start;
                    break;

                case tStartStopHeartbeatFlag.RCP_FLAG_STOP:
                    result = Resources.Stop;
                    break;

                default:
                    // Same fallback format as the other Translate methods, so unknown values look
                    // alike across the UI.
                    result = $"{startStopHeartbeatFlag} (0x{(byte)(int)startStopHeartbeatFlag:X2})";
                    break;
            }
            return result;
        }
    }
}
