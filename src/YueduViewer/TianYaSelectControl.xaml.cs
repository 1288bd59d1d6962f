/*
 * Shows a drop-down of fixed forum boards, each a Theme holding a name and a list-page address.
 * Picking a board with an address sends it to the helper's OnSearchTopicList. When the helper
 * raises ThemeChanged, the list is moved to the entry whose Url matches the new theme. The combo
 * box uses Name for display and Url as the selected value, and both the change handler and the
 * theme sync rely on that pairing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Dalledor.Soft.KanbaLib;
namespace YueduViewer
{
    /// <summary>
    /// TianYaSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class TianYaSelectControl : UserControl
    {
        private IViewHelper _helper = null;
        public TianYaSelectControl(IViewHelper helper)
        {
            InitializeComponent();
            _helper = helper;
            // Subscribing before bindCombobox means a theme change can be queued before the list
            // has items, but it only runs later on the dispatcher.
            _helper.ThemeChanged += new ThemeEventHandler(_helper_ThemeChanged);
            bindCombobox();
        }

        void _helper_ThemeChanged(IViewHelper sender, Theme theme)
        {
            // The theme is applied at idle priority on the UI thread, so handlers raised from
            // another thread do not touch the combo box directly.
            this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new  NormalDelegate(selectTheme),theme);
        }
        private void selectTheme(object obj)
        {
            // This selects by value, so it relies on SelectedValuePath being "Url"; a theme whose
            // Url is not in the list does not select any of these boards.
            cmbForum.SelectedValue = ((Theme)obj).Url;
        }
        private void bindCombobox()
        {
            List<Theme> lst = new List<Theme>();
            // The placeholder has a null Url and the separator row below has an empty one, so the
            // change handler stops for both and neither starts a search.
            lst.Add(new Theme() { Name = "请选择......", Url = null });
            lst.Add(new Theme() { Name = "娱乐八卦", Url = "http://www.tianya.cn/publicforum/articleslist/0/funinfo.shtml" });
            lst.Add(new Theme() { Name = "天涯杂谈", Url = "http://www.tianya.cn/publicforum/articleslist/0/free.shtml" });
            lst.Add(new Theme() { Name = "情感天地", Url = "http://www.tianya.cn/publicforum/articleslist/0/feeling.shtml" });
            lst.Add(new Theme() { Name = "时尚资讯", Url = "http://www.tianya.cn/publicforum/articleslist/0/no11.shtml" });
            lst.Add(new Theme() { Name = "经济论坛", Url = "http://www.tianya.cn/publicforum/articleslist/0/develop.shtml" });
            lst.Add(new Theme() { Name = "莲蓬鬼话", Url = "http://www.tianya.cn/techforum/articleslist/0/16.shtml" });
            lst.Add(new Theme() { Name = "房产观澜", Url = "http://www.tianya.cn/new/publicforum/ArticlesList.asp?stritem=house" });
            lst.Add(new Theme() { Name = "股市论谈", Url = "http://www.tianya.cn/publicforum/articleslist/0/stocks.shtml" });
            lst.Add(new Theme() { Name = "开心乐园", Url = "http://www.tianya.cn/techforum/articleslist/0/14.shtml" });
            lst.Add(new Theme() { Name = "--------------------------------------------------------------", Url = "" });
            lst.Add(new Theme() { Name = "国际观察", Url = "http://www.tianya.cn/publicforum/articleslist/0/worldlook.shtml" });
            lst.Add(new Theme() { Name = "影视评论", Url = "http://www.tianya.cn/publicforum/articleslist/0/filmtv.shtml" });
            lst.Add(new Theme() { Name = "煮酒论史", Url = "http://www.tianya.cn/publicforum/articleslist/0/no05.shtml" });
            lst.Add(new Theme() { Name = "天涯真我", Url = "http://www.tianya.cn/publicforum/articleslist/0/tianyamyself.shtml" });
            lst.Add(new Theme() { Name = "天涯时空", Url = "http://www.tianya.cn/publicforum/articleslist/0/news.shtml" });
            lst.Add(new Theme() { Name = "一路同行", Url = "http://www.tianya.cn/publicforum/articleslist/0/motss.shtml" });
            lst.Add(new Theme() { Name = "饮食男女", Url = "http://www.tianya.cn/techforum/articleslist/0/96.shtml" });
            lst.Add(new Theme() { Name = "汽车时代", Url = "http://www.tianya.cn/publicforum/articleslist/0/cars.shtml" });
            lst.Add(new Theme() { Name = "职场天地", Url = "http://www.tianya.cn/publicforum/articleslist/0/no20.shtml" });
            lst.Add(new Theme() { Name = "华为", Url = "http://www.tianya.cn/techforum/articleslist/0/516.shtml" });
            lst.Add(new Theme() { Name = "旅游休闲", Url = "http://www.tianya.cn/publicforum/articleslist/0/travel.shtml" });
            lst.Add(new Theme() { Name = "我的大学", Url = "http://www.tianya.cn/publicforum/articleslist/0/university.shtml" });
            lst.Add(new Theme() { Name = "球迷一家", Url = "http://www.tianya.cn/publicforum/articleslist/0/fans.shtml" });
            lst.Add(new Theme() { Name = "篮球公园", Url = "http://www.tianya.cn/publicforum/articleslist/0/basketball.shtml" });

            cmbForum.ItemsSource = lst;
            cmbForum.DisplayMemberPath = "Name";
            cmbForum.SelectedValuePath = "Url";
            // The placeholder is selected first so no board is loaded when the control opens.
            cmbForum.SelectedItem = lst[0];
            
        }
        //定义一个委托类型
        public delegate void NormalDelegate(object arg);

        private void cmbForum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and the cast below would then fail on
            // a null item.
            if (cmbForum.SelectedIndex < 0) return;

            Theme theme = (Theme)cmbForum.SelectedItem;

            if (string.IsNullOrEmpty(theme.Url))
                return;

            // Re-selecting the board whose address matches the helper's current theme does not
            // reload it.
            if (_helper.Forum.CurrentTheme.Url == theme.Url)
                return;

            // The browse time is set on the shared list entry itself, so it is kept if the same
            // board is picked again later.
            theme.RecentBrowseDate = DateTime.Now;
            _helper.OnSearchTopicList(theme);
        }
    }
}
