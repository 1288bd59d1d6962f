/*
 * Finds plugin types in the application folder's DLLs, keeps one as current, and reads topic lists
 * and topic content on cancellable background workers. A plugin's SearchTopicList request reaches
 * SearchTopicByTheme only if that plugin is current. Each new request cancels the previous worker
 * of the same kind. The current board or topic is moved to the front of the Forum's recent list
 * before work starts, and Save writes the options and every loaded Forum.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 插件管理：查找并加载插件，在后台读取帖子列表和帖子内容
    /// </summary>
    public class ViewerManager
    {
        private List<IViewHelper> _viewHelperList = new List<IViewHelper>();
        private IViewHelper _currentHelper;
        private Option _option;
        /// <summary>
        /// One worker per kind. Starting a new one only asks the old worker to cancel, and the
        /// plugin must check for it, so the old worker can keep running for a while.
        /// </summary>
        private BackgroundWorker _searchWorker;
        private BackgroundWorker _topicWorker;

        public ViewerManager()
        {
            _option = Option.Load();
        }

        #region 属性
        public List<IViewHelper> ViewHelperList
        {
            get { return _viewHelperList; }
        }

        public IViewHelper CurrentHelper
        {
            get { return _currentHelper; }
        }

        public Option Option
        {
            get { return _option; }
        }
        #endregion

        #region 事件
        /// <summary>
        /// 插件查找完毕
        /// </summary>
        public event EventHandler<EventArgs> Loaded;

        /// <summary>
        /// 当前插件改变
        /// </summary>
        public event EventHandler PluginChanged;
        #endregion

        #region 加载插件
        /// <summary>
        /// 查找程序目录中各DLL里的插件，加载第一个
        /// </summary>
        public void Load()
        {
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                {
                    // Every concrete class in every DLL that implements IViewHelper is created
                    // through its parameterless constructor. A non-public constructor is allowed,
                    // but a class without one makes Activator throw.
                    if (!type.IsClass || type.IsAbstract || !typeof(IViewHelper).IsAssignableFrom(type)) continue;

                    // 插件类可以是 internal 的
                    IViewHelper helper = (IViewHelper)Activator.CreateInstance(type, true);
                    // The manager subscribes only to SearchTopicList; the UI subscribes to the
                    // other events after Loaded.
                    helper.SearchTopicList += new ThemeEventHandler(helper_SearchTopicList);
                    _viewHelperList.Add(helper);
                }
            }

            if (_viewHelperList.Count > 0)
            {
                // The first plugin found becomes current. With no plugins, CurrentHelper stays
                // null and Loaded is still raised.
                LoadPluginByName(_viewHelperList[0].ViewerName);
            }

            if (Loaded != null) Loaded(this, EventArgs.Empty);
        }

        void helper_SearchTopicList(IViewHelper sender, Theme theme)
        {
            // Requests from plugins that are not current are ignored.
            if (sender == _currentHelper)
            {
                SearchTopicByTheme(theme);
            }
        }

        /// <summary>
        /// 切换插件，插件只在第一次切换到时加载
        /// </summary>
        public void LoadPluginByName(string name)
        {
            IViewHelper helper = _viewHelperList.Find(p => p.ViewerName == name);
            if (helper == null) return;

            // Loading happens only while Forum is null, so switching back to a plugin keeps its
            // data in memory. A plugin with no saved file loads again on each switch.
            if (helper.Forum == null)
            {
                helper.Load();
            }
            _currentHelper = helper;

            if (PluginChanged != null) PluginChanged(this, EventArgs.Empty);
        }
        #endregion

        #region 读取帖子列表和帖子内容
        /// <summary>
        /// 读取版块的帖子列表
        /// </summary>
        public void SearchTopicByTheme(Theme theme)
        {
            // Reads the current plugin's Forum, so a plugin must be loaded first.
            if (_searchWorker != null) _searchWorker.CancelAsync();

            IViewHelper helper = _currentHelper;
            helper.Forum.CurrentTheme = theme;

            // 新的列表实例，使最近访问列表重新绑定后显示
            List<Theme> themes = new List<Theme>(helper.Forum.RecentThemeList);
            // Removes the board by Url, then puts it first: recent [A,B,C] with B chosen gives
            // [B,A,C]. Building a new list lets bindings see the change.
            themes.RemoveAll(p => p.Url == theme.Url);
            themes.Insert(0, theme);
            helper.Forum.RecentThemeList = themes;

            // Raised before the worker starts, so the UI clears the old list before new topics
            // arrive.
            helper.OnThemeChanged(theme);

            // autoRefresh is always false on this path.
            _searchWorker = runWorker(helper, theme);
        }

        /// <summary>
        /// 读取帖子内容
        /// </summary>
        public void ViewTopic(Topic topic)
        {
            if (_topicWorker != null) _topicWorker.CancelAsync();

            IViewHelper helper = _currentHelper;
            helper.Forum.CurrentTopic = topic;

            // Deduplicated by ID and edited in place. A topic with default ID 0 replaces any other
            // ID-0 entry.
            helper.Forum.RecentTopicList.RemoveAll(p => p.ID == topic.ID);
            helper.Forum.RecentTopicList.Insert(0, topic);

            helper.OnTopicSelected(topic);

            // The worker receives the Topic, and worker_DoWork tells it apart from a Theme by
            // type.
            _topicWorker = runWorker(helper, topic);
        }

        /// <summary>
        /// 停止读取
        /// </summary>
        public void StopSearchTopic()
        {
            if (_searchWorker != null) _searchWorker.CancelAsync();
            if (_topicWorker != null) _topicWorker.CancelAsync();
        }

        /// <summary>
        /// 在可取消的后台进程中读取版块（Theme）或帖子（Topic）
        /// </summary>
        private BackgroundWorker runWorker(IViewHelper helper, object target)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerSupportsCancellation = true;
            // No RunWorkerCompleted handler is attached; completion is reported through the
            // plugin's own events.
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerAsync(new object[] { helper, target });
            return worker;
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] args = (object[])e.Argument;
            IViewHelper helper = (IViewHelper)args[0];
            try
            {
                // Anything that is not a Theme is cast to Topic, so only those two types may be
                // passed to runWorker.
                if (args[1] is Theme)
                    helper.SearchTopic((Theme)args[1], false, (BackgroundWorker)sender, e);
                else
                    helper.ViewTopicDetail((Topic)args[1], (BackgroundWorker)sender, e);
            }
            catch (Exception ex)
            {
                // Errors from the plugin are caught here and reported on the worker thread as a
                // Message.
                helper.SendMessage(ex);
            }
        }
        #endregion

        /// <summary>
        /// 保存选项和各插件的论坛数据
        /// </summary>
        public void Save()
        {
            _option.Save();
            foreach (IViewHelper helper in _viewHelperList)
            {
                // Plugins never switched to have a null Forum and are skipped.
                if (helper.Forum != null) helper.Forum.Save();
            }
        }
    }
}
