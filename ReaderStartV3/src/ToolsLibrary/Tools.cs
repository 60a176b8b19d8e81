using System;
using System.IO;

namespace ToolsLibrary
{
    public static class Tools
    {
        /// <summary>
        /// Build time of an assembly file: the link time in its PE header (TimeDateStamp, seconds
        /// since 1970 UTC), as local time. A deterministic build writes a hash there instead, so a
        /// stamp that is not a plausible time (before 2000 or later than the file itself) falls
        /// back to the file's last write time. A missing file gives DateTime.MinValue.
        /// </summary>
        public static DateTime RetrieveLinkerTimestamp(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return DateTime.MinValue;

            var buildTime = File.GetLastWriteTimeUtc(filePath);

            try
            {
                var buffer = new byte[2048];
                using (var stream = File.OpenRead(filePath))
                    stream.ReadAtLeast(buffer, buffer.Length, false);

                var peHeaderOffset = BitConverter.ToInt32(buffer, 0x3C);
                // "PE\0\0", then the 20-byte file header whose TimeDateStamp is at offset 4.
                if (peHeaderOffset > 0 && peHeaderOffset + 12 <= buffer.Length && BitConverter.ToUInt32(buffer, peHeaderOffset) == 0x00004550)
                {
                    var linkTime = DateTime.UnixEpoch.AddSeconds(BitConverter.ToUInt32(buffer, peHeaderOffset + 8));
                    if (linkTime.Year >= 2000 && linkTime <= buildTime.AddMinutes(1))
                        buildTime = linkTime;
                }
            }
            catch (Exception)
            {
                // Unreadable: the last write time stays.
            }

            return buildTime.ToLocalTime();
        }
    }
}
