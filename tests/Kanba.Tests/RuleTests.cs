/*
 * Checks the shared text helpers that plug-in parsing depends on: pulling a number out of a URL,
 * stripping HTML tags, reading regex captures and looking up an IP's location. Each test calls the
 * helper directly, so no plug-in or network state is involved.
 */
using Dalledor.Soft.KanbaLib;
using Xunit;

namespace Kanba.Tests
{
    /// <summary>
    /// The helpers every plug-in's parsing rests on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void GetIntByStrTakesTheFirstRunOfDigits()
        {
            // Only the first run of digits counts: the kz value 612784553 is returned and the
            // later 30 is ignored. Text with no digits gives 0.
            Assert.Equal(612784553, HTMLUtility.Instance.GetIntByStr("/f?kz=612784553&pn=30"));
            Assert.Equal(0, HTMLUtility.Instance.GetIntByStr("楼主"));
        }

        [Fact]
        public void FilterHTMLTagsKeepsLineBreaksAndDecodesEntities()
        {
            // The surrounding whitespace and the newline are trimmed. BR is matched in upper case
            // and becomes CRLF, other tags are dropped and &amp; decodes to &.
            Assert.Equal("甲\r\n乙 & 丙", HTMLUtility.Instance.filterHTMLTags("  <p>甲<BR/>乙 <b>&amp;</b> 丙</p>\n"));
        }

        [Fact]
        public void RegexFuncGivesEmptyTextWhenNothingMatches()
        {
            Assert.Equal("4", RegexFunc.GetMatch("readSub_123_4_0.html", @"readSub_123_(\d{1,9})_0.html"));
            // A failed match gives string.Empty, not null, so callers can compare without a null
            // check.
            Assert.Equal(string.Empty, RegexFunc.GetMatch("readQues_123_0_0.html", @"readSub_(\d{1,9})_0_0.html"));
            Assert.Equal("2009-1-2 3:04:05", RegexFunc.GetRegexValue("发帖时间:2009-1-2 3:04:05", @"发帖时间:(?<t>[\d\- :]+)", "t"));
            Assert.Equal(string.Empty, RegexFunc.GetRegexValue("无", @"发帖时间:(?<t>.+)", "t"));
        }

        [Fact]
        public void IPSearchReadsStarsAsZeroAndIncludesRangeEnds()
        {
            // Star octets read as 0, so 61.135.*.* is looked up as 61.135.0.0.
            Assert.Equal("北京市 联通", IPSearch.GetIPLocal("61.135.*.*"));
            Assert.Equal("广东省深圳市 电信", IPSearch.GetIPLocal("61.144.255.255"));
            Assert.Equal(string.Empty, IPSearch.GetIPLocal("61.145.0.*"));
        }
    }
}
