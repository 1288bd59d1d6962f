/*
 * A forum board, identified by its Url, with paging state for its topic list. Boards are stored in
 * Forum.RecentThemeList and in Forum.CurrentTheme, so they are serialized with XmlSerializer.
 */
using System;

namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 版块（贴吧）
    /// </summary>
    public class Theme
    {
        private string _name;
        private string _url;
        /// <summary>
        /// Defaults to DateTime.MinValue until a value is set.
        /// </summary>
        private DateTime _recentBrowseDate;
        /// <summary>
        /// Shared by reference wherever this Theme is referenced, so WinMain's paging buttons
        /// change the same object the plugin reads.
        /// </summary>
        private PagingEntity _pageInfo = new PagingEntity();

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public DateTime RecentBrowseDate
        {
            get { return _recentBrowseDate; }
            set { _recentBrowseDate = value; }
        }

        /// <summary>
        /// 帖子列表的分页信息
        /// </summary>
        public PagingEntity PageInfo
        {
            get { return _pageInfo; }
            set { _pageInfo = value; }
        }
    }
}
