/*
 * Holds application-wide static state: a viewer manager and a table of skin names mapped to
 * relative XAML paths. At startup the saved skin path is loaded as a merged resource dictionary
 * before base startup runs.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;
using Dalledor.Soft.Kanba.Properties;
using Dalledor.Soft.KanbaLib;

namespace Dalledor.Soft.Kanba
{
	public partial class App : System.Windows.Application
	{
		private static ViewerManager _viewer = new ViewerManager();
		private static NameValueCollection _skins = createSkins();

		#region 插件
		/// <summary>
		/// 插件管理
		/// </summary>
		public static ViewerManager Viewer
		{
			get { return _viewer; }
		}

		/// <summary>
		/// 当前插件
		/// </summary>
		public static IViewHelper Helper
		{
			get { return _viewer.CurrentHelper; }
		}

		/// <summary>
		/// 当前插件的论坛数据
		/// </summary>
		public static Forum Forum
		{
			// Reads through the current helper on each access, so it follows whichever helper is
			// current.
			get { return Helper.Forum; }
		}
		#endregion

		#region 皮肤
		/// <summary>
		/// 皮肤：显示名称 -> 皮肤XAML，第一个为默认皮肤
		/// </summary>
		public static NameValueCollection Skins
		{
			get { return _skins; }
		}

		private static NameValueCollection createSkins()
		{
			NameValueCollection skins = new NameValueCollection();
			skins.Add("默认", "Skins/Default.xaml");
			skins.Add("夜间", "Skins/Night.xaml");
			return skins;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			//应用保存的皮肤
			ResourceDictionary res = new ResourceDictionary();
			// The saved skin must be a relative path to a compiled resource dictionary; a null
			// value makes the Uri constructor throw.
			res.MergedDictionaries.Add(
				Application.LoadComponent(
				new Uri(Settings.Default.Skin, UriKind.Relative))
				as ResourceDictionary);
			this.Resources = res;

			base.OnStartup(e);
		}
		#endregion

		#region 线程调用
		public delegate void NormalDelegate(object arg);

		/// <summary>
		/// 在目标控件的线程上执行方法
		/// </summary>
		public static void InvokeMethod(DispatcherObject target, NormalDelegate method, object arg)
		{
			// BeginInvoke queues the call and returns at once, so the method runs later on the
			// target's thread.
			target.Dispatcher.BeginInvoke(DispatcherPriority.Normal, method, arg);
		}
		#endregion

		/// <summary>
		/// 由名称取得菜单项命令参数
		/// </summary>
		public static MenuItemCommandParameter GetMICP(string name)
		{
			// Case-sensitive; unknown names throw ArgumentException.
			return (MenuItemCommandParameter)Enum.Parse(typeof(MenuItemCommandParameter), name);
		}
	}
}
