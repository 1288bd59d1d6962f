/*
 * One plugin's saved forum state: the recently visited boards, favourite topics, recently viewed
 * topics, and the current board and topic. It is written to and read from the XML data file named
 * by ViewerName through DataFile. ViewerManager updates the current and recent entries as the user
 * browses, and saves every loaded Forum on exit.
 */
using System.Collections.Generic;

namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 一个插件的论坛数据：最近访问的版块、收藏、最近浏览的主题，按插件保存
    /// </summary>
    public class Forum
    {
        private string _viewerName;
        private string _forumName;
        private string _forumUrl;
        private List<Theme> _recentThemeList = new List<Theme>();
        private List<Topic> _topicFavorites = new List<Topic>();
        private List<Topic> _recentTopicList = new List<Topic>();
        /// <summary>
        /// CurrentTheme starts as an empty Theme, while CurrentTopic starts null until
        /// ViewerManager.ViewTopic sets it.
        /// </summary>
        private Theme _currentTheme = new Theme();
        private Topic _currentTopic;

        public string ViewerName
        {
            get { return _viewerName; }
            set { _viewerName = value; }
        }

        public string ForumName
        {
            get { return _forumName; }
            set { _forumName = value; }
        }

        public string ForumUrl
        {
            get { return _forumUrl; }
            set { _forumUrl = value; }
        }

        /// <summary>
        /// 最近访问的版块
        /// </summary>
        public List<Theme> RecentThemeList
        {
            get { return _recentThemeList; }
            set { _recentThemeList = value; }
        }

        /// <summary>
        /// 主题收藏
        /// </summary>
        public List<Topic> TopicFavorites
        {
            get { return _topicFavorites; }
            set { _topicFavorites = value; }
        }

        /// <summary>
        /// 最近浏览的主题
        /// </summary>
        public List<Topic> RecentTopicList
        {
            get { return _recentTopicList; }
            set { _recentTopicList = value; }
        }

        public Theme CurrentTheme
        {
            get { return _currentTheme; }
            set { _currentTheme = value; }
        }

        public Topic CurrentTopic
        {
            get { return _currentTopic; }
            set { _currentTopic = value; }
        }

        /// <summary>
        /// 添加到收藏并保存
        /// </summary>
        public void SaveFavoriteTopic(Topic topic)
        {
            // Does not check for duplicates, so adding the same topic twice stores it twice. Every
            // call rewrites the whole file.
            _topicFavorites.Add(topic);
            Save();
        }

        public void Save()
        {
            // The file name comes from ViewerName, so it must match the name later passed to Load,
            // or the data is written under a different file.
            DataFile.Save(_viewerName, this);
        }

        /// <summary>
        /// 读取插件保存的论坛数据，没有时返回 null
        /// </summary>
        public static Forum Load(string viewerName)
        {
            // The as-cast gives null both when no file exists and when the file holds some other
            // type.
            return DataFile.Load(viewerName, typeof(Forum)) as Forum;
        }
    }
}
