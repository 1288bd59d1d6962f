// 百度贴吧 pages of the forum stand-in: board lists (/f?kw=) in the tbl or tbList layout and
// topic pages (/f?kz=), shaped to what BaiduTiebaViewer reads.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;

namespace ForumServer
{
    public static class BaiduPages
    {
        private const int LIST_SIZE = 5;
        private const int TOPIC_SIZE = 10;

        public static string Render(ForumData data, Uri uri)
        {
            // Only /f is answered, so the site's home page and every other path on this host get
            // null and a 404 from this stub, while the real site serves them.
            if (uri.AbsolutePath != "/f") return null;
            NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
            int pn = 0;
            if (query["pn"] != null) pn = int.Parse(query["pn"]);

            if (query["kz"] != null)
            {
                int id = int.Parse(query["kz"]);
                foreach (Board board in data.Baidu)
                {
                    ForumTopic topic = board.Topics.Find(p => p.Id == id);
                    if (topic != null) return topicPage(topic, pn);
                }
                return null;
            }
            if (query["kw"] != null)
            {
                Board board = data.Baidu.Find(p => p.Name == query["kw"]);
                if (board == null) return null;
                return listPage(board, pn);
            }
            return null;
        }

        /// <summary>
        /// 分页链接，地址为站内相对地址
        /// </summary>
        private static string pagingLinks(string baseUrl, int pn, int size, int count)
        {
            int last = count == 0 ? 0 : (count - 1) / size * size;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<a href=\"{0}&pn=0\"><font>首页</font></a> ", baseUrl);
            if (pn > 0) sb.AppendFormat("<a href=\"{0}&pn={1}\"><font>上一页</font></a> ", baseUrl, pn - size);
            sb.AppendFormat("第{0}页 ", pn / size + 1);
            if (pn < last)
            {
                sb.AppendFormat("<a href=\"{0}&pn={1}\"><font>下一页</font></a> ", baseUrl, pn + size);
                sb.AppendFormat("<a href=\"{0}&pn={1}\"><font>尾页</font></a>", baseUrl, last);
            }
            return sb.ToString();
        }

        private static string listPage(Board board, int pn)
        {
            string kw = HttpUtility.UrlEncode(board.Name);
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<html><head><meta charset=\"utf-8\"><title>{0}吧_百度贴吧</title></head><body>\n", board.Name);

            StringBuilder rows = new StringBuilder();
            for (int i = pn; i < pn + LIST_SIZE && i < board.Topics.Count; i++)
            {
                ForumTopic topic = board.Topics[i];
                List<Post> posts = topic.AllPosts();
                Post last = posts[posts.Count - 1];
                // 表格式布局的每行以 <script> 开头，其中是序号
                rows.Append("<tr>");
                if (board.Layout == "tbl") rows.AppendFormat("<script>row({0})</script>", i + 1);
                rows.AppendFormat("<td>{0}</td><td>{1}</td><td><a href=\"/f?kz={2}\" target=\"_blank\">{3}</a></td>",
                    topic.Clicks, posts.Count - 1, topic.Id, topic.Title);
                if (board.Layout == "tbl") rows.AppendFormat("<td><a href=\"/i?un={0}\">{0}</a></td>", posts[0].Author);
                else rows.AppendFormat("<td>{0}</td>", posts[0].Author);
                rows.AppendFormat("<td>{0:MM-dd} {1}</td></tr>\n", last.Time, last.Author);
            }

            if (board.Layout == "tbl")
            {
                sb.Append("<table id=\"tbl\"><tr><script>row(0)</script><th>点击</th><th>回复</th><th>标题</th><th>作者</th><th>最后回复</th></tr>\n");
                sb.Append(rows).Append("</table>\n");
            }
            else
            {
                sb.Append("<table id=\"tbList\"><thead><tr><th>点击</th><th>回复</th><th>标题</th><th>作者</th><th>最后回复</th></tr></thead>\n<tbody>");
                sb.Append(rows).Append("</tbody></table>\n");
            }

            if (board.Topics.Count > 0)
            {
                sb.AppendFormat("<div class=\"pg\">{0}</div>\n", pagingLinks("/f?kw=" + kw, pn, LIST_SIZE, board.Topics.Count));
            }
            sb.Append("</body></html>");
            return sb.ToString();
        }

        private static string topicPage(ForumTopic topic, int pn)
        {
            List<Post> posts = topic.AllPosts();
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<html><head><meta charset=\"utf-8\"><title>{0}_百度贴吧</title></head><body>\n", topic.Title);
            sb.AppendFormat("<table width=\"72%\"><tr><td class=\"pg\">{0}</td></tr></table>\n",
                pagingLinks("/f?kz=" + topic.Id, pn, TOPIC_SIZE, posts.Count));

            for (int i = pn; i < pn + TOPIC_SIZE && i < posts.Count; i++)
            {
                Post post = posts[i];
                sb.AppendFormat("<table bgcolor=\"#FFFFFF\" width=\"100%\"><tr><td class=\"gray\">{0}楼</td><td><font color=\"#0000cc\">{1}{2}</font></td></tr>\n",
                    i + 1, i == 0 ? "" : "回复：", topic.Title);
                sb.Append("<tr><td>");
                // 匿名发帖人显示为部分IP
                if (post.Author.Contains("*")) sb.AppendFormat("<div class=\"uau anonym\">{0}</div>", post.Author);
                else sb.AppendFormat("<div class=\"uname\">作者：<a href=\"/i?un={0}\">{0}</a></div>", post.Author);
                sb.AppendFormat("<div class=\"uau\"><span>{0:yyyy-MM-dd HH:mm}</span></div></td>\n", post.Time);
                sb.AppendFormat("<td><table class=\"wr\"><tr><td><cc>{0}</cc></td></tr>", post.Text);
                if (post.Image != null) sb.AppendFormat("<tr><td class=\"p14\"><img src=\"{0}\"></td></tr>", post.Image);
                sb.Append("</table></td></tr></table>\n");
            }
            sb.Append("</body></html>");
            return sb.ToString();
        }
    }
}
