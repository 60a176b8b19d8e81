using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace ReaderHelperClass
{
    public static class ReaderHelper
    {
        /// <summary>
        /// Converts a List of 'string' into a List of 'byte'.
        /// Also reverses the byte-List if 'reverseList' is true.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static List<byte> HexToByteList(this string input)
        {
            return HexToByteList(input, false);
        }

        /// <summary>
        /// Converts a List of 'string' into a List of 'byte'.
        /// Also reverses the byte-List if 'reverseList' is true.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="reverseList"></param>
        /// <returns></returns>
        public static List<byte> HexToByteList(this string input, bool reverseList)
        {
            List<byte> rValue = new List<byte>();
            if (input != null && HexStringRegex.IsMatch(input))
            {
                // Rounds the length up to an even count, so an odd-length input gains one leading
                // zero: "ABC" becomes "0ABC" and yields 0x0A, 0xBC.
                input = input.PadLeft((input.Length + 2 - 1) / 2 * 2, '0');
                while (input.Length > 0)
                {
                    // The regex has already restricted input to hex digits, so every two-character
                    // chunk parses.
                    if (byte.TryParse(input.Substring(0, 2), NumberStyles.HexNumber, null, out byte c))
                    {
                        rValue.Add(c);
                    }
                    input = input.Remove(0, 2);
                }
            }
            // Reversal runs even when the input was rejected, which leaves an empty list for null
            // or non-hex text.
            if (reverseList)
            {
                rValue.Reverse();
            }
            return rValue;
        }

        /// <summary>
        /// Provides regex matching a hexadecimal "number" consisting of any of 0-9, A-F and should reside in a single line
        /// </summary>
        public static readonly Regex HexStringRegex = new Regex("^[0-9a-fA-F]+$");

        /// <summary>
        /// Converts a List of 'string' into a List of 'ushort'.
        /// Also reverses the ushort-List if 'reverseList' is true.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static List<ushort> HexToUshortList(this string input)
        {
            return HexToUshortList(input, false);
        }

        /// <summary>
        /// Converts a List of 'string' into a List of 'ushort'.
        /// If resulting count is higher then 'count', the List is shrinked to the high-order.
        /// If resulting count is lower then 'count', the List is extended to the high-order.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<ushort> HexToUshortList(this string input, byte count)
        {
            return HexToUshortList(input, false, count);
        }

        /// <summary>
        /// Converts a List of 'string' into a List of 'ushort'.
        /// Also reverses the ushort-List if 'reverseList' is true.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="reverseList"></param>
        /// <returns></returns>
        public static List<ushort> HexToUshortList(this string input, bool reverseList)
        {
            return HexToUshortList(input, reverseList, 0);
        }

        /// <summary>
        /// Converts a List of 'string' into a List of 'ushort'.
        /// Also reverses the ushort-List if 'reverseList' is true.
        /// If resulting count is higher then 'count', the List is shrinked to the high-order.
        /// If resulting count is lower then 'count', the List is extended to the high-order.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="reverseList"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static List<ushort> HexToUshortList(this string input, bool reverseList, byte count)
        {
            List<ushort> rValue = new List<ushort>();
            if (input != null && HexStringRegex.IsMatch(input))
            {
                // Pads to a multiple of four digits: "12345" becomes "00012345" and yields 0x0001,
                // 0x2345.
                input = input.PadLeft((input.Length + 4 - 1) / 4 * 4, '0');
                while (input.Length > 0)
                {
                    if (ushort.TryParse(input.Substring(0, 4), NumberStyles.HexNumber, null, out ushort c))
                    {
                        rValue.Add(c);
                    }
                    input = input.Remove(0, 4);
                }
            }
            // Missing words are added at index 0 as high-order zeros before any reversal, so with
            // count 3 the input "ABCD" gives 0000, 0000, ABCD. A longer result is not shortened. A
            // count of 0 adds nothing.
            while (rValue.Count < count)
            {
                rValue.Insert(0, 0);
            }
            if (reverseList)
            {
                rValue.Reverse();
            }
            return rValue;
        }

        /// <summary>
        /// Converts a List of 'byte' into a List of 'string' (Format: {0:X2}).
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string ByteListToHex(this List<byte> list)
        {
            return ByteListToHex(list, null);
        }

        /// <summary>
        /// Converts a List of 'byte' into a List of 'string' (Format: {0:X2}).
        /// 
        /// Optionally, a separator can be passed as parameter (eg. ",", for CSV).
        /// </summary>
        /// <param name="list"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static string ByteListToHex(this List<byte> list, string separator)
        {
            return ByteListToHex(list, separator, false);
        }

        /// <summary>
        /// Converts a List of 'byte' into a List of 'string' (Format: {0:X2}).
        /// Also reverses the string-List if 'reverseList' is true.
        /// 
        /// Optionally, a separator can be passed as parameter (eg. ",", for CSV).
        /// </summary>
        /// <param name="list"></param>
        /// <param name="separator"></param>
        /// <param name="reverseList"></param>
        /// <returns></returns>
        public static string ByteListToHex(this List<byte> list, string separator, bool reverseList)
        {
            if (reverseList)
            {
                // Reverses the caller's list in place, so the list passed in stays reversed after
                // the call returns.
                list.Reverse();
            }
            var query = from c in list
                        select c.ToString("X2");
            // A null separator joins with no separator, so the bytes 0x0A and 0xBC give "0ABC".
            return string.Join(separator, query);
        }

        /// <summary>
        /// Converts a List of 'ushort' into a List of 'string' (Format: {0:X4}).
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string UshortListToHex(this List<ushort> list)
        {
            return UshortListToHex(list, null);
        }

        /// <summary>
        /// Converts a List of 'ushort' into a List of 'string' (Format: {0:X4}).
        /// 
        /// Optionally, a separator can be passed as parameter (eg. ",", for CSV).
        /// </summary>
        /// <param name="list"></param>
        /// <param name="separator"></param>
        /// <returns></returns>
        public static string UshortListToHex(this List<ushort> list, string separator)
        {
            return UshortListToHex(list, separator, false);
        }
        
        public static string UshortArrayToHex(this ushort[] array)
        {
            return UshortArrayToHex(array, null);
        }

        public static string UshortArrayToHex(this ushort[] array, string separator)
        {
            // Passes a copy of the array, so the array itself is never reordered.
            return UshortListToHex(array.ToList(), separator, false);
        }

        /// <summary>
        /// Converts a List of 'ushort' into a List of 'string' (Format: {0:X4}).
        /// Also reverses the string-List if 'reverseList' is true.
        /// 
        /// Optionally, a separator can be passed as parameter (eg. ",", for CSV).
        /// </summary>
        /// <param name="list"></param>
        /// <param name="separator"></param>
        /// <param name="reverseList"></param>
        /// <returns></returns>
        public static string UshortListToHex(this List<ushort> list, string separator, bool reverseList)
        {
            if (reverseList)
            {
                // Like the byte version, this reverses the caller's list in place.
                list.Reverse();
            }
            var query = from c in list
                        select c.ToString("X4");
            return string.Join(separator, query);
        }
    }
}
