/*
 * Checks the Tieba reader against the stub's Baidu pages: list rows in both table layouts, paging
 * through list and topic pages, floor details, and the original-poster-only mode. Expected numbers
 * follow from the stub's page sizes, five topics per list page and ten floors per topic page,
 * applied to the data file.
 */
using System.Collections.Generic;
using Dalledor.Soft.KanbaLib;
using Xunit;

namespace Kanba.Tests
{
    public class BaiduTiebaViewerTests
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own helper, and
        /// a LoadTopicCompleted handler added in one test never reaches another.
        /// </summary>
        private IViewHelper _helper = StandIn.CreateHelper("YueduViewer.BaiduTiebaViewer");

        [Fact]
        public void BoardListInTblLayoutReadsRowsAndPagesToTheNext()
        {
            Theme theme = StandIn.BaiduBoard("看吧");
            List<Topic> topics = StandIn.Search(_helper, theme);

            // The stub lists five topics per page, and the second page holds floors 6 and 7, so
            // this board has seven topics.
            Assert.Equal(new List<int> { 1, 2, 3, 4, 5 }, StandIn.Floors(topics));
            Topic first = topics[0];
            Assert.Equal(612784553, first.ID);
            Assert.Equal("意见反馈", first.Title);
            Assert.Equal("Dalledor", first.Author);
            Assert.Equal(1520, first.ClickCount);
            Assert.Equal(17, first.ReplyCount);
            // The stub writes the last reply time as MM-dd, with no year, and links the title with
            // the relative /f?kz=..., while TopicURL is expected as the full address.
            Assert.Equal("08-01", first.LastReplyTime);
            Assert.Equal("读帖人", first.LastAuthor);
            Assert.Equal("http://tieba.baidu.com/f?kz=612784553", first.TopicURL);
            Assert.Null(theme.PageInfo.PreviousPage);

            theme.PageInfo.CurrentPage = theme.PageInfo.NextPage;
            topics = StandIn.Search(_helper, theme);

            // Traced: with seven topics the stub's last offset is (7-1)/5*5 = 5, so at pn=5 it
            // writes neither 下一页 nor 尾页, and both are expected null.
            Assert.Equal(new List<int> { 6, 7 }, StandIn.Floors(topics));
            Assert.Equal("最近访问可以清除吗", topics[1].Title);
            Assert.NotNull(theme.PageInfo.PreviousPage);
            Assert.Null(theme.PageInfo.NextPage);
            Assert.Null(theme.PageInfo.LastPage);
        }

        [Fact]
        public void BoardListInTbListLayoutReadsRows()
        {
            List<Topic> topics = StandIn.Search(_helper, StandIn.BaiduBoard("电脑"));

            Assert.Equal(new List<string> { "笔记本散热问题", "内存条怎么选" }, topics.ConvertAll(p => p.Title));
            Assert.Equal(new List<string> { "装机达人", "小白" }, topics.ConvertAll(p => p.Author));
            Assert.Equal(700100001, topics[0].ID);
            Assert.Equal(1, topics[0].ReplyCount);
            Assert.Equal("小白", topics[0].LastAuthor);
        }

        [Fact]
        public void TopicGivesFloorsInOrderWithImageAnonymousLocationAndPaging()
        {
            Topic topic = StandIn.Search(_helper, StandIn.BaiduBoard("看吧"))[0];
            List<Topic> replies = StandIn.View(_helper, topic);

            // 17 replies make 18 posts, so the stub's last offset is (18-1)/10*10 = 10; the second
            // page holds floors 11 to 18 and has no next link.
            Assert.Equal(new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, StandIn.Floors(replies));
            Assert.Equal("Dalledor", replies[0].Author);
            Assert.Equal("使用中的问题和建议请回复在这里。", replies[0].Content);
            Assert.Equal(new System.DateTime(2009, 8, 1, 10, 0, 0), topic.PublishTime);
            Assert.Equal("61.144.3.*", replies[1].Author);
            // The stub page carries only the masked address, so the expected location is not read
            // from the page.
            Assert.Equal("广东省深圳市 电信", replies[1].IPLocal);
            Assert.Equal("列表能打开，\r\n帖子里的图片看不到。", replies[1].Content);
            Assert.Equal("http://imgsrc.baidu.com/forum/pic/item/kanba01.jpg", replies[2].MediaURL);
            Assert.Equal(string.Empty, replies[3].MediaURL);
            Assert.Null(replies[3].IPLocal);
            Assert.Null(topic.Page.PreviousPage);
            Assert.NotNull(topic.Page.LastPage);

            replies = StandIn.ViewPage(_helper, topic, topic.Page.NextPage);

            Assert.Equal(new List<int> { 11, 12, 13, 14, 15, 16, 17, 18 }, StandIn.Floors(replies));
            Assert.NotNull(topic.Page.PreviousPage);
            Assert.Null(topic.Page.NextPage);
        }

        [Fact]
        public void ViewLZKeepsOnlyTheOriginalPosterOnEveryPage()
        {
            Topic topic = StandIn.Search(_helper, StandIn.BaiduBoard("看吧"))[0];
            topic.ViewLZ = true;
            int completed = 0;
            _helper.LoadTopicCompleted += new TopicEventHandler((sender, t) => completed++);
            List<Topic> replies = StandIn.View(_helper, topic);

            // Both topic pages are read, yet the completion event is expected only once for the
            // whole topic.
            Assert.Equal(new List<int> { 1, 4, 7, 8, 11, 12, 15, 16 }, StandIn.Floors(replies));
            Assert.All(replies, p => Assert.Equal("Dalledor", p.Author));
            Assert.Equal(1, completed);
        }
    }
}
