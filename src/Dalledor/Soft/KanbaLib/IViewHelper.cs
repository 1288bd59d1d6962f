/*
 * Contract between the host and a forum plugin: identity, author, saved Forum data, an input
 * control, the events that drive list and topic loading, and the two worker entry points.
 * ViewerManager listens to SearchTopicList and starts SearchTopic on a BackgroundWorker. WinMain
 * listens to the progress events to fill the topic list and status bar.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// The sender is typed as IViewHelper, so handlers can reach the plugin's Forum directly, as
    /// WinMain does for paging.
    /// </summary>
    public delegate void ThemeEventHandler(IViewHelper sender, Theme theme);
    public delegate void TopicEventHandler(IViewHelper sender, Topic topic);
    public delegate void MessageEventHandler(IViewHelper sender, string message);

    /// <summary>
    /// 论坛插件
    /// </summary>
    public interface IViewHelper
    {
        string ViewerName { get; }
        AuthorInfo AuthorInfo { get; }
        Forum Forum { get; }

        /// <summary>
        /// 插件的输入控件，显示在主窗口上方
        /// </summary>
        UserControl InputControl { get; }

        #region 事件
        /// <summary>
        /// 请求查看版块的帖子列表
        /// </summary>
        event ThemeEventHandler SearchTopicList;
        event ThemeEventHandler ThemeChanged;
        event ThemeEventHandler SearchTopicCompleted;
        event TopicEventHandler LoadingTopic;
        event TopicEventHandler TopicSelected;
        event TopicEventHandler LoadingReplyTopic;
        event TopicEventHandler LoadTopicCompleted;
        event MessageEventHandler Message;
        #endregion

        void Load();
        /// <summary>
        /// Both methods run on a cancellable BackgroundWorker thread, with that worker and its
        /// DoWorkEventArgs passed in. Implementations are expected to check for cancellation and to
        /// report results through events, not return values.
        /// </summary>
        void SearchTopic(Theme theme, bool autoRefresh, BackgroundWorker b, DoWorkEventArgs e);
        void ViewTopicDetail(Topic topic, BackgroundWorker b, DoWorkEventArgs e);

        /// <summary>
        /// Public raisers, so the host can fire these events on the plugin's behalf.
        /// </summary>
        void OnSearchTopicList(Theme theme);
        void OnThemeChanged(Theme theme);
        void OnTopicSelected(Topic topic);
        void SendMessage(string message);
        void SendMessage(Exception ex);
    }
}
