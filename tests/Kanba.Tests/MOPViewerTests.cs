/*
 * Checks the MOP reader against the stub's 大杂烩 pages: the three kinds of topic links on the list,
 * paging a topic through its script, a topic with only its opening post, and the
 * original-poster-only page. Each topic page from the stub starts with the opening post again
 * before its replies.
 */
using System.Collections.Generic;
using Dalledor.Soft.KanbaLib;
using Xunit;

namespace Kanba.Tests
{
    public class MOPViewerTests
    {
        private IViewHelper _helper = StandIn.CreateHelper("YueduViewer.MOPViewer");

        /// <summary>
        /// The board MOPSelectControl lists.
        /// </summary>
        private List<Topic> search()
        {
            return StandIn.Search(_helper, StandIn.Board("猫扑大杂烩", "http://dzh.mop.com/static/listSubLeft_0_0.html"));
        }

        [Fact]
        public void BoardListReadsTheThreeKindsOfTopicLinks()
        {
            List<Topic> topics = search();

            Assert.Equal(new List<int> { 9983322, 9983323, 9983324 }, topics.ConvertAll(p => p.ID));
            Assert.Equal(new List<int> { 1, 2, 3 }, StandIn.Floors(topics));
            // The stub puts the reply-count span inside the link, so the count ends up in the
            // title; the span title carries seconds, which LastReplyTime drops.
            Assert.Equal("大杂烩长帖(14)", topics[0].Title);
            Assert.Equal(14, topics[0].ReplyCount);
            Assert.Equal(-9999, topics[0].ClickCount);
            Assert.Equal("2009-11-01 20:22", topics[0].LastReplyTime);
            Assert.Equal("http://dzh.mop.com/topic/readQues_9983323_0_0.html", topics[1].TopicURL);
        }

        [Fact]
        public void TopicGivesTheOpeningPostThenRepliesAndPagesByScript()
        {
            Topic topic = search()[0];
            List<Topic> replies = StandIn.View(_helper, topic);

            // 14 replies make 15 posts; page 0 gives the opening post and replies 1 to 10, and
            // lastPage is (15-2)/10 = 1, so page 1 holds the opening post and the last four
            // replies, with floors starting again at 1.
            Assert.Equal(new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 }, StandIn.Floors(replies));
            Assert.Equal("猫扑楼主", replies[0].Author);
            Assert.Equal("大家来聊。", replies[0].Content);
            Assert.Equal(new System.DateTime(2009, 11, 1, 20, 0, 0), replies[0].PublishTime);
            Assert.Equal("猫友一", replies[1].Author);
            Assert.Equal(new System.DateTime(2009, 11, 1, 20, 5, 0), replies[1].PublishTime);
            Assert.Null(topic.Page.PreviousPage);

            replies = StandIn.ViewPage(_helper, topic, topic.Page.NextPage);

            Assert.Equal(new List<int> { 1, 2, 3, 4, 5 }, StandIn.Floors(replies));
            Assert.Equal("第15楼的回复。", replies[4].Content);
            Assert.Equal("http://dzh.mop.com/topic/readSub_9983322_0_0.html", topic.Page.PreviousPage.PageUrl);
            Assert.Null(topic.Page.NextPage);
        }

        [Fact]
        public void TopicWithoutRepliesGivesItsOpeningPostAndCompletes()
        {
            Topic topic = search()[2];
            int completed = 0;
            _helper.LoadTopicCompleted += new TopicEventHandler((sender, t) => completed++);
            List<Topic> replies = StandIn.View(_helper, topic);

            // With one post, lastPage is (1-2)/10, which C# truncates to 0, so page 0 exists and
            // holds only the opening post.
            Assert.Equal(new List<int> { 1 }, StandIn.Floors(replies));
            Assert.Equal("新猫", replies[0].Author);
            Assert.Equal("大家好。", replies[0].Content);
            Assert.Equal(1, completed);
        }

        [Fact]
        public void ViewLZLoadsTheAuthorOnlyPage()
        {
            Topic topic = search()[0];
            topic.ViewLZ = true;
            List<Topic> replies = StandIn.View(_helper, topic);

            // The lz page lists the opening post and every reply by its author across the whole
            // topic, ten posts here, without paging.
            Assert.Equal("http://dzh.mop.com/topic/readSub_9983322_0_0.html?lz=1", topic.Page.CurrentPage.PageUrl);
            Assert.Equal(10, replies.Count);
            Assert.All(replies, p => Assert.Equal("猫扑楼主", p.Author));
        }
    }
}
