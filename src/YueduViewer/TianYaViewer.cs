/*
 * Scrapes boards and threads from the forum site for the viewer. Load creates the Forum record and
 * installs the board selector. SearchTopic downloads one list page, turns each matching table row
 * into a Topic and reports it through OnLoadingTopic, then records paging links and raises
 * completion. ViewTopicDetail downloads a thread page, splits it into floors reported through
 * OnLoadingReplyTopic, and in author-only mode follows the next-page links before raising
 * completion. Both run inside a BackgroundWorker, check CancellationPending, and return without
 * raising completion when cancelled.
 */
using System;
using System.Collections.Generic;
using System.Web;
using HtmlAgilityPack;
using System.Text.RegularExpressions;
using System.Text;
using System.ComponentModel;
using System.Windows.Controls;
using Dalledor.Soft.KanbaLib;


namespace YueduViewer
{
    public class TianYaViewer : BaseViewHelper
    {
        private const string VIEWER_NAME = "天涯论坛";
        public TianYaViewer()
            : base(VIEWER_NAME)
        {
        }

        public override void Load()
        {
            base.Load();

            // A Forum already set by base.Load is kept; a new one is only created when none
            // exists.
            if (this.Forum == null)
            {
                this.Forum = new Forum();
                this.Forum.ViewerName = VIEWER_NAME;
                this.Forum.ForumName = VIEWER_NAME;
                this.Forum.ForumUrl = "http://www.tianya.cn/bbs/index.shtml";

            }
            this.AuthorInfo.Name = "Dalledor";
            this.AuthorInfo.Url = "http://www.dalledor.example";
            this.AuthorInfo.Memo = "dalledor.example";
            // The selector control needs this helper, because it subscribes to ThemeChanged and
            // calls OnSearchTopicList on it.
            SetInputControl(new TianYaSelectControl(this));
            this.OnLoading();
        }
        /// <summary>
        /// 查询帖子标题
        /// </summary>
        /// <param name="theme">主题帖</param> 
        /// <param name="autoRefresh">
        /// 是否自动刷新，如果非自动刷新则激活ViewTopicsCompleted事件，否则不激活
        /// </param> 
        /// <param name="b">后台工作进程</param> 
        /// <param name="e">事件</param>         
        /// <returns></returns>
        public override void SearchTopic(Theme theme, bool autoRefresh, BackgroundWorker b, DoWorkEventArgs e)
        {
            string content = string.Empty;
            try
            {
                // On the first search of a theme there is no page address yet, so the theme's own
                // Url becomes both the current and the first page.
                if (string.IsNullOrEmpty(theme.PageInfo.CurrentPage.PageUrl))
                {
                    theme.PageInfo.CurrentPage.PageUrl = theme.PageInfo.FirstPage.PageUrl = theme.Url;
                }

                //读取源代码
                Encoding enc = Encoding.Default;
                //贴图专区要强制UTF8
                if (theme.Name.Equals("贴图专区"))
                {
                    enc = Encoding.UTF8;
                }
                // The page is fetched synchronously, which is acceptable here because this method
                // runs on a background worker.
                content = HTMLUtility.Instance.GetSyncHTML(HTMLUtility.Instance.CreateWebRequest(theme.PageInfo.CurrentPage.PageUrl), enc);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            #region 读取帖子内容
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(content);

            HtmlNode _node = doc.DocumentNode;
            // A topic row is a 640-wide table with exactly six cells, whose second cell holds
            // exactly one link. SelectNodes returns null rather than an empty list when nothing
            // matches, hence the null check.
            HtmlNodeCollection nodeList = doc.DocumentNode.SelectNodes("//table[@width='640'][count(tr/td)=6][count(tr/td[2]/a)=1]");
            if (nodeList == null || nodeList.Count == 0)
            {
                throw new Exception("没有发布的帖子");
            }


            List<Topic> topics = new List<Topic>();

            for (int i = 0; i < nodeList.Count; i++)
            {
                HtmlNode row = nodeList[i];
                Topic t = new Topic();
                // FloorNo counts matched rows, so a row skipped for a missing link still uses up a
                // number.
                t.FloorNo = i + 1;
                try
                {
                    // The indexes are zero-based, so [3] is the fourth cell (clicks) and [4] the
                    // fifth (replies). If a cell is not a number, the counts are left at their
                    // defaults.
                    t.ClickCount = int.Parse(row.SelectNodes("tr/td")[3].InnerText);
                    t.ReplyCount = int.Parse(row.SelectNodes("tr/td")[4].InnerText);
                }
                catch
                {
                }
                string href = row.SelectSingleNode("tr/td[2]/a").GetAttributeValue("href", string.Empty);
                if (string.IsNullOrEmpty(href))
                {
                    continue;
                }
                t.TopicURL = href;
                // Only the part of the link from its last '/' onward is passed on to derive the
                // numeric ID.
                t.ID = HTMLUtility.Instance.GetIntByStr(href.Substring(href.LastIndexOf('/')));

                t.Title = HTMLUtility.Instance.filterHTMLTags(row.SelectSingleNode("tr/td[2]/a").InnerText);
                t.Author = row.SelectNodes("tr/td")[2].InnerText;
                t.Theme = theme;

                try
                {
                    string str = HTMLUtility.Instance.filterHTMLTags(row.SelectNodes("tr/td")[5].InnerText);
                    if (!string.IsNullOrEmpty(str))
                    {
                        t.LastReplyTime = str;
                    }
                }
                catch
                {
                }

                // Cancellation is checked once per row. Rows already reported through
                // OnLoadingTopic stay reported, and neither paging nor completion runs.
                if (b.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                OnLoadingTopic(t);
                topics.Add(t);
            }
            #endregion

            //加载完毕
            if (!autoRefresh)
            {
                //获取分页信息
                setPagingInfo(_node, theme.PageInfo, topics);

                SendMessage("读取完毕!");
                OnSearchTopicCompleted(null);
            }
        }
        /// <summary>
        /// 读取帖子内容
        /// </summary>
        /// <param name="topic">主题帖</param> 
        /// <param name="b">后台工作进程</param> 
        /// <param name="e">事件</param>         
        /// <returns></returns>
        public override void ViewTopicDetail(Topic topic, BackgroundWorker b, DoWorkEventArgs e)
        {
            string content = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(topic.Page.CurrentPage.PageUrl))
                {
                    topic.Page.CurrentPage.PageUrl = topic.Page.FirstPage.PageUrl = topic.TopicURL;
                }

                //读取源代码
                Encoding enc = Encoding.Default;
                //贴图专区要强制UTF8
                if (topic.Theme != null && topic.Theme.Name == "贴图专区")
                {
                    enc = Encoding.UTF8;
                }
                content = HTMLUtility.Instance.GetWebContent(topic.Page.CurrentPage.PageUrl, enc);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(content);
            // When the page has no content div, the method returns without raising
            // OnLoadTopicCompleted.
            HtmlNode _node = doc.DocumentNode.SelectSingleNode("//div[@id='pContentDiv']");
            if (_node == null) return;
            HtmlDocument contentDoc = new HtmlDocument();

            // A "<div>" is inserted after each closing table tag and a "</div>" before each
            // opening one, uppercase TABLE included. This wraps the text between tables in divs,
            // so post bodies ("div/div") and author tables ("div/table") can be picked by the same
            // index.
            string strHtml = _node.OuterHtml.Replace("</table>", "</table><div>");
            strHtml = strHtml.Replace("<TABLE", "<table").Replace("<table", "</div><table");
            contentDoc.LoadHtml(strHtml);
            _node = contentDoc.DocumentNode;
            if (_node == null) return;

            // One floor is expected per author table. Beyond the first page, one more floor is
            // added for the block before the first table.
            int floor = _node.SelectNodes("div/table").Count;
           
            //楼主内容
            HtmlNode firstAuthorNode = doc.DocumentNode.SelectSingleNode("//table[@id='firstAuthor']");

            //当前分页
            int pageNo = getPageNo(doc.DocumentNode.InnerHtml);
            setTopicPagingInfo(topic, doc.DocumentNode, pageNo);

            int startFloor = 1;//起始楼数，1表示第一楼
            if (pageNo > 1)
            {
                // Example: pageNo 2 gives (2 - 1) * 201 + 2 = 203, so the first floor on that page
                // is numbered 203; pageNo 3 gives 404.
                startFloor = (pageNo - 1) * 201 + 2;
                floor = floor + 1;
            }

            //楼层内容
            for (int i = 0; i < floor; i++)
            {

                try
                {

                    Topic t = new Topic();
                    t.ID = topic.ID;
                    t.FloorNo = startFloor + i;
                    t.Title = topic.Title;


                    //填充主题帖和所有回复帖内容
                    try
                    {
                        // On page 1, block 0 is the original post. Its body is also copied into
                        // the parent topic, and its author and time come from the separate
                        // firstAuthor table.
                        if (i == 0 && pageNo == 1)//第一个表格内容都是楼主的
                        {
                            t.Content = _node.SelectNodes("div/div")[i].InnerHtml;
                            topic.Content = t.Content;
                            //获取楼主用户名
                            try
                            {
                                t.Author = firstAuthorNode.SelectSingleNode("tr/td[2]/font/a").InnerText;
                                t.PublishTime = getPublishTime(true, firstAuthorNode.InnerText);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            // From page 2 on, the leading block is not the original post, so the
                            // table index is shifted down by one relative to i; that block has no
                            // author table.
                            int idx = pageNo > 1 ? i - 1 : i;
                            // The body is taken one block ahead of the author table index. On a
                            // later page, the first floor (idx -1) reads block 0 and gets no
                            // author.
                            t.Content = _node.SelectNodes("div/div")[idx + 1].InnerHtml;
                            if (idx >= 0) fillTopicAuthorInfo(_node.SelectNodes("div/table")[idx], t);
                        }
                    }
                    catch
                    {
                    }
                    //检查取消状态
                    if (b.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    if (topic.ViewLZ)
                    {
                        // In author-only mode, floors by anyone else are skipped. A floor with no
                        // author throws here, and the outer catch drops it as well.
                        if (!t.Author.Equals(topic.Author))
                        {
                            continue;
                        }
                    }

                    OnLoadingReplyTopic(t);
                }
                catch
                {
                }
            }

            //查看楼主帖子翻页问题
            if (topic.ViewLZ && topic.Page.NextPage != null)
            {
                // Author-only mode moves on to the next page and recurses, so OnLoadTopicCompleted
                // is raised once, by the call that reaches a page with no next link.
                topic.Page.CurrentPage = topic.Page.NextPage;
                // 最后一页读完时才报告完成，取消时不报告
                ViewTopicDetail(topic, b, e);
                return;
            }
            OnLoadTopicCompleted(topic);
        }
        /// <summary>
        /// 设置版块分页地址
        /// </summary>
        /// <param name="_node">网页节点集合</param> 
        /// <param name="pi">分页对象</param> 
        /// <returns></returns>
        private void setPagingInfo(HtmlNode _node, PagingEntity pi, List<Topic> t_list)
        {
            // The board's paging bar is found as the 640-wide table that holds the
            // sort-by-submit-date link. Without it, the existing paging values are left unchanged.
            HtmlNode pageDiv = _node.SelectSingleNode("//table[@width='640'][tr/td/a/text()='按论题提交日期排列']");
            if (pageDiv == null) return;

            HtmlNode aref = pageDiv.SelectSingleNode("tr/td/a[text() ='首页']");
            if (aref != null)
            {
                pi.FirstPage = new PagingInfo();
                pi.FirstPage.PageUrl = aref.GetAttributeValue("href", "");
            }
            aref = pageDiv.SelectSingleNode("tr/td/a[text() ='下一页']");
            if (aref != null)
            {
                pi.NextPage = new PagingInfo();
                pi.NextPage.PageUrl = aref.GetAttributeValue("href", "");
            }
            else
            {
                // NextPage is cleared when there is no next link, so callers can tell this is the
                // last list page.
                pi.NextPage = null;
            }

            // The list page gives no last-page link, so LastPage is always cleared.
            pi.LastPage = null;
        }

        /// <summary>
        /// 设置帖子分页地址
        /// </summary>
        /// <param name="t">主题帖</param> 
        /// <param name="_node">网页节点集合</param> 
        /// <returns></returns>
        private void setTopicPagingInfo(Topic t, HtmlNode _node, int pageNo)
        {
            // Without the pageDivTop cell, none of the thread's paging values are changed.
            HtmlNode pageDiv = _node.SelectSingleNode("//td[@id='pageDivTop']");
            if (pageDiv == null) return;

            HtmlNode aref = pageDiv.SelectSingleNode("a[font/text() ='首页']");
            if (aref != null)
            {
                t.Page.FirstPage = new PagingInfo();
                t.Page.FirstPage.PageUrl = aref.GetAttributeValue("href", "");

                try
                {
                    if (pageNo > 1)
                    {
                        // The previous page is found by its link text being the page number one
                        // lower; for example, on page 3 the link labelled "2" is used.
                        aref = pageDiv.SelectSingleNode(string.Format("a[text() ='{0}']", pageNo - 1));
                        t.Page.PreviousPage = new PagingInfo();
                        t.Page.PreviousPage.PageUrl = aref.GetAttributeValue("href", "");
                    }
                }
                catch
                {
                }
            }
            aref = pageDiv.SelectSingleNode("a[font/text() ='下一页']");
            if (aref != null)
            {
                t.Page.NextPage = new PagingInfo();
                t.Page.NextPage.PageUrl = aref.GetAttributeValue("href", "");
            }
            else
            {
                // NextPage is cleared when there is no next link. ViewTopicDetail relies on this
                // to stop its author-only recursion.
                t.Page.NextPage = null;
            }
            aref = pageDiv.SelectSingleNode("a[font/text() ='末页']");
            if (aref != null)
            {
                t.Page.LastPage = new PagingInfo();
                t.Page.LastPage.PageUrl = aref.GetAttributeValue("href", "");
            }
            else
            {
                t.Page.LastPage = null;
            }
        }
        /// <summary>
        /// 填充作者信息
        /// </summary>
        /// <param name="n">包含作者信息的html节点</param> 
        /// <param name="t">主题帖</param> 
        /// <returns></returns>
        private void fillTopicAuthorInfo(HtmlNode n, Topic t)
        {
            if (n == null) return;

            // A reply author's name sits inside a centered font element, a different path from the
            // original poster's in firstAuthor.
            HtmlNode a = n.SelectSingleNode("tr/td[2]/font/center/a");
            if (a != null) t.Author = a.InnerText;
            try
            {
                if (!string.IsNullOrEmpty(n.InnerText))
                {
                    t.PublishTime = getPublishTime(false, n.InnerText);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 获取发帖时间
        /// </summary>
        /// <param name="firstTime">是否楼主帖</param>
        /// <param name="content">原始文本</param>
        private DateTime getPublishTime(bool firstTime, string content)
        {
            // The reply pattern separates date and time with a full-width space; the first-post
            // pattern below uses an ASCII space.
            string pat = @"回复日期：""?(?<firstTime>\d{1,4}-\d{1,2}-\d{1,2}　\d{1,2}:\d{1,2}:\d{1,2})""?";
            if (firstTime)
            {
                pat = @"提交日期：""?(?<firstTime>\d{1,4}-\d{1,2}-\d{1,2} \d{1,2}:\d{1,2}:\d{1,2})""?";
            }
            // When the pattern does not match, Parse of an empty string throws, and callers
            // swallow the error.
            return DateTime.Parse(getRegexValue(content, pat, "firstTime"));
        }

        /// <summary>
        /// 获取页码
        /// </summary>
        /// <param name="strHtml">原始分页信息</param>
        private int getPageNo(string strHtml)
        {
            // The page number is the first 1 to 4 digits between &nbsp; marks anywhere in the
            // page. No match means page 1.
            string pat = @"&nbsp;""?(?<pageNo>\d{1,4})""?&nbsp;";
            // getRegexValue returns an empty string when nothing matches, which the next line
            // turns into page 1.
            string pageNo = getRegexValue(strHtml, pat, "pageNo");
            if (string.IsNullOrEmpty(pageNo)) pageNo = "1";
            return int.Parse(pageNo);
        }

        /// <summary>
        /// 正则表达式取值
        /// </summary>
        /// <param name="source">源字符</param>
        /// <param name="pat">匹配表达式</param> 
        /// <param name="group">字符组名称</param> 
        /// <returns>匹配字符</returns>
        private string getRegexValue(string source, string pat, string group)
        {
            string str = "";
            // A new compiled Regex is built on every call, and the pattern is not cached.
            Regex r = new Regex(pat, RegexOptions.Compiled);
            Match m = r.Match(source);
            if (m.Success)
            {
                // Only the first match is used, and only the named group's text is taken from it.
                str = m.Groups[group].Value;
            }
            return str;
        }

    }
}
