/*
 * One post, either a topic in a list or a reply inside a topic. It holds counts, author and time
 * fields, body text, an image address, the poster's IP location and paging for the topic's
 * replies. Topics are placed in the list view, stored in the favourites and recent lists, and
 * saved with Forum as XML, so every field needs a public read/write property. Clone makes a
 * shallow copy.
 */
using System;

namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 主题帖或回复帖
    /// </summary>
    public class Topic : ICloneable
    {
        #region 属性
        private int _id;
        /// <summary>
        /// In a list it holds the row number; inside a topic it holds the floor number.
        /// </summary>
        private int _floorNo;
        private int _clickCount;
        private int _replyCount;
        private string _title;
        private string _author;
        private string _lastReplyTime;
        private string _lastAuthor;
        /// <summary>
        /// A reference to the owning board, so saving a Topic also writes that board's data,
        /// including its paging.
        /// </summary>
        private Theme _theme;
        private string _topicURL;
        private string _content;
        private string _mediaURL;
        /// <summary>
        /// Filled only for anonymous posters. The replies list shows it only when Option.DisplayIP
        /// allows.
        /// </summary>
        private string _ipLocal;
        private DateTime _publishTime;
        private bool _viewLZ;
        /// <summary>
        /// Paging for the topic's own replies, separate from the board's PageInfo.
        /// </summary>
        private PagingEntity _page = new PagingEntity();

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// 楼层（列表中为序号）
        /// </summary>
        public int FloorNo
        {
            get { return _floorNo; }
            set { _floorNo = value; }
        }

        public int ClickCount
        {
            get { return _clickCount; }
            set { _clickCount = value; }
        }

        public int ReplyCount
        {
            get { return _replyCount; }
            set { _replyCount = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Author
        {
            get { return _author; }
            set { _author = value; }
        }

        public string LastReplyTime
        {
            get { return _lastReplyTime; }
            set { _lastReplyTime = value; }
        }

        public string LastAuthor
        {
            get { return _lastAuthor; }
            set { _lastAuthor = value; }
        }

        /// <summary>
        /// 所在版块
        /// </summary>
        public Theme Theme
        {
            get { return _theme; }
            set { _theme = value; }
        }

        public string TopicURL
        {
            get { return _topicURL; }
            set { _topicURL = value; }
        }

        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }

        /// <summary>
        /// 帖中图片地址
        /// </summary>
        public string MediaURL
        {
            get { return _mediaURL; }
            set { _mediaURL = value; }
        }

        /// <summary>
        /// 匿名发帖人的IP所在地
        /// </summary>
        public string IPLocal
        {
            get { return _ipLocal; }
            set { _ipLocal = value; }
        }

        public DateTime PublishTime
        {
            get { return _publishTime; }
            set { _publishTime = value; }
        }

        /// <summary>
        /// 只看楼主
        /// </summary>
        public bool ViewLZ
        {
            get { return _viewLZ; }
            set { _viewLZ = value; }
        }

        /// <summary>
        /// 帖子的分页信息
        /// </summary>
        public PagingEntity Page
        {
            get { return _page; }
            set { _page = value; }
        }
        #endregion

        public object Clone()
        {
            // MemberwiseClone copies the value fields, but the clone shares the same Theme and
            // Page objects, so changing the clone's paging also changes the original's.
            return this.MemberwiseClone();
        }
    }
}
