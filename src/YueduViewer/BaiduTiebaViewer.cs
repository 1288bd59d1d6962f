/*
 * Loads topic lists and topic pages from the forum site, parses the HTML with HtmlAgilityPack and
 * hands each parsed topic or post to the base helper's loading callbacks. SearchTopic and
 * ViewTopicDetail each fetch the URL held in the page state's CurrentPage, or seed CurrentPage and
 * FirstPage from the theme or topic URL on the first call. Both refresh the paging links before
 * parsing rows. They check the BackgroundWorker for cancellation before each item is dispatched,
 * and report completion only when the run was not cancelled. With ViewLZ set, ViewTopicDetail
 * walks the next-page links recursively, pausing two seconds before each one.
 */
using System;
using Dalledor.Soft.KanbaLib;
using System.Windows.Controls;
using HtmlAgilityPack;
using System.Web;
using System.ComponentModel;

namespace YueduViewer
{
    /// <summary>
    /// 百度贴吧内容加载处理类
    /// </summary>
    public class BaiduTiebaViewer : BaseViewHelper
    {
        /// <summary>
        /// One name serves as the base helper name, the viewer name and the forum name.
        /// </summary>
        protected const string FORUM_NAME = "百度贴吧";

        /// <summary>
        /// 构造函数
        /// </summary>
        public BaiduTiebaViewer()
            : base(FORUM_NAME)
        {
        }

        /// <summary>
        /// 帖子内容加载处理
        /// </summary>
        public override void Load()
        {
            base.Load();

            // Defaults are filled in only when no Forum is assigned yet, so an existing Forum
            // keeps its values.
            if (Forum == null)
            {
                Forum = new Forum();
                Forum.ViewerName = FORUM_NAME;
                Forum.ForumName = FORUM_NAME;
                Forum.ForumUrl = @"http://tieba.baidu.com";
            }

            AuthorInfo.Name = "Dalledor";
            AuthorInfo.Url = "http://www.viewer-author.example";
            AuthorInfo.Memo = "viewer-author.example";

            // The input control gets this helper so that user input can start searches on it.
            SetInputControl(new InputControl(this));
        }

        /// <summary>
        /// 帖子加载事件处理
        /// </summary>
        /// <param name="topic"></param>
        private void OnLoadingTopic(Topic topic)
        {
            // The topic URL is built from the numeric ID before base handling. ViewTopicDetail
            // later seeds the first page from TopicURL.
            topic.TopicURL = string.Format(@"http://tieba.baidu.com/f?kz={0}", topic.ID);
            base.OnLoadingTopic(topic);
        }

        /// <summary>
        /// 搜索帖子列表
        /// </summary>
        public override void SearchTopic(Theme theme, bool autoRefresh, BackgroundWorker b, DoWorkEventArgs e)
        {
            string html = string.Empty;
            HtmlDocument hd = null;
            HtmlNode pagenode = null;
            HtmlNodeCollection nodes = null;
            try
            {
                // On the first call CurrentPage has no URL, so both CurrentPage and FirstPage take
                // the theme URL. Later calls fetch whatever page the caller moved CurrentPage to.
                if (String.IsNullOrEmpty(theme.PageInfo.CurrentPage.PageUrl))
                {
                    theme.PageInfo.CurrentPage.PageUrl = theme.PageInfo.FirstPage.PageUrl = theme.Url;
                }
                html = HTMLUtility.Instance.GetSyncHTML(HTMLUtility.Instance.CreateWebRequest(theme.PageInfo.CurrentPage.PageUrl));
            }
            catch (Exception ex)
            {
                throw ex;
            }

            hd = new HtmlDocument();
            hd.LoadHtml(html);
            // Paging links are refreshed only when the pager div exists. Without it, the previous,
            // next and last entries keep their old values.
            pagenode = hd.DocumentNode.SelectSingleNode("//div[@class='pg']");
            if (pagenode != null)
            {
                setPagingInfo(pagenode, theme.PageInfo);
            }

            // Two list layouts are handled. If the 'tbl' table is missing or empty, rows are read
            // from 'tbList'. Otherwise the 'tbl' markup is treated as script-separated rows in the
            // else branch.
            pagenode = hd.DocumentNode.SelectSingleNode("//table[@id='tbl']");
            if (pagenode == null || string.IsNullOrEmpty(pagenode.InnerHtml))
            {
                pagenode = hd.DocumentNode.SelectSingleNode("//table[@id='tbList']");
                // A missing table, empty markup or zero tbody rows all mean the list has no
                // topics, and an exception is thrown to the caller.
                if (pagenode == null || string.IsNullOrEmpty(pagenode.InnerHtml) || pagenode.SelectNodes("tbody/tr") == null || pagenode.SelectNodes("tbody/tr").Count < 1)
                {
                    throw new Exception("没有发布的帖子");
                }
                nodes = pagenode.SelectNodes("tbody/tr");

                for (int r = 0; r < nodes.Count; r++)
                {
                    HtmlNode dr = nodes[r];
                    Topic top = new Topic();
                    // In this layout the floor number is simply the 1-based row position.
                    top.FloorNo = r + 1;
                    top.ClickCount = int.Parse(dr.SelectNodes("td")[0].InnerText);
                    top.ReplyCount = int.Parse(dr.SelectNodes("td")[1].InnerText);
                    // The ID is the number GetIntByStr pulls out of the third cell's link href. A
                    // row without that link throws and aborts the whole list, because this branch
                    // has no per-row catch.
                    top.ID = HTMLUtility.Instance.GetIntByStr(dr.SelectSingleNode("td[3]/a").GetAttributeValue("href", string.Empty));
                    top.Title = HTMLUtility.Instance.filterHTMLTags(dr.SelectNodes("td")[2].InnerText);
                    top.Author = dr.SelectNodes("td")[3].InnerText;

                    // The fifth cell holds time and last author separated by spaces. For example,
                    // "12:30 someone" gives LastReplyTime "12:30" and LastAuthor "someone". With a
                    // single token, the time is set, the second index throws, the error is
                    // swallowed and LastAuthor stays unset.
                    try
                    {
                        string lasttime = HTMLUtility.Instance.filterHTMLTags(dr.SelectNodes("td")[4].InnerText);
                        if(!string.IsNullOrEmpty(lasttime))
                        {
                            top.LastReplyTime = lasttime.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries)[0];
                            top.LastAuthor = lasttime.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries)[1];
                        }
                    }
                    catch
                    {
                    }

                    top.Theme = theme;

                    // Cancelling returns before this topic is dispatched, and it also skips the
                    // completion message and event.
                    if (b.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    OnLoadingTopic(top);
                }//end loop

                // Auto-refresh runs load topics silently, without the completion message or
                // OnSearchTopicCompleted.
                if (!autoRefresh)
                {
                    SendMessage("读取完毕!");
                    OnSearchTopicCompleted(null);
                }
            }
            else
            {
                // The table markup is split on each script tag. Each piece after the split is one
                // row's markup that starts with script text.
                string script = pagenode.InnerHtml;
                string[] scs = script.Split(new string[] { "<script>" }, StringSplitOptions.RemoveEmptyEntries);

                // One piece or none means no rows followed a script tag. Exactly two pieces pass
                // this check but leave the loop below empty, since it starts at index 2.
                if (scs.Length <= 1)
                {
                    throw new Exception("此吧没有发布的帖子");
                }

                // The first two pieces are skipped, so rows are read from the third piece on.
                for (int i = 2; i < scs.Length; i++)
                {
                    HtmlDocument d = new HtmlDocument();
                    try
                    {
                        Topic top = new Topic();
                        // Each piece is re-wrapped as a table row with its script tag restored, so
                        // XPath can address its script and td children.
                        d.LoadHtml(string.Format("<tr><script>{0}</tr>", scs[i]));
                        HtmlNode dr = d.DocumentNode.SelectSingleNode("//tr");

                        // The floor number is the number found in the row's script text. Pieces
                        // that yield less than 1 are skipped as non-topic rows.
                        top.FloorNo = HTMLUtility.Instance.GetIntByStr(dr.SelectSingleNode("script").InnerText);

                        if (top.FloorNo < 1)
                            continue;

                        top.ClickCount = int.Parse(dr.SelectNodes("td")[0].InnerText);
                        top.ReplyCount = int.Parse(dr.SelectNodes("td")[1].InnerText);
                        top.ID = HTMLUtility.Instance.GetIntByStr(dr.SelectSingleNode("td[3]/a").GetAttributeValue("href", string.Empty));
                        top.Title = HTMLUtility.Instance.filterHTMLTags(dr.SelectNodes("td")[2].InnerText);
                        top.Author = HTMLUtility.Instance.filterHTMLTags(dr.SelectNodes("td")[3].InnerText);

                        try
                        {
                            string lasttime = HTMLUtility.Instance.filterHTMLTags(dr.SelectNodes("td")[4].InnerText);
                            if (!string.IsNullOrEmpty(lasttime))
                            {
                                // Here the split keeps empty entries, so two spaces in a row give
                                // an empty LastAuthor. For example, "a  b" splits into "a", "" and
                                // "b".
                                top.LastReplyTime = lasttime.Split(' ')[0];
                                top.LastAuthor = lasttime.Split(' ')[1];
                            }
                        }
                        catch
                        {
                        }

                        top.Theme = theme;

                        if (b.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        // Any parsing error in this piece is swallowed by the surrounding catch,
                        // and the loop moves to the next piece.
                        OnLoadingTopic(top);
                    }
                    catch
                    {
                    }
                }//end loop

                if (!autoRefresh)
                {
                    SendMessage("读取完毕!");
                    OnSearchTopicCompleted(null);
                }
            }
        }

        /// <summary>
        /// 帖子详细内容搜索
        /// </summary>
        public override void ViewTopicDetail(Topic topic, BackgroundWorker b, DoWorkEventArgs e)
        {
            string html = string.Empty;
            try
            {
                // The first call seeds CurrentPage and FirstPage from the topic URL. Recursive
                // ViewLZ calls arrive with CurrentPage already set to the next page.
                if (string.IsNullOrEmpty(topic.Page.CurrentPage.PageUrl))
                {
                    topic.Page.CurrentPage.PageUrl = topic.Page.FirstPage.PageUrl = topic.TopicURL;
                }
                html = HTMLUtility.Instance.GetWebContent(topic.Page.CurrentPage.PageUrl);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            HtmlDocument hd = new HtmlDocument();
            hd.LoadHtml(html);
            // The pager table is identified by its width and a cell with class 'pg'.
            HtmlNode pagenode = hd.DocumentNode.SelectSingleNode("//table[@width='72%' and tr/td/@class='pg']");
            if (pagenode != null)
            {
                setTopicPagingInfo(topic, pagenode);
            }

            // Each post sits in its own white-background table. A page with none ends the method
            // without a completion event.
            HtmlNodeCollection nodes = hd.DocumentNode.SelectNodes("//table[@bgcolor='#FFFFFF']");

            if (nodes == null || nodes.Count < 1)
            {
                return;
            }

            for (int r = 0; r < nodes.Count; r++)
            {
                HtmlDocument d = new HtmlDocument();

                // Each post is loaded into its own document, so the '//' queries below search only
                // this post and not the whole page.
                d.LoadHtml(nodes[r].OuterHtml);

                try
                {
                    HtmlNode sr = d.DocumentNode;
                    Topic _topic = new Topic();
                    _topic.ID = topic.ID;
                    _topic.FloorNo = HTMLUtility.Instance.GetIntByStr(sr.SelectSingleNode("//td[@class='gray']").InnerText);

                    // Posts whose gray cell yields no positive floor number are skipped.
                    if (_topic.FloorNo < 1)
                        continue;
                    _topic.Title = HTMLUtility.Instance.filterHTMLTags(sr.SelectSingleNode("//font[@color='#0000cc']").InnerText);
                    _topic.Content = HTMLUtility.Instance.filterHTMLTags(sr.SelectSingleNode("//tr/td/table[@class='wr']/tr/td/cc").InnerHtml);

                    pagenode = sr.SelectSingleNode("//tr/td[@class='p14']/img");
                    _topic.MediaURL = string.Empty;
                    if (pagenode != null)
                    {
                        _topic.MediaURL = pagenode.GetAttributeValue("src", "");
                    }

                    // The author label prefix is removed and the rest is trimmed. Both named-user
                    // and anonymous author divs are accepted.
                    _topic.Author = HTMLUtility.Instance.filterHTMLTags(sr.SelectSingleNode("//tr/td/div[@class='uname' or @class='uau anonym']").InnerText.Replace("作者：", "")).Trim();

                    // An author with exactly four dot-separated parts is looked up as an address
                    // through IPSearch.
                    if (_topic.Author.Split('.').Length == 4)
                    //匿名信息
                    {
                        _topic.IPLocal = IPSearch.GetIPLocal(_topic.Author);
                    }

                    pagenode = sr.SelectSingleNode("//tr/td/div[@class='uau']/span");
                    if (pagenode != null)
                        _topic.PublishTime = DateTime.Parse(pagenode.InnerText);

                    // The first floor's time is copied to the parent topic, which has no publish
                    // time of its own.
                    if (_topic.FloorNo == 1)
                        topic.PublishTime = _topic.PublishTime;

                    if (b.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // In only-OP mode, posts are dispatched only when the author text equals the
                    // topic's author exactly.
                    if (topic.ViewLZ)
                    {
                        if (!_topic.Author.Equals(topic.Author))
                            continue;
                    }

                    if (b.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    // Any missing node in this post throws, and the catch below skips the post
                    // silently.
                    OnLoadingReplyTopic(_topic);
                }
                catch
                {
                }
            }//end loop

            //如果“只看楼主”
            if (topic.ViewLZ && topic.Page.NextPage != null)
            {
                // Each further page is fetched after a two-second pause by moving CurrentPage to
                // NextPage and recursing. Recursion stops once setTopicPagingInfo finds no next
                // link and sets NextPage to null.
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2));
                topic.Page.CurrentPage = topic.Page.NextPage;
                // 最后一页读完时才报告完成，取消时不报告
                ViewTopicDetail(topic, b, e);
                return;
            }

            // This point is reached only on the last page, or directly when ViewLZ is off.
            SendMessage("读取完毕!");
            OnLoadTopicCompleted(topic);
        }

        /// <summary>
        /// 设置帖子详细内容分页信息
        /// </summary>       
        private static void setTopicPagingInfo(Topic topic, HtmlNode _node)
        {
            // Each paging entry is rebuilt from the link whose font text is the matching label,
            // with the relative href prefixed by the site root. A missing link sets the entry to
            // null.
            HtmlNode pagenode = _node.SelectSingleNode("//tr/td/a[font/text() ='上一页']");
            if (pagenode != null)
            {
                topic.Page.PreviousPage = new PagingInfo();
                topic.Page.PreviousPage.PageUrl = string.Format(@"http://tieba.baidu.com{0}", pagenode.GetAttributeValue("href", ""));
            }
            else
                topic.Page.PreviousPage = null;

            pagenode = _node.SelectSingleNode("//tr/td/a[font/text() ='下一页']");
            if (pagenode != null)
            {
                topic.Page.NextPage = new PagingInfo();
                topic.Page.NextPage.PageUrl = string.Format(@"http://tieba.baidu.com{0}", pagenode.GetAttributeValue("href", ""));
            }
            else
                topic.Page.NextPage = null;

            pagenode = _node.SelectSingleNode("//tr/td/a[font/text() ='尾页']");
            if (pagenode != null)
            {
                topic.Page.LastPage = new PagingInfo();
                topic.Page.LastPage.PageUrl = string.Format(@"http://tieba.baidu.com{0}", pagenode.GetAttributeValue("href", ""));

            }
            else
                topic.Page.LastPage = null;

        }

        /// <summary>
        /// 设置列表分页信息
        /// </summary>
        private static void setPagingInfo(HtmlNode _node, PagingEntity pi)
        {
            // This is the list-page counterpart of setTopicPagingInfo. It rebuilds the previous,
            // next and last entries on the theme's PagingEntity the same way and nulls any entry
            // whose link is absent.
            HtmlNode pagenode = _node.SelectSingleNode("//a[font/text() ='上一页']");
            if (pagenode != null)
            {
                pi.PreviousPage = new PagingInfo();
                pi.PreviousPage.PageUrl = string.Format(@"http://tieba.baidu.com{0}", pagenode.GetAttributeValue("href", ""));
            }
            else
                pi.PreviousPage = null;

            pagenode = _node.SelectSingleNode("//a[font/text() ='下一页']");
            if (pagenode != null)
            {
                pi.NextPage = new PagingInfo();
                pi.NextPage.PageUrl = string.Format(@"http://tieba.baidu.com{0}", pagenode.GetAttributeValue("href", ""));
            }
            else
                pi.NextPage = null;

            pagenode = _node.SelectSingleNode("//a[font/text() ='尾页']");
            if (pagenode != null)
            {
                pi.LastPage = new PagingInfo();
                pi.LastPage.PageUrl = string.Format(@"http://tieba.baidu.com{0}", pagenode.GetAttributeValue("href", ""));

            }
            else
                pi.LastPage = null;
        }
    }
}
