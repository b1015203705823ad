/*
 * Java-style list and string helpers used by the DiffMatchPatch code.
 */
namespace DiffMatchPatch
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    internal static class CompatibilityExtensions
    {
        /// <summary>
        /// Splice(1, 2, x) on [a, b, c, d] returns [b, c] and leaves [a, x, d].
        /// </summary>
        public static List<T> Splice<T>(this List<T> input, int start, int count, params T[] objects)
        {
            List<T> range = input.GetRange(start, count);
            input.RemoveRange(start, count);
            input.InsertRange(start, objects);
            return range;
        }

        /// <summary>
        /// Takes an end index, not a length: "abcdef" with 1 and 4 gives "bcd".
        /// </summary>
        public static string JavaSubstring(this string s, int begin, int end)
        {
            return s.Substring(begin, end - begin);
        }
    }
}
