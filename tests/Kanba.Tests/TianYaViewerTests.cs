/*
 * Runs the TianYaViewer helper through StandIn to check three things: board-list parsing and
 * paging, replies to a long topic split over two pages, and the original-poster-only view. Paging
 * goes through the Theme's PageInfo and the Topic's Page, which the helper updates after each
 * load. Two tests start from the first topic on the free board, which has 213 floors in all.
 */
using System.Collections.Generic;
using Dalledor.Soft.KanbaLib;
using Xunit;

namespace Kanba.Tests
{
    public class TianYaViewerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own helper.
        /// </summary>
        private IViewHelper _helper = StandIn.CreateHelper("YueduViewer.TianYaViewer");

        /// <summary>
        /// A board as TianYaSelectControl lists it.
        /// </summary>
        private Theme free()
        {
            // The first topic on this board is the long topic used by the reply tests.
            return StandIn.Board("天涯杂谈", "http://www.tianya.cn/publicforum/articleslist/0/free.shtml");
        }

        [Fact]
        public void BoardListReadsRowsAndPagesToTheNext()
        {
            Theme theme = StandIn.Board("娱乐八卦", "http://www.tianya.cn/publicforum/articleslist/0/funinfo.shtml");
            List<Topic> topics = StandIn.Search(_helper, theme);

            // Page one of the board gives four topics, numbered 1 to 4.
            Assert.Equal(new List<int> { 1, 2, 3, 4 }, StandIn.Floors(topics));
            Assert.Equal(2230001, topics[0].ID);
            Assert.Equal("八卦一", topics[0].Title);
            Assert.Equal("吃瓜群众", topics[0].Author);
            Assert.Equal(500, topics[0].ClickCount);
            Assert.Equal(1, topics[0].ReplyCount);
            Assert.Equal("2009-10-06 12:05", topics[0].LastReplyTime);
            Assert.Equal("http://www.tianya.cn/publicforum/content/funinfo/1/2230001.shtml", topics[0].TopicURL);
            // Board lists never fill LastPage; paging uses NextPage alone.
            Assert.Null(theme.PageInfo.LastPage);

            // To page the board, set CurrentPage to NextPage and search again.
            theme.PageInfo.CurrentPage = theme.PageInfo.NextPage;
            topics = StandIn.Search(_helper, theme);

            Assert.Equal(new List<string> { "八卦五" }, topics.ConvertAll(p => p.Title));
            // On the last board page NextPage is null, and FirstPage points back at the board's
            // own URL.
            Assert.Null(theme.PageInfo.NextPage);
            Assert.Equal("http://www.tianya.cn/publicforum/articleslist/0/funinfo.shtml", theme.PageInfo.FirstPage.PageUrl);
        }

        [Fact]
        public void LongTopicNumbers202FloorsOnPageOneAndGoesOnFrom203()
        {
            Topic topic = StandIn.Search(_helper, free())[0];
            // View loads only the first page of replies.
            List<Topic> replies = StandIn.View(_helper, topic);

            Assert.Equal(202, replies.Count);
            // Floor numbers must equal position plus one, so page one runs from floor 1 (the
            // topic's own post) to floor 202 with no gaps.
            Assert.Equal(StandIn.Floors(replies), replies.ConvertAll(p => replies.IndexOf(p) + 1));
            Assert.Equal("楼主甲", replies[0].Author);
            Assert.Equal(new System.DateTime(2009, 10, 1, 8, 0, 0), replies[0].PublishTime);
            Assert.Equal("开个长帖，慢慢写。<br>第一段。", replies[0].Content.Trim());
            Assert.Equal("路人乙", replies[1].Author);
            Assert.Equal(new System.DateTime(2009, 10, 1, 8, 10, 0), replies[1].PublishTime);
            Assert.Equal("沙发", replies[1].Content.Trim());
            Assert.Equal("第202楼的回复。", replies[201].Content.Trim());

            // The second page continues numbering at 203 and does not restart at 1, giving 11
            // floors (203 to 213).
            replies = StandIn.ViewPage(_helper, topic, topic.Page.NextPage);

            Assert.Equal(new List<int> { 203, 204, 205, 206, 207, 208, 209, 210, 211, 212, 213 }, StandIn.Floors(replies));
            Assert.Equal("第203楼的回复。", replies[0].Content.Trim());
            Assert.Equal("第204楼的回复。", replies[1].Content.Trim());
            // Loading page two leaves the topic's own content from floor 1 unchanged.
            Assert.Equal("开个长帖，慢慢写。<br>第一段。", topic.Content.Trim());
            // From the second page, PreviousPage leads back to page one and NextPage is null, so
            // this topic has exactly two pages.
            Assert.Equal("http://www.tianya.cn/publicforum/content/free/1/1580001.shtml", topic.Page.PreviousPage.PageUrl);
            Assert.Null(topic.Page.NextPage);
        }

        [Fact]
        public void ViewLZKeepsOnlyTheOriginalPosterOnEveryPage()
        {
            Topic topic = StandIn.Search(_helper, free())[0];
            // ViewLZ must be set before View for the filter to apply.
            topic.ViewLZ = true;
            List<Topic> replies = StandIn.View(_helper, topic);

            // The gaps (2, 4, 7) are floors by other authors, which are dropped.
            Assert.Equal(new List<int> { 1, 3, 5, 6, 8 }, StandIn.Floors(replies).GetRange(0, 5));
            // Floor 212 lies past page one's 202 floors, so the filter also covers the later page.
            Assert.Contains(212, StandIn.Floors(replies));
            Assert.All(replies, p => Assert.Equal("楼主甲", p.Author));
        }
    }
}
