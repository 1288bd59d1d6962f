/*
 * Shows the replies of one topic in a list with a context menu, and can read them aloud. After the
 * viewer loads, it subscribes to every helper's topic events. A topic selection clears the list
 * and disables the paging items. Each loaded reply is inserted at its floor position, and load
 * completion enables the paging items that the topic's page data allows. Menu items are looked up
 * by their CommandParameter string, and two of them rewrite that string at runtime: add/remove
 * favorites and start/stop reading. Clicks dispatch on that string. Paging sets the topic's
 * CurrentPage and reloads through App.Viewer.ViewTopic, while reading runs on a reused
 * BackgroundWorker that shares one SpeechSynthesizer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Speech.Synthesis;

using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;

using Dalledor.Soft.KanbaLib;

using HtmlAgilityPack;

namespace Dalledor.Soft.Kanba
{
    /// <summary>
    /// Interaction logic for TopicDetail.xaml
    /// </summary>
    public partial class TopicDetail : UserControl
    {
        public TopicDetail()
        {
            InitializeComponent();

            // Subscriptions wait for the viewer's Loaded event, when ViewHelperList is available.
            App.Viewer.Loaded += new EventHandler<EventArgs>(Viewer_Loaded);
        }

        void Viewer_Loaded(object sender, EventArgs e)
        {
            initEvent();
        }

        #region 事件处理
        private void initEvent()
        {
            foreach (IViewHelper helper in App.Viewer.ViewHelperList)
            {
                // Each helper gets all three handlers, so replies from whichever plugin is active
                // reach this control.
                helper.TopicSelected += new TopicEventHandler(Helper_TopicSelected);
                helper.LoadingReplyTopic += new TopicEventHandler(Helper_LoadingReplyTopic);
                helper.LoadTopicCompleted += new TopicEventHandler(Helper_LoadTopicCompleted);
            }
        }

        void Helper_LoadTopicCompleted(IViewHelper sender, Topic topic)
        {
            App.InvokeMethod(this, new App.NormalDelegate(loadTopicCompleted), topic);
        }

        private void loadTopicCompleted(object obj)
        {
            Topic topic = (Topic)obj;
            // When Page is null, the paging items stay disabled as topicSelected left them.
            if (topic.Page != null)
            {
                PagingEntity page = topic.Page;

                // Each paging item is enabled only when its page reference is non-null; for
                // example, a topic whose NextPage is null leaves the next-page item disabled.
                this.getMenuItemByCommandParameter(MenuItemCommandParameter.FirstPage).IsEnabled = !(page.FirstPage == null);
                this.getMenuItemByCommandParameter(MenuItemCommandParameter.PrvPage).IsEnabled = !(page.PreviousPage == null);
                this.getMenuItemByCommandParameter(MenuItemCommandParameter.NextPage).IsEnabled = !(page.NextPage == null);
                this.getMenuItemByCommandParameter(MenuItemCommandParameter.LastPage).IsEnabled = !(page.LastPage == null);
            }

            App.Helper.SendMessage("读取完毕!");
        }

        void Helper_TopicSelected(IViewHelper sender, Topic topic)
        {
            // NormalDelegate takes a single object, so the sender and topic are packed into an
            // array in the order that topicSelected unpacks them.
            object[] args = new object[] { sender, topic };
            App.InvokeMethod(this, new App.NormalDelegate(topicSelected), args);
        }

        private void topicSelected(object args)
        {
            // Clearing first means replies from the new topic, inserted by orderByTopic, never mix
            // with the old ones.
            this.replyList.Items.Clear();
            
            //禁用翻页按扭
            this.getMenuItemByCommandParameter(MenuItemCommandParameter.FirstPage).IsEnabled = false;
            this.getMenuItemByCommandParameter(MenuItemCommandParameter.PrvPage).IsEnabled = false;
            this.getMenuItemByCommandParameter(MenuItemCommandParameter.NextPage).IsEnabled = false;
            this.getMenuItemByCommandParameter(MenuItemCommandParameter.LastPage).IsEnabled = false;

            if (args != null)
            {
                object[] objs = (object[])args;
                IViewHelper helper = (IViewHelper)objs[0];
                Topic topic = (Topic)objs[1];
                // Favorites are matched here on both Title and TopicURL, while the menu click
                // handler matches on ID; a match shows the remove item, otherwise the add item.
                if (helper.Forum.TopicFavorites.Where(p => p.Title == topic.Title && p.TopicURL == topic.TopicURL).Count() > 0)
                {
                    this.displayAddToFavoritesMenuItem(false);
                }
                else
                    this.displayAddToFavoritesMenuItem(true);
            };
        }

        void Helper_LoadingReplyTopic(IViewHelper sender, Topic topic)
        {
            App.InvokeMethod(this, new App.NormalDelegate(orderByTopic), topic);
        }

        private void orderByTopic(object args)
        {
            Topic topic = (Topic)args;
            // FloorNo is 1-based and the index is capped at Count, so a reply that arrives early
            // is appended instead of failing. With 3 items, floor 2 goes to index 1, and floor 10
            // goes to index 3, the end.
            int index = topic.FloorNo - 1;
            if (index > this.replyList.Items.Count) index = this.replyList.Items.Count;
            this.replyList.Items.Insert(index, topic);
        }
        #endregion

        #region 加载主题
        
        public void LoadTopicDetail(Topic topic)
        {
            LoadTopicDetail(topic, false);
        }

        public void LoadTopicDetail(Topic topic, bool viewLZ)
        {
            // The view-LZ flag is stored on the topic itself, which is how Refresh later reloads
            // in the same mode.
            topic.ViewLZ = viewLZ;

            App.Viewer.ViewTopic(topic);
        }

        #endregion

        #region 添加/移取主题收藏
        private void displayAddToFavoritesMenuItem(bool display)
        {
            //在菜单上用 添加到收藏 和 从收藏中移除 二项交替显示
            MenuItem item = this.getMenuItemByCommandParameter(MenuItemCommandParameter.AddToFavorites);
            // One menu item alternates between the two parameters, so whichever of the two is
            // present is the one rewritten.
            if (item == null) item = this.getMenuItemByCommandParameter(MenuItemCommandParameter.RemoveFavorites);

            if (display)
            {
                item.Header = "添加到收藏";
                item.CommandParameter = MenuItemCommandParameter.AddToFavorites.ToString();
            }
            else
            {
                item.Header = "从收藏中移除";
                item.CommandParameter = MenuItemCommandParameter.RemoveFavorites.ToString();
            }
        }
        #endregion

        #region 关闭帖子内容按扭
        /// <summary>
        /// Event args of the custom CloseButtonClick event.
        /// </summary>
        public event RoutedEventHandler CloseButtonClick
        {
            add { this.AddHandler(CloseButtonClickEvent, value); }
            remove { this.RemoveHandler(CloseButtonClickEvent, value); }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The search is stopped before the list is cleared and the close event is raised to
            // the host.
            App.Viewer.StopSearchTopic();
            this.replyList.Items.Clear();
            this.RaiseEvent(new RoutedEventArgs(CloseButtonClickEvent));
        }

        public static readonly RoutedEvent CloseButtonClickEvent =
            EventManager.RegisterRoutedEvent("CloseButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TopicDetail));
        #endregion

        #region 根据命令参数取得菜单项
        /// <summary>
        /// 根据命令参数取得菜单项
        /// </summary>
        /// <param name="commandParameter"></param>
        /// <returns></returns>
        private MenuItem getMenuItemByCommandParameter(MenuItemCommandParameter commandParameter)
        {
            MenuItem item_current = null;
            MenuItem item;
            // Entries that are not MenuItem, such as separators, are skipped. The first item whose
            // CommandParameter equals the enum name as a string is returned, or null if none
            // matches.
            foreach (object obj in replyList.ContextMenu.Items)
            {
                if (obj is MenuItem)
                {
                    item = obj as MenuItem;
                    if (item.CommandParameter.Equals(commandParameter.ToString()))
                    {
                        item_current = item;
                        break;
                    }
                }

            }
            return item_current;
        }
        #endregion 

        #region 菜单项点击

        private void LVContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            Topic _currentTopic = App.Helper.Forum.CurrentTopic;
            // App.GetMICP turns the item's parameter string back into the enum for the switch.
            switch (App.GetMICP(item.CommandParameter.ToString()))
            {
                case MenuItemCommandParameter.Copy:
                    if (this.replyList.SelectedItem == null) return;
                    Topic topic_reply = this.replyList.SelectedItem as Topic;
                    // Copies the selected reply's content with spaces and line breaks trimmed from
                    // both ends.
                    Clipboard.SetText(topic_reply.Content.Trim(new char[] { ' ', '\r', '\n' }));
                    //消除图片下面的空行，得到
                    break;
                case MenuItemCommandParameter.Refresh:
                    // Reloads the current topic, keeping its view-LZ mode.
                    LoadTopicDetail(_currentTopic, _currentTopic.ViewLZ);
                    break;
                case MenuItemCommandParameter.AddToFavorites:
                    //判断 已收藏中是否 已经存在，重复添加
                    if (App.Helper.Forum.TopicFavorites.Find(p => p.ID == _currentTopic.ID) != null) return;
                    //添加
                    Topic add_favorites_topic = _currentTopic.Clone() as Topic;
                    //添加到 主题收藏夹中
                    App.Forum.SaveFavoriteTopic(add_favorites_topic);
                    // The duplicate check and the removal below both match favorites by ID; after
                    // a save the item switches to its remove form.
                    this.displayAddToFavoritesMenuItem(false);
                    break;
                case MenuItemCommandParameter.RemoveFavorites:
                    // Removal goes through App.Forum.TopicFavorites, while the lookup uses
                    // App.Helper.Forum.
                    Topic remove_favorites_topic = App.Helper.Forum.TopicFavorites.Find(p => p.ID == _currentTopic.ID);
                    if (remove_favorites_topic != null)
                    {
                        //从主题收藏夹中移除
                        App.Forum.TopicFavorites.Remove(remove_favorites_topic);
                        this.displayAddToFavoritesMenuItem(true);
                    }
                    break;
                case MenuItemCommandParameter.FirstPage:
                    // Each paging case sets CurrentPage and then jumps to Refresh, so moving to
                    // another page is a reload of the current topic at that page.
                    _currentTopic.Page.CurrentPage = _currentTopic.Page.FirstPage;
                    goto case MenuItemCommandParameter.Refresh;
                case MenuItemCommandParameter.PrvPage:
                    _currentTopic.Page.CurrentPage = _currentTopic.Page.PreviousPage;
                    goto case MenuItemCommandParameter.Refresh;
                case MenuItemCommandParameter.NextPage:
                    _currentTopic.Page.CurrentPage = _currentTopic.Page.NextPage;
                    goto case MenuItemCommandParameter.Refresh;
                case MenuItemCommandParameter.LastPage:
                    _currentTopic.Page.CurrentPage = _currentTopic.Page.LastPage;
                    goto case MenuItemCommandParameter.Refresh;
                case MenuItemCommandParameter.ViewLZ:
                    // The menu entry reuses the button handler, which ignores its arguments.
                    btnViewLZ_Click(null, null); 
                    break;
                case MenuItemCommandParameter.Top:
                    if (this.replyList.Items.Count > 0)
                    {
                        this.replyList.SelectedIndex = 0;
                        this.replyList.ScrollIntoView(this.replyList.SelectedItem);
                    }
                    break;
                case MenuItemCommandParameter.ReadTopic:
                    this.StartReadTopic();
                    break;
                case MenuItemCommandParameter.StopRead:
                    // Queued speech is cancelled, but the worker sees the cancel flag only between
                    // replies.
                    this._speechSynth.SpeakAsyncCancelAll();
                    this._readBackWorker.CancelAsync();
                    break;
                case MenuItemCommandParameter.OpenTopic:
                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("iexplore.exe");
                    // Opens the current page's URL in the named browser executable.
                    psi.Arguments = _currentTopic.Page.CurrentPage.PageUrl;
                    System.Diagnostics.Process.Start(psi);  
                    break;
            }
        }

        #endregion

        #region 读帖子

        /// <summary>
        /// 读帖子
        /// </summary>
        private BackgroundWorker _readBackWorker = null;
        private SpeechSynthesizer _speechSynth = null;

        private void StartReadTopic()
        {
            App.Helper.SendMessage("正在初始化语音...");
            // This pause runs on the UI thread before the synthesizer is set up.
            System.Threading.Thread.Sleep(300);

            // The synthesizer is created once. If the named voice is missing, it is dropped, so the
            // next attempt checks the voice again.
            if (_speechSynth == null)
            {
                _speechSynth = new SpeechSynthesizer();

                List<InstalledVoice> list = _speechSynth.GetInstalledVoices().ToList();
                if (list.Where(p => p.VoiceInfo.Name == "Microsoft Lili").Count() == 0)
                {
                    App.Helper.SendMessage("未找到中文语音，无法进行朗读！");
                    _speechSynth = null;
                    return;
                }

                // The voice is selected only once, when the synthesizer is first created.
                _speechSynth.SelectVoice("Microsoft Lili");
            }



            // The worker and its three handlers are set up once and reused for every later read.
            if (_readBackWorker == null)
            {
                _readBackWorker = new BackgroundWorker();
                _readBackWorker.WorkerReportsProgress = true;
                _readBackWorker.WorkerSupportsCancellation = true;

                _readBackWorker.DoWork += new DoWorkEventHandler(_readBackWorker_DoWork);
                _readBackWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_readBackWorker_RunWorkerCompleted);
                _readBackWorker.ProgressChanged += new ProgressChangedEventHandler(_readBackWorker_ProgressChanged);
            }

            //改变菜单项显示信息
            ConvertSpeechMenu(true);

            // RunWorkerAsync throws if the worker is still busy from an earlier read. The worker
            // gets a copy of the replies, as the list belongs to the UI thread.
            _readBackWorker.RunWorkerAsync(this.replyList.Items.OfType<Topic>().ToList());
        }

        void _readBackWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }


        void _readBackWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The message is sent from the worker thread, not the UI thread.
            App.Helper.SendMessage("开始朗读");
            this.readTopicContent((List<Topic>)e.Argument);
        }

        /// <summary>
        /// Runs on the worker thread. It walks the copy of replyList.Items and speaks
        /// synchronously, so each Speak call blocks until that reply is finished. Cancellation is
        /// checked only between replies.
        /// </summary>
        private void readTopicContent(List<Topic> topics)
        {
            try
            {
                HtmlDocument doc = new HtmlDocument();
                foreach (Topic topic in topics)
                {
                    if (_readBackWorker.CancellationPending)
                    {
                        break;
                    }

                    _readBackWorker.ReportProgress(1, topic);
                    // Each reply is spoken as its floor number, a 500 ms pause, then its text,
                    // then a 1000 ms pause.
                    _speechSynth.Speak(string.Format("{0}楼", topic.FloorNo));
                    Thread.Sleep(500);

                    // Content is HTML, so loading it and taking InnerText speaks the text without
                    // tags; the one HtmlDocument is reloaded for each reply.
                    doc.LoadHtml(topic.Content);
                    _speechSynth.Speak(doc.DocumentNode.InnerText);
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop and is reported; the worker still completes, so the
                // menu is restored.
                App.Helper.SendMessage(ex);
            }
        }

        void _readBackWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after a finished, cancelled or failed read, turning the menu item back to start
            // reading.
            this.ConvertSpeechMenu(false);
        }

        private void ConvertSpeechMenu(bool read)
        {
            // The read/stop item is found by position, second from last, rather than by parameter,
            // since its parameter flips between the two values.
            MenuItem item = this.replyList.ContextMenu.Items[this.replyList.ContextMenu.Items.Count - 2] as MenuItem;
            if (read)
            {
                item.CommandParameter = MenuItemCommandParameter.StopRead.ToString();
                item.Header = "停止朗读";
            }
            else
            {
                item.CommandParameter = MenuItemCommandParameter.ReadTopic.ToString();
                item.Header = "开始朗读";
            }
        }
        #endregion

        #region 查看主题
        private void btnPrvReply_Click(object sender, RoutedEventArgs e)
        {
            this.replyList.PrvTopic();
        }

        private void btnNextReply_Click(object sender, RoutedEventArgs e)
        {
            this.replyList.NextTopic();
        }

        private void btnViewLZ_Click(object sender, RoutedEventArgs e)
        {
            Topic topic = App.Helper.Forum.CurrentTopic;
            // When the topic has page data, the current page's PageUrl is cleared and the list
            // emptied before reloading with viewLZ set to true.
            if (topic.Page != null) topic.Page.CurrentPage.PageUrl = null;
            this.replyList.Items.Clear();
            LoadTopicDetail(topic, true);
        }
        #endregion
    }
}
