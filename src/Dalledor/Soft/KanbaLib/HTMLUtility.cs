/*
 * Singleton helper for fetching web pages as text and for simple text clean-up. Pages are read
 * synchronously, so callers such as plugin search code should run it off the UI thread.
 * GetIntByStr and filterHTMLTags turn scraped fragments into numbers and plain text for display.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 网页读取与HTML处理
    /// </summary>
    public class HTMLUtility
    {
        /// <summary>
        /// Created once in the static initializer; the private constructor makes Instance the only
        /// way to reach it.
        /// </summary>
        private static HTMLUtility _instance = new HTMLUtility();

        public static HTMLUtility Instance
        {
            get { return _instance; }
        }

        private HTMLUtility()
        {
        }

        #region 读取网页
        /// <summary>
        /// 创建请求，使用系统的代理设置
        /// </summary>
        public HttpWebRequest CreateWebRequest(string url)
        {
            return (HttpWebRequest)WebRequest.Create(url);
        }

        public string GetSyncHTML(HttpWebRequest request)
        {
            // Encoding.Default is the platform's default encoding, so pages in any other charset
            // need the overload that takes an encoding.
            return GetSyncHTML(request, Encoding.Default);
        }

        public string GetSyncHTML(HttpWebRequest request, Encoding encoding)
        {
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd();
            }
        }

        public string GetWebContent(string url)
        {
            return GetWebContent(url, Encoding.Default);
        }

        public string GetWebContent(string url, Encoding encoding)
        {
            return GetSyncHTML(CreateWebRequest(url), encoding);
        }
        #endregion

        #region 文本处理
        /// <summary>
        /// 取字符串中第一组数字，没有时为 0
        /// </summary>
        public int GetIntByStr(string s)
        {
            // Takes the first run of digits: "abc123def45" gives "123", which parses to 123. No
            // digits gives 0, and a run too large for int makes int.Parse throw.
            string digits = RegexFunc.GetMatch(s, @"(\d+)");
            if (digits.Length == 0) return 0;
            return int.Parse(digits);
        }

        /// <summary>
        /// 去掉HTML标记，&lt;br&gt; 换行，解码实体
        /// </summary>
        public string filterHTMLTags(string html)
        {
            // <br> is turned into a line break before all tags are stripped, or it would vanish
            // with them. Entities are decoded last so that "&lt;b&gt;" stays as visible text. For
            // example, "a<br/>b<i>c</i>&amp;" becomes "a\r\nbc&".
            string text = Regex.Replace(html, @"<br\s*/?>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }
        #endregion
    }
}
