/*
 * Holds a list's paging links. Each page is a PagingInfo holding one URL. A page reference left
 * null means that page does not exist, and WinMain enables a paging button only when its page is
 * not null.
 */
namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 一个分页的地址
    /// </summary>
    public class PagingInfo
    {
        private string _pageUrl;

        public string PageUrl
        {
            get { return _pageUrl; }
            set { _pageUrl = value; }
        }
    }

    /// <summary>
    /// 分页信息：当前页、首页、上一页、下一页、尾页；没有的页为 null
    /// </summary>
    public class PagingEntity
    {
        /// <summary>
        /// Current and first page start as empty objects, so the first-page button is enabled even
        /// if a plugin never sets FirstPage. Previous, next and last start null and so stay
        /// disabled.
        /// </summary>
        private PagingInfo _currentPage = new PagingInfo();
        private PagingInfo _firstPage = new PagingInfo();
        private PagingInfo _previousPage;
        private PagingInfo _nextPage;
        private PagingInfo _lastPage;

        public PagingInfo CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; }
        }

        public PagingInfo FirstPage
        {
            get { return _firstPage; }
            set { _firstPage = value; }
        }

        public PagingInfo PreviousPage
        {
            get { return _previousPage; }
            set { _previousPage = value; }
        }

        public PagingInfo NextPage
        {
            get { return _nextPage; }
            set { _nextPage = value; }
        }

        public PagingInfo LastPage
        {
            get { return _lastPage; }
            set { _lastPage = value; }
        }
    }
}
