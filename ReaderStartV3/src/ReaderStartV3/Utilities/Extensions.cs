using System.Linq;

namespace System.IO
{
    /// <summary>
    /// Makes a text usable as a file name.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Replaces each character that a file name may not hold, and white space unless
        /// replaceWhiteSpace is false, by replacement.
        /// </summary>
        public static string ReplaceInvalidChars(this string text, char replacement = '_', bool replaceWhiteSpace = true)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();
            return new string(text.Select(c => invalid.Contains(c) || (replaceWhiteSpace && char.IsWhiteSpace(c)) ? replacement : c).ToArray());
        }
    }
}
