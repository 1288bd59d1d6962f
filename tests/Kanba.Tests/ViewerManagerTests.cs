/*
 * Exercises ViewerManager with both helpers registered. The tests cover switching plug-ins by
 * name, board search and topic viewing, the message for an empty board, and cancelling a topic
 * load. Searches and views finish off the test thread and report through the helper's events. Each
 * test records those events and waits on a ManualResetEvent with a ten-second limit, so a lost
 * event fails the test instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Dalledor.Soft.KanbaLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kanba.Tests
{
    /// <summary>
    /// ViewerManager with the plug-ins it would find; each has a Forum, so switching to it does
    /// not run the plug-in's own Load (that makes a WPF control).
    /// </summary>
    public class ViewerManagerTests
    {
        /// <summary>
        /// These fields are rebuilt for every test, so event handlers and recent lists do not carry
        /// over between tests.
        /// </summary>
        private ViewerManager _viewer = new ViewerManager();
        private IViewHelper _baidu = StandIn.CreateHelper("YueduViewer.BaiduTiebaViewer");
        private IViewHelper _tianya = StandIn.CreateHelper("YueduViewer.TianYaViewer");

        public ViewerManagerTests()
        {
            _viewer.ViewHelperList.Add(_baidu);
            _viewer.ViewHelperList.Add(_tianya);
        }

        [Fact]
        public void LoadPluginByNameSwitchesTheCurrentHelper()
        {
            // Counts PluginChanged: one event per switch, so two switches give 2.
            int changed = 0;
            _viewer.PluginChanged += new EventHandler((sender, e) => changed++);

            _viewer.LoadPluginByName("天涯论坛");
            Assert.Same(_tianya, _viewer.CurrentHelper);
            _viewer.LoadPluginByName("百度贴吧");
            Assert.Same(_baidu, _viewer.CurrentHelper);
            Assert.Equal(2, changed);
        }

        [Fact]
        public void SearchTopicByThemeKeepsTheBoardAndLoadsItsTopics()
        {
            _viewer.LoadPluginByName("百度贴吧");
            _baidu.Forum.RecentThemeList.Add(StandIn.BaiduBoard("看吧"));
            _baidu.Forum.RecentThemeList.Add(StandIn.BaiduBoard("电脑"));
            // Keeps the old list reference to show that SearchTopicByTheme replaces the list
            // instead of editing it in place.
            List<Theme> before = _baidu.Forum.RecentThemeList;
            List<Theme> changed = new List<Theme>();
            List<Topic> topics = new List<Topic>();
            ManualResetEvent done = new ManualResetEvent(false);
            _baidu.ThemeChanged += new ThemeEventHandler((sender, t) => changed.Add(t));
            _baidu.LoadingTopic += new TopicEventHandler((sender, t) => topics.Add(t));
            _baidu.SearchTopicCompleted += new ThemeEventHandler((sender, t) => done.Set());

            // A new board object with the same name as the first recent entry. After the search it
            // sits at the front, and the old 看吧 entry is gone, so the list keeps two names with no
            // duplicate.
            Theme theme = StandIn.BaiduBoard("看吧");
            _viewer.SearchTopicByTheme(theme);

            // The search finishes on another thread. Assertions run only after
            // SearchTopicCompleted fires.
            Assert.True(done.WaitOne(10000));
            Assert.Same(theme, _baidu.Forum.CurrentTheme);
            Assert.Equal(new List<Theme> { theme }, changed);
            Assert.NotSame(before, _baidu.Forum.RecentThemeList);
            Assert.Same(theme, _baidu.Forum.RecentThemeList[0]);
            Assert.Equal(new List<string> { "看吧", "电脑" }, _baidu.Forum.RecentThemeList.ConvertAll(p => p.Name));
            // LoadingTopic fires once for each topic on the board, which has five.
            Assert.Equal(5, topics.Count);
        }

        [Fact]
        public void BoardWithoutTopicsSendsAMessage()
        {
            _viewer.LoadPluginByName("百度贴吧");
            string message = null;
            ManualResetEvent done = new ManualResetEvent(false);
            _baidu.Message += new MessageEventHandler((sender, m) => { message = m; done.Set(); });

            // A board with no topics raises Message, whose handler also releases the wait.
            _viewer.SearchTopicByTheme(StandIn.BaiduBoard("空吧"));

            Assert.True(done.WaitOne(10000));
            Assert.Equal("没有发布的帖子", message);
        }

        [Fact]
        public void ViewTopicKeepsTheTopicAndLoadsItsReplies()
        {
            _viewer.LoadPluginByName("百度贴吧");
            Topic topic = StandIn.Search(_baidu, StandIn.BaiduBoard("电脑"))[0];
            Topic other = new Topic();
            _baidu.Forum.RecentTopicList.Add(other);
            // A clone of the topic is already in the recent list. After ViewTopic the list holds
            // the viewed topic first, then other, and has no second entry for the clone.
            _baidu.Forum.RecentTopicList.Add(topic.Clone() as Topic);
            Topic selected = null;
            List<Topic> replies = new List<Topic>();
            ManualResetEvent done = new ManualResetEvent(false);
            _baidu.TopicSelected += new TopicEventHandler((sender, t) => selected = t);
            _baidu.LoadingReplyTopic += new TopicEventHandler((sender, t) => replies.Add(t));
            _baidu.LoadTopicCompleted += new TopicEventHandler((sender, t) => done.Set());

            _viewer.ViewTopic(topic);

            Assert.True(done.WaitOne(10000));
            Assert.Same(topic, _baidu.Forum.CurrentTopic);
            Assert.Same(topic, selected);
            Assert.Equal(new List<Topic> { topic, other }, _baidu.Forum.RecentTopicList);
            // LoadingReplyTopic fires once per reply; this topic has floors 1 and 2.
            Assert.Equal(new List<int> { 1, 2 }, StandIn.Floors(replies));
        }

        [Fact]
        public void StopSearchTopicCancelsTheRunningTopicLoad()
        {
            _viewer.LoadPluginByName("天涯论坛");
            // The first topic on the free board, whose replies span two pages.
            Topic topic = StandIn.Search(_tianya, StandIn.Board("天涯杂谈", "http://www.tianya.cn/publicforum/articleslist/0/free.shtml"))[0];
            int replies = 0;
            bool completed = false;
            ManualResetEvent first = new ManualResetEvent(false);
            // StopSearchTopic is called from inside the first reply event, in the middle of the
            // load.
            _tianya.LoadingReplyTopic += new TopicEventHandler((sender, t) => { replies++; _viewer.StopSearchTopic(); first.Set(); });
            _tianya.LoadTopicCompleted += new TopicEventHandler((sender, t) => completed = true);

            _viewer.ViewTopic(topic);

            Assert.True(first.WaitOne(10000));
            // Gives the cancelled load time to raise any further events. Exactly one reply and no
            // completion event show that the load stopped.
            Thread.Sleep(500);
            Assert.Equal(1, replies);
            Assert.False(completed);
        }
    }
}
