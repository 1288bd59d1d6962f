/*
 * Loads topic lists and topic pages from the forum site, parsing HTML with HtmlAgilityPack and
 * passing each topic or post to the base helper's callbacks. SearchTopic collects topic links of
 * three URL kinds and derives IDs from them with getMOP_ID. ViewTopicDetail first calls
 * setPagingInfo, which fetches a separate paging script and may replace CurrentPage when ViewLZ is
 * set. Only after that does it fetch and parse the main post and its replies. Per-item errors are
 * written to the console and the item is skipped.
 */
using System;
using Dalledor.Soft.KanbaLib;
using System.Windows.Controls;
using HtmlAgilityPack;
using System.Web;
using System.ComponentModel;
using YueduViewer.Controls;

namespace YueduViewer
{
    /// <summary>
    /// 猫扑大杂烩帖子查看器
    /// </summary>
    class MOPViewer : BaseViewHelper
    {
        private const string VIEWER_NAME = "猫扑";
        /// <summary>
        /// 构造函数
        /// </summary>
        public MOPViewer()
            : base(VIEWER_NAME)
        {
        }

        /// <summary>
        /// 帖子内容加载处理
        /// </summary>
        public override void Load()
        {
            base.Load();
            if (Forum == null)
            {
                Forum = new Forum();
                Forum.ViewerName = VIEWER_NAME;
                Forum.ForumName = VIEWER_NAME;
                Forum.ForumUrl = @"http://dzh.mop.com";
            }

            AuthorInfo.Name = "Dalledor";
            AuthorInfo.Url = "http://www.viewer-author.example";
            AuthorInfo.Memo = "viewer-author.example";

            SetInputControl(new MOPSelectControl(this));
            // OnLoading is called after the input control is set, so the control exists when
            // loading is signalled.
            OnLoading();
        }

        /// <summary>
        /// 搜索帖子列表
        /// </summary>
        public override void SearchTopic(Theme theme, bool autoRefresh, BackgroundWorker b, DoWorkEventArgs e)
        {
            string html = string.Empty;
            try
            {
                // The first call seeds CurrentPage and FirstPage from the theme URL, and later
                // calls fetch the page the caller selected.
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

            // The list markup is cut at the last "<base target='right'>" marker, so only the part
            // after it is parsed. If the marker is missing, the whole page is parsed.
            HtmlDocument hd = new HtmlDocument();

            int baseIndex = html.LastIndexOf("<base target='right'>");
            if (baseIndex >= 0) html = html.Substring(baseIndex);
            hd.LoadHtml(html);

            // Topics are the anchors whose href names one of the three link kinds that getMOP_ID
            // and setPagingInfo understand.
            HtmlNodeCollection nodes = hd.DocumentNode.SelectNodes("//a[contains(@href,'readSub_') or contains(@href,'readQues_') or contains(@href,'readNewbie_')]");
            if (nodes == null || nodes.Count == 0)
            {
                throw new Exception("没有发布的帖子");
            }

            // floorNo advances only after a topic is dispatched, so skipped links leave no gaps in
            // numbering.
            int floorNo = 1;
            for (int r = 0; r < nodes.Count; r++)
            {
                HtmlNode dr = nodes[r];
                Topic top = new Topic();
                top.FloorNo = floorNo;

                try
                {
                    // ClickCount is set to a fixed value because no click count is read from the
                    // list.
                    top.ClickCount = -9999;
                    if (dr.SelectSingleNode("span") != null)
                    {
                        top.ReplyCount = HTMLUtility.Instance.GetIntByStr(dr.SelectSingleNode("span").InnerText);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    continue;
                }

                string href = dr.GetAttributeValue("href", string.Empty);
                if (string.IsNullOrEmpty(href))
                {
                    continue;
                }

                top.TopicURL = href;
                // getMOP_ID returns 0 when it cannot parse an ID, and such links are skipped.
                top.ID = getMOP_ID(href);
                if (top.ID == 0)
                {
                    Console.WriteLine("ID=0 href:{0}", href);
                    continue;
                }
                top.Title = HTMLUtility.Instance.filterHTMLTags(dr.InnerText);
                top.Author = "-";

                top.Theme = theme;

                // An anchor without a span throws here, so only links carrying a span are
                // dispatched.
                try
                {
                    string lasttime = HTMLUtility.Instance.filterHTMLTags(dr.SelectSingleNode("span").GetAttributeValue("title", ""));
                    if (!string.IsNullOrEmpty(lasttime))
                    {
                        // The span's title is parsed as a date and reformatted as "yyyy-MM-dd
                        // HH:mm". A title that fails to parse skips the whole topic.
                        top.LastReplyTime = DateTime.Parse(lasttime).ToString("yyyy-MM-dd HH:mm");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("LastReplyTime Error:{0}", ex.Message);
                    continue;
                }

                if (b.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                OnLoadingTopic(top);

                floorNo++;
            }//end loop

            if (!autoRefresh)
            {
                SendMessage("读取完毕!");
                OnSearchTopicCompleted(null);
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
                if (string.IsNullOrEmpty(topic.Page.CurrentPage.PageUrl))
                {
                    topic.Page.CurrentPage.PageUrl = topic.Page.FirstPage.PageUrl = topic.TopicURL;
                }
                // Paging is resolved before the fetch because, in ViewLZ mode, it can replace
                // CurrentPage with the only-OP link that is then downloaded.
                setPagingInfo(topic);

                html = HTMLUtility.Instance.GetWebContent(topic.Page.CurrentPage.PageUrl);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            HtmlDocument hd = new HtmlDocument();
            hd.LoadHtml(html);

            //内容节点
            HtmlNode contentnode = hd.DocumentNode.SelectSingleNode("//span[@id='span_Body']");
            // Replies are p elements with id containing 'id_topicreply'. Authors are the profile
            // anchors in page order, with the main post's author first.
            HtmlNodeCollection nodes = hd.DocumentNode.SelectNodes("//p[contains(@id,'id_topicreply')]");
            HtmlNodeCollection authornodes = hd.DocumentNode.SelectNodes("//a[contains(@onmouseover,'查看他的资料')]");

            if (contentnode == null && (nodes == null || nodes.Count == 0))
            {
                return;
            }
            //没有回复时只有主题帖
            if (nodes == null) nodes = new HtmlNodeCollection(contentnode);

            // The loop starts at -1 for the main post. When there are no replies, an empty
            // collection is used so that only the main post is read.
            for (int r = -1; r < nodes.Count; r++)
            {
                Topic _topic = new Topic();
                _topic.ID = topic.ID;
                // Floor numbers follow the position: -1 gives floor 1, the first reply gives floor
                // 2, and so on.
                _topic.FloorNo = r + 2;
                try
                {

                    if (r == -1)
                    {
                        try
                        {
                            _topic.Content = contentnode.InnerHtml;
                            _topic.PublishTime = getPublishTime(hd.DocumentNode.SelectSingleNode("//em").InnerText);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                    else
                    {
                        try
                        {
                            // A reply without a font child is skipped, leaving its floor number
                            // unused.
                            if (nodes[r].SelectSingleNode("font") == null)
                                continue;
                            _topic.Content = nodes[r].SelectSingleNode("font").InnerHtml;
                            _topic.PublishTime = DateTime.Parse(nodes[r].SelectSingleNode("font").GetAttributeValue("title", ""));
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }
                    }
                    // The author index is shifted by one, so post r pairs with anchor r+1. An
                    // index past the anchors throws and that post is skipped.
                    _topic.Author = authornodes[r + 1].InnerText;

                    if (b.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    OnLoadingReplyTopic(_topic);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }//end loop

            // Completion fires whenever the loop finishes without cancellation, even if every post
            // was skipped.
            OnLoadTopicCompleted(topic);
        }

        /// <summary>
        /// 设置分页信息
        /// </summary>
        /// <param name="t"></param>
        private void setPagingInfo(Topic t)
        {
            string url = t.Page.CurrentPage.PageUrl;
            string urlType = "";
            // The link kind is taken from the current URL. Any other URL leaves the paging entries
            // untouched.
            if (url.Contains("readSub_"))
            {
                urlType = "readSub";
            }
            else if (url.Contains("readQues_"))
            {
                urlType = "readQues";
            }
            else if (url.Contains("readNewbie_"))
            {
                urlType = "readNewbie";
            }
            else
            {
                return;
            }
            // The page number is captured from the URL. For example, with kind readSub and ID 42,
            // "readSub_42_3_0.html" gives page 3. A failed match leaves the page number at 0.
            string regex = string.Format("{0}_{1}_", urlType, t.ID) + @"(\d{1,9})_0.html";

            int currentPageNo = 0;
            try
            {
                currentPageNo = int.Parse(RegexFunc.GetMatch(url, regex));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // The paging links come from a separate script named by kind, ID and page number, not
            // from the topic page itself.
            string pageUrl = string.Format("http://dzh.mop.com/topic/{0}_{1}_{2}.js", urlType, t.ID, currentPageNo);

            string content = HTMLUtility.Instance.GetWebContent(pageUrl);
            // The document.write call prefix becomes an opening paging tag and a closing tag is
            // appended, so the written anchors parse as children of one root element.
            content = content.Replace("document.write(\"", "<paging>") + "</paging>";
            HtmlAgilityPack.HtmlDocument hd = new HtmlAgilityPack.HtmlDocument();

            hd.LoadHtml(content);
            HtmlNode root = hd.DocumentNode.SelectSingleNode("//paging");

            if (root == null)
                return;

            HtmlNode pageNode = root.SelectSingleNode("a[text() ='［上一页］']");
            if (pageNode != null)
            {
                t.Page.PreviousPage = new PagingInfo();
                t.Page.PreviousPage.PageUrl = pageNode.GetAttributeValue("href", "");
            }
            else
                t.Page.PreviousPage = null;

            pageNode = root.SelectSingleNode("a[text() ='［下一页］']");
            if (pageNode != null)
            {
                t.Page.NextPage = new PagingInfo();
                t.Page.NextPage.PageUrl = pageNode.GetAttributeValue("href", "");
            }
            else
                t.Page.NextPage = null;

            pageNode = root.SelectSingleNode("a[text() ='［尾页］']");
            if (pageNode != null)
            {
                t.Page.LastPage = new PagingInfo();
                t.Page.LastPage.PageUrl = pageNode.GetAttributeValue("href", "");

            }
            else
                t.Page.LastPage = null;

            // In only-OP mode, CurrentPage is replaced by the only-OP link when present, and
            // ViewTopicDetail then fetches that URL.
            if (t.ViewLZ)
            {
                pageNode = root.SelectSingleNode("a[text() ='［只看楼主］']");

                if (pageNode != null)
                {
                    t.Page.CurrentPage = new PagingInfo();
                    t.Page.CurrentPage.PageUrl = pageNode.GetAttributeValue("href", "");
                }
            }
        }

        /// <summary>
        /// 取发帖时间
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private DateTime getPublishTime(string content)
        {
            // The named group captures a year-month-day hour:minute:second timestamp after the
            // publish-time label, with optional quotes. If no match is parsed, the exception
            // reaches the caller's catch.
            string regex = @"发帖时间:""?(?<firstTime>\d{1,4}-\d{1,2}-\d{1,2} \d{1,2}:\d{1,2}:\d{1,2})""?";
            return DateTime.Parse(RegexFunc.GetRegexValue(content, regex, "firstTime"));
        }

        /// <summary>
        /// 取链接的ID值
        /// </summary>
        /// <param name="href"></param>
        /// <returns></returns>
        private int getMOP_ID(string href)
        {
            string regex = "";
            if (href.Contains("readSub_"))
            {
                regex = "readSub";
            }
            else if (href.Contains("readQues_"))
            {
                regex = "readQues";
            }
            else if (href.Contains("readNewbie_"))
            {
                regex = "readNewbie";
            }

            // The pattern becomes kind plus "_(digits)_0_0.html". For example,
            // "readQues_77_0_0.html" gives 77. With no known kind the pattern starts with "_"
            // alone.
            regex += "_(\\d{1,9})_0_0.html";
            int id = 0;
            try
            {
                // Any failure to match or parse leaves the ID at 0, which SearchTopic treats as a
                // link to skip.
                id = int.Parse(RegexFunc.GetMatch(href, regex));
            }
            catch
            {
            }
            return id;
        }

    }
}
