// 天涯论坛 pages of the forum stand-in: board lists (/publicforum/articleslist/{page}/{code}.shtml)
// and topic pages (/publicforum/content/{code}/{page}/{id}.shtml), shaped to what TianYaViewer
// reads: page 1 holds the original post and 201 replies, later pages 201 replies each.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ForumServer
{
    public static class TianYaPages
    {
        private const string SITE = "http://www.tianya.cn";
        private const int LIST_SIZE = 4;
        private const int FIRST_PAGE_SIZE = 202;
        private const int PAGE_SIZE = 201;

        public static string Render(ForumData data, Uri uri)
        {
            Match m = Regex.Match(uri.AbsolutePath, @"^/publicforum/articleslist/(\d+)/(\w+)\.shtml$");
            if (m.Success)
            {
                Board board = data.TianYa.Find(p => p.Code == m.Groups[2].Value);
                if (board == null) return null;
                return listPage(board, int.Parse(m.Groups[1].Value));
            }

            m = Regex.Match(uri.AbsolutePath, @"^/publicforum/content/(\w+)/(\d+)/(\d+)\.shtml$");
            if (m.Success)
            {
                Board board = data.TianYa.Find(p => p.Code == m.Groups[1].Value);
                if (board == null) return null;
                ForumTopic topic = board.Topics.Find(p => p.Id == int.Parse(m.Groups[3].Value));
                if (topic == null) return null;
                return topicPage(board, topic, int.Parse(m.Groups[2].Value));
            }
            return null;
        }

        private static string listUrl(Board board, int page)
        {
            return string.Format("{0}/publicforum/articleslist/{1}/{2}.shtml", SITE, page, board.Code);
        }

        private static string topicUrl(Board board, ForumTopic topic, int page)
        {
            return string.Format("{0}/publicforum/content/{1}/{2}/{3}.shtml", SITE, board.Code, page, topic.Id);
        }

        /// <summary>
        /// 帖子列表，page 从 0 起
        /// </summary>
        private static string listPage(Board board, int page)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<html><head><meta charset=\"utf-8\"><title>{0}_天涯社区</title></head><body>\n", board.Name);
            sb.Append("<table width=\"640\"><tr><td>标题</td><td>作者</td><td>点击</td><td>回复</td><td>回复时间</td></tr></table>\n");
            for (int i = page * LIST_SIZE; i < (page + 1) * LIST_SIZE && i < board.Topics.Count; i++)
            {
                ForumTopic topic = board.Topics[i];
                List<Post> posts = topic.AllPosts();
                // 每个帖子一个表格，六列
                sb.AppendFormat("<table width=\"640\"><tr><td>·</td><td><a href=\"{0}\">{1}</a></td><td>{2}</td><td>{3}</td><td>{4}</td><td>{5:yyyy-MM-dd HH:mm}</td></tr></table>\n",
                    topicUrl(board, topic, 1), topic.Title, posts[0].Author, topic.Clicks, posts.Count - 1, posts[posts.Count - 1].Time);
            }

            sb.AppendFormat("<table width=\"640\"><tr><td><a href=\"{0}\">首页</a>", listUrl(board, 0));
            if ((page + 1) * LIST_SIZE < board.Topics.Count)
            {
                sb.AppendFormat(" <a href=\"{0}\">下一页</a>", listUrl(board, page + 1));
            }
            // The sort link points at the first list page again, so it gives the same order, not a
            // list sorted another way as on the real site.
            sb.AppendFormat("</td><td><a href=\"{0}\">按论题提交日期排列</a></td></tr></table>\n", listUrl(board, 0));
            sb.Append("</body></html>");
            return sb.ToString();
        }

        private static string replyTable(Post post)
        {
            return string.Format("<table width=\"100%\"><tr><td>·</td><td><font><center>作者：<a href=\"/browse/{0}\">{0}</a>　回复日期：{1:yyyy-MM-dd}　{1:HH:mm:ss}</center></font></td></tr></table>\n",
                post.Author, post.Time);
        }

        /// <summary>
        /// 帖子内容，page 从 1 起
        /// </summary>
        private static string topicPage(Board board, ForumTopic topic, int page)
        {
            List<Post> posts = topic.AllPosts();
            int pageCount = posts.Count <= FIRST_PAGE_SIZE ? 1 : 2 + (posts.Count - FIRST_PAGE_SIZE - 1) / PAGE_SIZE;
            if (page < 1 || page > pageCount) return null;
            int start = page == 1 ? 0 : FIRST_PAGE_SIZE + (page - 2) * PAGE_SIZE;
            int end = Math.Min(posts.Count, page == 1 ? FIRST_PAGE_SIZE : start + PAGE_SIZE);

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<html><head><meta charset=\"utf-8\"><title>{0}_{1}_天涯社区</title></head><body>\n", topic.Title, board.Name);

            // 分页：当前页写作 &nbsp;页码&nbsp;
            sb.AppendFormat("<table><tr><td id=\"pageDivTop\"><a href=\"{0}\"><font>首页</font></a> ", topicUrl(board, topic, 1));
            for (int p = 1; p <= pageCount; p++)
            {
                if (p == page) sb.AppendFormat("&nbsp;{0}&nbsp;", p);
                else sb.AppendFormat("<a href=\"{0}\">{1}</a>", topicUrl(board, topic, p), p);
            }
            if (page < pageCount) sb.AppendFormat(" <a href=\"{0}\"><font>下一页</font></a>", topicUrl(board, topic, page + 1));
            sb.AppendFormat(" <a href=\"{0}\"><font>末页</font></a></td></tr></table>\n", topicUrl(board, topic, pageCount));

            if (page == 1)
            {
                sb.AppendFormat("<table id=\"firstAuthor\"><tr><td>{0}</td><td><font><a href=\"/browse/{1}\">{1}</a></font> 提交日期：{2:yyyy-MM-dd HH:mm:ss}</td></tr></table>\n",
                    topic.Title, posts[0].Author, posts[0].Time);
                sb.AppendFormat("<div id=\"pContentDiv\"><div class=\"post\">{0}\n", posts[0].Text);
                sb.Append("<table class=\"tools\"><tr><td>回复此帖</td></tr></table>\n");
            }
            else
            {
                // 后面各页的第一个回复没有作者表格，作者信息在内容区之外
                sb.AppendFormat("<div class=\"firstReply\">作者：{0}　回复日期：{1:yyyy-MM-dd HH:mm:ss}</div>\n", posts[start].Author, posts[start].Time);
                sb.AppendFormat("<div id=\"pContentDiv\"><div class=\"post\">{0}\n", posts[start].Text);
            }
            for (int i = start + 1; i < end; i++)
            {
                sb.Append(replyTable(posts[i]));
                sb.AppendFormat("{0}\n", posts[i].Text);
            }
            sb.Append("</div></div>\n</body></html>");
            return sb.ToString();
        }
    }
}
