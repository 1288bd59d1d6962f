using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Web;
using Dalledor.Soft.KanbaLib;
using YueduViewer;

namespace Kanba.Tests
{
    /// <summary>
    /// Starts the forum stand-in once, points the proxy at it, and runs plug-in loads the way
    /// ViewerManager's workers do.
    /// </summary>
    internal static class StandIn
    {
        static StandIn()
        {
            int port = ForumServer.Server.Start(0);
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        }

        /// <summary>
        /// A plug-in as ViewerManager makes it, with a Forum so that it counts as loaded.
        /// </summary>
        public static IViewHelper CreateHelper(string typeName)
        {
            BaseViewHelper helper = (BaseViewHelper)Activator.CreateInstance(typeof(BaiduTiebaViewer).Assembly.GetType(typeName), true);
            helper.Forum = new Forum();
            return helper;
        }

        /// <summary>
        /// The board InputControl builds from a typed name.
        /// </summary>
        public static Theme BaiduBoard(string name)
        {
            Theme theme = new Theme();
            theme.Name = name;
            theme.Url = "http://tieba.baidu.com/f?kw=" + HttpUtility.UrlEncode(name);
            return theme;
        }

        public static Theme Board(string name, string url)
        {
            Theme theme = new Theme();
            theme.Name = name;
            theme.Url = url;
            return theme;
        }

        public static List<Topic> Search(IViewHelper helper, Theme theme)
        {
            List<Topic> topics = new List<Topic>();
            TopicEventHandler handler = new TopicEventHandler((sender, topic) => topics.Add(topic));
            helper.LoadingTopic += handler;
            helper.SearchTopic(theme, false, new BackgroundWorker(), new DoWorkEventArgs(null));
            helper.LoadingTopic -= handler;
            return topics;
        }

        public static List<Topic> View(IViewHelper helper, Topic topic)
        {
            List<Topic> replies = new List<Topic>();
            TopicEventHandler handler = new TopicEventHandler((sender, reply) => replies.Add(reply));
            helper.LoadingReplyTopic += handler;
            helper.ViewTopicDetail(topic, new BackgroundWorker(), new DoWorkEventArgs(null));
            helper.LoadingReplyTopic -= handler;
            return replies;
        }

        /// <summary>
        /// Moves to a page the way the paging menu items and buttons do, then loads it again.
        /// </summary>
        public static List<Topic> ViewPage(IViewHelper helper, Topic topic, PagingInfo page)
        {
            topic.Page.CurrentPage = page;
            return View(helper, topic);
        }

        public static List<int> Floors(List<Topic> topics)
        {
            return topics.ConvertAll(p => p.FloorNo);
        }
    }
}
