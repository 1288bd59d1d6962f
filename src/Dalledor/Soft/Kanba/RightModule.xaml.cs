/*
 * A side panel that configures itself only after the viewer raises Loaded, because the plugin list
 * and the current helper come from App.Viewer and App.Helper. On load it subscribes to plugin
 * changes and to every helper's topic search, fills the plugin combo box, and shows the active
 * helper's author info and the recent-theme list from App.Forum. Picking a plugin in the combo box
 * loads that plugin by name. The links re-run a recent theme search, clear the shared recent list,
 * open settings or a feedback page, or raise bubbling routed events for the host to handle.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

using Dalledor.Soft.KanbaLib;

namespace Dalledor.Soft.Kanba
{
    /// <summary>
    /// Interaction logic for RightModule.xaml
    /// </summary>
    public partial class RightModule : UserControl
    {
        public RightModule()
        {
            InitializeComponent();

            // All setup is deferred to the viewer's Loaded event rather than done here.
            App.Viewer.Loaded += new EventHandler<EventArgs>(Viewer_Loaded);
        }

        void Viewer_Loaded(object sender, EventArgs e)
        {
            initEvent();
            // Like the other UI updates in this class, the list setup goes through
            // App.InvokeMethod with a null argument.
            App.InvokeMethod(this, new App.NormalDelegate(initViewerList), null);

            // No PluginChanged event arrives for the plugin that is already active at load, so the
            // handler is called directly with nulls to fill the author fields and recent list
            // once.
            Viewer_PluginChanged(null, null);
        }

        #region 事件处理
        private void initEvent()
        {
            App.Viewer.PluginChanged += new EventHandler(Viewer_PluginChanged);

            // Every helper is subscribed, not only the current one, so a search from any plugin
            // refreshes the recent list.
            foreach (IViewHelper helper in App.Viewer.ViewHelperList)
            {
                helper.SearchTopicList += new ThemeEventHandler(Helper_SearchTopicList);
            }
        }

        private void initViewerList(object obj)
        {
            //插件切换
            List<IViewHelper> helperList = App.Viewer.ViewHelperList;
            cmbViewerList.ItemsSource = helperList;
            // ViewerName serves as both the display text and the selected value, so the current
            // helper can be selected below by its name alone.
            cmbViewerList.DisplayMemberPath = "ViewerName";
            cmbViewerList.SelectedValuePath = "ViewerName";

            if (!string.IsNullOrEmpty(App.Helper.ViewerName))
            {
                try
                {
                    cmbViewerList.SelectedValue = App.Helper.ViewerName;
                }
                catch (Exception ex)
                {
                    // A failed selection is reported through SendMessage instead of ending the
                    // setup, so the SelectionChanged handler below is still attached.
                    App.Helper.SendMessage(ex);
                }
            }
            //插件切换代码设置应放于此，以避免 再次加载数据贴时引发 加载新插件
            cmbViewerList.SelectionChanged += new SelectionChangedEventHandler(cmbViewerList_SelectionChanged);
        }

        void Viewer_PluginChanged(object sender, EventArgs e)
        {
            // Both arguments are ignored here, which lets Viewer_Loaded call this with nulls.
            App.InvokeMethod(this, new App.NormalDelegate(changePlugin), null);
        }

        private void changePlugin(object obj)
        {
            // Author details are read from App.Helper, the currently active helper.
            tb_AuthorName.Text = App.Helper.AuthorInfo.Name;
            tb_AuthorMemo.Text = App.Helper.AuthorInfo.Memo;
            bindRencentVisitTiebaList(null);
        }

        void Helper_SearchTopicList(IViewHelper sender, Theme theme)
        {
            // A search from any helper only re-binds the recent list; the theme argument is not
            // used.
            App.InvokeMethod(this, new App.NormalDelegate(bindRencentVisitTiebaList), null);
        }
        #endregion

        #region Recently Visited Tieba List
        //绑定最近访问的列表
        private void bindRencentVisitTiebaList(Object obj)
        {
            // An empty list is bound as a null ItemsSource rather than as the empty list.
            if (App.Forum.RecentThemeList.Count == 0) recentTiebaList.ItemsSource = null;
            else recentTiebaList.ItemsSource = App.Forum.RecentThemeList;
        }

        private void LinkLabel_Click(object sender, RoutedEventArgs e)
        {
            LinkLabel link = e.Source as LinkLabel;
            string name = link.Content.ToString();
            // The link's Content is used as the theme name; the first recent theme whose Name
            // matches exactly is searched, and a name with no match does nothing.
            Theme theme = App.Forum.RecentThemeList.Find(p => p.Name == name);
            if (theme != null)
            {
                App.Viewer.SearchTopicByTheme(theme);
            }

        }

        private void RemoveTiebaButton_Click(object sender, RoutedEventArgs e)
        {
            // This clears the shared list held by App.Forum, not just the view, and the rebind
            // then sets ItemsSource to null.
            App.Forum.RecentThemeList.Clear();
            this.bindRencentVisitTiebaList(null);
        }


        /// <summary>
        /// Event args of the custom ViewRencentTopicClick event.
        /// </summary>
        public event RoutedEventHandler ViewRencentTopicClick
        {
            add { this.AddHandler(ViewRencentTopicClickEvent, value); }
            remove { this.RemoveHandler(ViewRencentTopicClickEvent, value); }
        }

        private void ViewRencentTopicLink_Click(object sender, RoutedEventArgs e)
        {
            // The clicked link is passed as the event source, so handlers up the tree can tell
            // which link was clicked; MyTopicFavoritesClick is raised without a source.
            this.RaiseEvent(new RoutedEventArgs(ViewRencentTopicClickEvent, sender));
        }

        /// <summary>
        /// With the Bubble strategy, a containing element can attach a handler through AddHandler
        /// or the event accessor above.
        /// </summary>
        public static readonly RoutedEvent ViewRencentTopicClickEvent =
            EventManager.RegisterRoutedEvent("ViewRencentTopicClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RightModule));

        #endregion

        #region MyTopicFavorites Event
        /// <summary>
        /// Event args of the custom MyTopicFavoritesClick event.
        /// </summary>
        public event RoutedEventHandler MyTopicFavoritesClick
        {
            add { this.AddHandler(MyTopicFavoritesClickEvent, value); }
            remove { this.RemoveHandler(MyTopicFavoritesClickEvent, value); }
        }

        private void MyTopicFavoritesLink_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(MyTopicFavoritesClickEvent));
        }

        public static readonly RoutedEvent MyTopicFavoritesClickEvent =
            EventManager.RegisterRoutedEvent("MyTopicFavoritesClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RightModule));
        #endregion

        private void FeedbackLink_Click(object sender, RoutedEventArgs e)
        {
            string tieba_url = "http://tieba.baidu.com/f?kz=612784553";
            // Starts the named browser executable with the page address as its only argument.
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("iexplore.exe");
            psi.Arguments = tieba_url;
            System.Diagnostics.Process.Start(psi);  
        }

        private void SettingsLink_Click(object sender, RoutedEventArgs e)
        {
            WinOption option = new WinOption();
            // ShowDialog blocks this handler until the options window closes.
            option.ShowDialog();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void cmbViewerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The viewer resolves the plugin by the same name the combo box displays.
            string viewerName = (cmbViewerList.SelectedItem as IViewHelper).ViewerName;
            App.Viewer.LoadPluginByName(viewerName);
        }

        /// <summary>
        /// 加载贴吧插件
        /// </summary>
        private void TiebaViewer_Click(object sender, RoutedEventArgs e)
        {
            // Loads a plugin by a fixed name, independent of the combo box selection.
            App.Viewer.LoadPluginByName("百度贴吧");
        }


    }
}
