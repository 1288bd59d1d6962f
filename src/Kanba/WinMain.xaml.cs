/*
 * Main window that connects ViewerManager to the UI. On load it finds the plugins, and on close it
 * saves the options and forum data. Plugin events, which can come from background workers, are all
 * passed to App.InvokeMethod with a one-argument NormalDelegate that updates the window. The topic
 * list is filled item by item as the plugin reports topics, and the paging buttons follow the
 * current board's PageInfo. Favourites and recent topics are shown in the same list after any
 * running search has been asked to stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Dalledor.Soft.KanbaLib;

namespace Dalledor.Soft.Kanba
{
    /// <summary>
    /// 主窗口：插件的输入控件、帖子列表、帖子内容、侧栏和状态栏
    /// </summary>
    public partial class WinMain : Window
    {
        public WinMain()
        {
            InitializeComponent();

            // Gives the reply list the same Option object that Viewer.Save writes, so a DisplayIP
            // change made there persists.
            topicDetail.replyList.Option = App.Viewer.Option;
            App.Viewer.Loaded += new EventHandler<EventArgs>(Viewer_Loaded);
            App.Viewer.PluginChanged += new EventHandler(Viewer_PluginChanged);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading plugins raises PluginChanged and then Loaded, so both handlers have to be
            // attached in the constructor, before this runs.
            App.Viewer.Load();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Saves before the window closes, including each loaded plugin's recent lists and
            // current board.
            App.Viewer.Save();
        }

        #region 事件处理
        void Viewer_Loaded(object sender, EventArgs e)
        {
            // Attaches the UI handlers to every plugin, not only the current one, so they stay
            // attached after a switch.
            foreach (IViewHelper helper in App.Viewer.ViewHelperList)
            {
                helper.ThemeChanged += new ThemeEventHandler(Helper_ThemeChanged);
                helper.LoadingTopic += new TopicEventHandler(Helper_LoadingTopic);
                helper.SearchTopicCompleted += new ThemeEventHandler(Helper_SearchTopicCompleted);
                helper.Message += new MessageEventHandler(Helper_Message);
            }
        }

        void Viewer_PluginChanged(object sender, EventArgs e)
        {
            // The delegate takes one object, so changePlugin and the other handlers take an unused
            // argument.
            App.InvokeMethod(this, new App.NormalDelegate(changePlugin), null);
        }

        private void changePlugin(object obj)
        {
            inputHost.Content = App.Helper.InputControl;
            // Clearing also disables every paging button, because a null page disables all of
            // them.
            clearTopicList(null);
            //帖子内容属于原来的插件
            topicDetail.Visibility = Visibility.Collapsed;
        }

        void Helper_ThemeChanged(IViewHelper sender, Theme theme)
        {
            App.InvokeMethod(this, new App.NormalDelegate(clearTopicList), null);
        }

        void Helper_LoadingTopic(IViewHelper sender, Topic topic)
        {
            App.InvokeMethod(this, new App.NormalDelegate(addTopic), topic);
        }

        void Helper_SearchTopicCompleted(IViewHelper sender, Theme theme)
        {
            // Takes the paging from the sender's CurrentTheme, not from the theme argument.
            App.InvokeMethod(this, new App.NormalDelegate(setPagingButtons), sender.Forum.CurrentTheme.PageInfo);
        }

        void Helper_Message(IViewHelper sender, string message)
        {
            // Message also comes from the worker's catch block, so it arrives off the UI thread.
            App.InvokeMethod(this, new App.NormalDelegate(showMessage), message);
        }

        private void showMessage(object obj)
        {
            tbStatus.Text = obj as string;
        }
        #endregion

        #region 帖子列表
        private void clearTopicList(object obj)
        {
            topicList.Items.Clear();
            // A null page disables all four buttons.
            setPagingButtons(null);
        }

        private void addTopic(object obj)
        {
            topicList.Items.Add(obj);
        }

        /// <summary>
        /// 找到的分页才可点击
        /// </summary>
        private void setPagingButtons(object obj)
        {
            PagingEntity page = obj as PagingEntity;
            // A button is enabled only when its page exists. For example, a page with only
            // NextPage set enables only the next-page button.
            btnFirstPage.IsEnabled = page != null && page.FirstPage != null;
            btnPrvPage.IsEnabled = page != null && page.PreviousPage != null;
            btnNextPage.IsEnabled = page != null && page.NextPage != null;
            btnLastPage.IsEnabled = page != null && page.LastPage != null;
        }

        private void btnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            searchPage(App.Forum.CurrentTheme.PageInfo.FirstPage);
        }

        private void btnPrvPage_Click(object sender, RoutedEventArgs e)
        {
            searchPage(App.Forum.CurrentTheme.PageInfo.PreviousPage);
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            searchPage(App.Forum.CurrentTheme.PageInfo.NextPage);
        }

        private void btnLastPage_Click(object sender, RoutedEventArgs e)
        {
            searchPage(App.Forum.CurrentTheme.PageInfo.LastPage);
        }

        private void searchPage(PagingInfo page)
        {
            Theme theme = App.Forum.CurrentTheme;
            // Sets the page to load on the current board, then SearchTopicByTheme moves the board
            // to the front of the recent list and reloads it.
            theme.PageInfo.CurrentPage = page;
            App.Viewer.SearchTopicByTheme(theme);
        }

        /// <summary>
        /// 列出收藏或最近浏览的主题
        /// </summary>
        private void showTopics(List<Topic> topics)
        {
            // Asks running workers to stop first, so topics from an unfinished search are not
            // added to these lists.
            App.Viewer.StopSearchTopic();
            clearTopicList(null);
            foreach (Topic topic in topics)
            {
                topicList.Items.Add(topic);
            }
            topicDetail.Visibility = Visibility.Collapsed;
        }

        private void rightModule_MyTopicFavoritesClick(object sender, RoutedEventArgs e)
        {
            showTopics(App.Forum.TopicFavorites);
        }

        private void rightModule_ViewRencentTopicClick(object sender, RoutedEventArgs e)
        {
            showTopics(App.Forum.RecentTopicList);
        }
        #endregion

        #region 帖子内容
        private void topicList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Topic topic = topicList.SelectedItem as Topic;
            // Double-clicking empty space or a non-Topic row does nothing.
            if (topic == null) return;

            topicDetail.Visibility = Visibility.Visible;
            topicDetail.LoadTopicDetail(topic);
        }

        private void topicDetail_CloseButtonClick(object sender, RoutedEventArgs e)
        {
            topicDetail.Visibility = Visibility.Collapsed;
        }
        #endregion
    }
}
