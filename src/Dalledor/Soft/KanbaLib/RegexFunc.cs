/*
 * Thin wrappers over Regex.Match that return one captured group's text, or an empty string when
 * the pattern does not match.
 */
using System.Text.RegularExpressions;

namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 正则表达式取值
    /// </summary>
    public static class RegexFunc
    {
        /// <summary>
        /// 取第一组匹配的值，不匹配时为空字符串
        /// </summary>
        public static string GetMatch(string input, string pattern)
        {
            Match m = Regex.Match(input, pattern);
            if (!m.Success) return string.Empty;
            // Group 1, not the whole match, so the pattern needs a capture group, as in @"(\d+)".
            return m.Groups[1].Value;
        }

        /// <summary>
        /// 取命名组的值，不匹配时为空字符串
        /// </summary>
        public static string GetRegexValue(string input, string pattern, string groupName)
        {
            Match m = Regex.Match(input, pattern);
            if (!m.Success) return string.Empty;
            // Same as GetMatch, except the group is picked by name.
            return m.Groups[groupName].Value;
        }
    }
}
