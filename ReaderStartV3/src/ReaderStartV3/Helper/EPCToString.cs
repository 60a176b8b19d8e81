/*
 * Formats a CEPC as text, showing a fixed placeholder instead of an empty string when the EPC has
 * no words.
 */
using RRU4DotNet;

namespace ReaderStartV3.Helper
{
    public static class EPCToString
    {
        const string _defaultDelimiter = " ";
        const string _nullEPCIndicator = "[ --- ]";

        public static string FormatNullEPC(this CEPC epc)
        {
            return epc.FormatNullEPC(_defaultDelimiter);
        }

        public static string FormatNullEPC(this CEPC epc, string delimiter)
        {
            if(epc.GetEPCWordLength() == 0)
            {
                return _nullEPCIndicator;  
            }
            else
            {
                // A null delimiter falls back to the parameterless ToString, and any other
                // delimiter, including an empty one, is passed on.
                return delimiter == null ? epc.ToString() : epc.ToString(delimiter);
            }
        }
    }
}
