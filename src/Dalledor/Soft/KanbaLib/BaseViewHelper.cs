/*
 * Base class for forum plugins. It keeps the plugin's name, author info, saved Forum data and
 * input control, and raises every IViewHelper event with the plugin itself as sender. Derived
 * plugins implement SearchTopic and ViewTopicDetail. ViewerManager runs both on a background
 * worker, and they report progress through the protected On* methods. Load must run before Forum
 * is used, because it fills Forum from the XML data file named after ViewerName.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 插件基类：保存论坛数据，以插件自身为 sender 引发各事件
    /// </summary>
    public abstract class BaseViewHelper : IViewHelper
    {
        /// <summary>
        /// viewerName is both the key ViewerManager uses to find the plugin and the data file name
        /// used by Load, so it should be unique among plugins.
        /// </summary>
        public BaseViewHelper(string viewerName)
        {
            _viewerName = viewerName;
        }

        #region 属性
        private string _viewerName;
        /// <summary>
        /// Only the reference is read-only; a derived plugin fills in the author's fields on this
        /// instance.
        /// </summary>
        private AuthorInfo _authorInfo = new AuthorInfo();
        /// <summary>
        /// Stays null until Load runs. It is also null after Load when the plugin has no saved
        /// file, and ViewerManager.LoadPluginByName then calls Load again on the next switch.
        /// </summary>
        private Forum _forum;
        private UserControl _inputControl;

        public string ViewerName
        {
            get { return _viewerName; }
        }

        public AuthorInfo AuthorInfo
        {
            get { return _authorInfo; }
        }

        public Forum Forum
        {
            get { return _forum; }
            set { _forum = value; }
        }

        public UserControl InputControl
        {
            get { return _inputControl; }
        }

        /// <summary>
        /// The host puts InputControl into the main window when the plugin becomes current, so a
        /// derived plugin has to set it before that switch.
        /// </summary>
        protected void SetInputControl(UserControl control)
        {
            _inputControl = control;
        }
        #endregion

        #region 事件
        public event EventHandler Loading;
        public event ThemeEventHandler SearchTopicList;
        public event ThemeEventHandler ThemeChanged;
        public event ThemeEventHandler SearchTopicCompleted;
        public event TopicEventHandler LoadingTopic;
        public event TopicEventHandler TopicSelected;
        public event TopicEventHandler LoadingReplyTopic;
        public event TopicEventHandler LoadTopicCompleted;
        public event MessageEventHandler Message;

        /// <summary>
        /// Each raiser checks for null and then invokes, so raising an event with no subscribers
        /// does nothing. The three public raisers are the ones listed on IViewHelper, which lets
        /// ViewerManager and the UI trigger them; the protected ones are meant for the derived
        /// plugin's own search and load code.
        /// </summary>
        protected void OnLoading()
        {
            if (Loading != null) Loading(this, EventArgs.Empty);
        }

        public void OnSearchTopicList(Theme theme)
        {
            if (SearchTopicList != null) SearchTopicList(this, theme);
        }

        public void OnThemeChanged(Theme theme)
        {
            if (ThemeChanged != null) ThemeChanged(this, theme);
        }

        protected void OnSearchTopicCompleted(Theme theme)
        {
            if (SearchTopicCompleted != null) SearchTopicCompleted(this, theme);
        }

        protected void OnLoadingTopic(Topic topic)
        {
            if (LoadingTopic != null) LoadingTopic(this, topic);
        }

        public void OnTopicSelected(Topic topic)
        {
            if (TopicSelected != null) TopicSelected(this, topic);
        }

        protected void OnLoadingReplyTopic(Topic topic)
        {
            if (LoadingReplyTopic != null) LoadingReplyTopic(this, topic);
        }

        protected void OnLoadTopicCompleted(Topic topic)
        {
            if (LoadTopicCompleted != null) LoadTopicCompleted(this, topic);
        }

        /// <summary>
        /// Can be called from the worker thread, for example from ViewerManager's catch block, so
        /// Message handlers must handle the thread switch themselves.
        /// </summary>
        public void SendMessage(string message)
        {
            if (Message != null) Message(this, message);
        }

        /// <summary>
        /// Only ex.Message is passed on; the stack trace and inner exceptions are dropped.
        /// </summary>
        public void SendMessage(Exception ex)
        {
            SendMessage(ex.Message);
        }
        #endregion

        /// <summary>
        /// 加载插件：读取保存的论坛数据
        /// </summary>
        public virtual void Load()
        {
            // Replaces Forum outright, and the result is null when no file exists for ViewerName.
            Forum = Forum.Load(ViewerName);
        }

        public abstract void SearchTopic(Theme theme, bool autoRefresh, BackgroundWorker b, DoWorkEventArgs e);

        public abstract void ViewTopicDetail(Topic topic, BackgroundWorker b, DoWorkEventArgs e);
    }
}
