// 猫扑 pages of the forum stand-in: the 大杂烩 list (/static/listSubLeft_0_0.html), topic pages
// (/topic/{kind}_{id}_{page}_0.html, ?lz=1 for the original poster only) and the paging scripts
// (/topic/{kind}_{id}_{page}.js), shaped to what MOPViewer reads.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ForumServer
{
    public static class MopPages
    {
        private const string SITE = "http://dzh.mop.com";
        private const int PAGE_SIZE = 10;

        public static string Render(ForumData data, Uri uri)
        {
            if (uri.AbsolutePath == "/static/listSubLeft_0_0.html") return listPage(data.Mop[0]);

            Match m = Regex.Match(uri.AbsolutePath, @"^/topic/(readSub|readQues|readNewbie)_(\d+)_(\d+)(_0\.html|\.js)$");
            if (!m.Success) return null;
            ForumTopic topic = data.Mop[0].Topics.Find(p => p.Kind == m.Groups[1].Value && p.Id == int.Parse(m.Groups[2].Value));
            if (topic == null) return null;

            int page = int.Parse(m.Groups[3].Value);
            if (m.Groups[4].Value == ".js") return pagingScript(topic, page);
            return topicPage(topic, page, uri.Query == "?lz=1");
        }

        private static string topicUrl(ForumTopic topic, int page)
        {
            return string.Format("{0}/topic/{1}_{2}_{3}_0.html", SITE, topic.Kind, topic.Id, page);
        }

        private static string listPage(Board board)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<html><head><meta charset=\"utf-8\"><title>{0}</title><base target='right'></head><body>\n", board.Name);
            // This home link gets a 404 here, as Render answers only the list, topic and script
            // paths, whereas the real site serves a home page.
            sb.AppendFormat("<a href=\"{0}/\">猫扑首页</a>\n<ul>\n", SITE);
            foreach (ForumTopic topic in board.Topics)
            {
                List<Post> posts = topic.AllPosts();
                sb.AppendFormat("<li><a href=\"{0}\">{1}<span title=\"{2:yyyy-MM-dd HH:mm:ss}\">({3})</span></a></li>\n",
                    topicUrl(topic, 0), topic.Title, posts[posts.Count - 1].Time, posts.Count - 1);
            }
            sb.Append("</ul></body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// 分页脚本：document.write 写出分页链接
        /// </summary>
        private static string pagingScript(ForumTopic topic, int page)
        {
            int last = lastPage(topic.AllPosts());
            StringBuilder sb = new StringBuilder();
            if (page > 0) sb.AppendFormat("<a href='{0}'>［上一页］</a> ", topicUrl(topic, page - 1));
            if (page < last)
            {
                sb.AppendFormat("<a href='{0}'>［下一页］</a> ", topicUrl(topic, page + 1));
                sb.AppendFormat("<a href='{0}'>［尾页］</a> ", topicUrl(topic, last));
            }
            sb.AppendFormat("<a href='{0}?lz=1'>［只看楼主］</a>", topicUrl(topic, 0));
            return "document.write(\"" + sb.ToString() + "\");";
        }

        /// <summary>
        /// 最后一页的页码，页码从 0 起
        /// </summary>
        private static int lastPage(List<Post> posts)
        {
            return (posts.Count - 2) / PAGE_SIZE;
        }

        private static string authorLink(string author)
        {
            return string.Format("<a href=\"{0}/user/{1}\" onmouseover=\"tip('查看他的资料')\">{1}</a>", SITE, author);
        }

        /// <summary>
        /// 帖子内容，每页都有主题帖；只看楼主时是楼主的全部回复
        /// </summary>
        private static string topicPage(ForumTopic topic, int page, bool lz)
        {
            List<Post> posts = topic.AllPosts();
            if (page > lastPage(posts)) return null;
            List<Post> replies = posts.GetRange(1, posts.Count - 1);
            if (lz) replies = replies.FindAll(p => p.Author == posts[0].Author);
            else replies = replies.GetRange(page * PAGE_SIZE, Math.Min(PAGE_SIZE, replies.Count - page * PAGE_SIZE));

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<html><head><meta charset=\"utf-8\"><title>{0}_猫扑大杂烩</title></head><body>\n<h1>{0}</h1>\n", topic.Title);
            sb.AppendFormat("<div>{0} <em>发帖时间:{1:yyyy-MM-dd HH:mm:ss}</em></div>\n", authorLink(posts[0].Author), posts[0].Time);
            sb.AppendFormat("<span id=\"span_Body\">{0}</span>\n", posts[0].Text);
            for (int i = 0; i < replies.Count; i++)
            {
                sb.AppendFormat("<p id=\"id_topicreply{0}\">{1} <font title=\"{2:yyyy-MM-dd HH:mm:ss}\">{3}</font></p>\n",
                    i + 1, authorLink(replies[i].Author), replies[i].Time, replies[i].Text);
            }
            sb.Append("</body></html>");
            return sb.ToString();
        }
    }
}
