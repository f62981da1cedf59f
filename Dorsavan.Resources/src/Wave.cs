/*
 * Swaps the plain space after each listed one-letter word, in lower and upper case, for a no-break
 * space, so that word stays on the same line as the next.
 */
using System;

namespace Talderia.Dorsavan.Resources
{
    /// <summary>
    /// 单字母词后的不换行空格处理
    /// </summary>
    public static class Wave
    {
        /// <summary>
        /// 将单字母词后的普通空格替换为不换行空格
        /// </summary>
        public static string Apply(string text)
        {
            char noBreakSpace = Convert.ToChar(160); // 16进制A0
            char[] toBlock = new[] { 'a', 'v', 'u', 'k', 'o', 's', 'z', 'i' }; // 后面需要接不换行空格的字母
            var result = text;
            // A letter matches only with a plain space on both sides, so one at the text's start
            // or before a line break stays unchanged.
            foreach (var chr in toBlock)
            {
                var lower = string.Format(" {0} ", chr);
                var lower_target = string.Format(" {0}{1}", chr, noBreakSpace);
                result = result.Replace(lower, lower_target);

                var upper = string.Format(" {0} ", char.ToUpper(chr));
                var upper_target = string.Format(" {0}{1}", char.ToUpper(chr), noBreakSpace);
                result = result.Replace(upper, upper_target);
            }
            return result;
        }
    }
}
