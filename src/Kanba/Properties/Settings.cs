/*
 * User-scoped application settings. The only setting is the skin XAML path, which defaults to
 * "Skins/Default.xaml".
 */
namespace Dalledor.Soft.Kanba.Properties
{
	/// <summary>
	/// 用户设置
	/// </summary>
	internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
	{
		/// <summary>
		/// Synchronized wraps the single shared instance so it can be used from more than one
		/// thread.
		/// </summary>
		private static Settings defaultInstance = ((Settings)(System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default
		{
			get { return defaultInstance; }
		}

		/// <summary>
		/// 皮肤XAML，默认为第一个皮肤
		/// </summary>
		[System.Configuration.UserScopedSetting()]
		[System.Configuration.DefaultSettingValue("Skins/Default.xaml")]
		public string Skin
		{
			get { return ((string)(this["Skin"])); }
			set { this["Skin"] = value; }
		}
	}
}
