/*
 * Reverses a string char by char, so "abc" becomes "cba".
 */
using System;

namespace Dorsavan.UpdateWebCategories
{
    public class StringUtils
    {
        public static string Reverse(string text)
        {
            // Null text throws here; surrogate pairs end up split.
            char[] charArray = text.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }
    }
}
