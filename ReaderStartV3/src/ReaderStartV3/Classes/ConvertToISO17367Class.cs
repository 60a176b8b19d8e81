using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ReaderStartV3.Classes
{
    /// <summary>
    /// Reads memory words as the 6-bit characters of ISO/IEC 17367 product tags (ISO/IEC 15962
    /// 6-bit encoding: a code below 0x20 stands for 0x40 + code, any other for itself).
    /// </summary>
    public static class ConvertToISO17367Class
    {
        public static string Convert(IEnumerable<ushort> words)
        {
            var bits = words.SelectMany(word => Enumerable.Range(0, 16).Select(i => (word >> (15 - i)) & 1)).ToList();
            var text = new StringBuilder();
            for (int i = 0; i + 6 <= bits.Count; i += 6)
            {
                int code = 0;
                for (int j = 0; j < 6; j++)
                    code = (code << 1) | bits[i + j];
                text.Append((char)(code < 0x20 ? 0x40 + code : code));
            }
            return text.ToString().TrimEnd();
        }
    }
}
