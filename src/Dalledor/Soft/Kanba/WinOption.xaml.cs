/*
 * Lets the user toggle IP display and preview skins, applying each selected skin to the whole
 * application at once. Choosing a skin that differs from the saved one sets a flag. Closing
 * without saving reloads the saved skin. Saving stores the choice, persists the settings and
 * viewer options, then closes.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Dalledor.Soft.Kanba.Properties;

namespace Dalledor.Soft.Kanba
{
	/// <summary>
	/// WinOption.xaml 的交互逻辑
	/// </summary>
	public partial class WinOption : Window
	{
		public WinOption()
		{
			InitializeComponent();
		}

		private Settings appSettings = Settings.Default;
		private bool _needRecoverSkin = false;

		private void btnSave_Click(object sender, RoutedEventArgs e)
		{
			// IsChecked is nullable, so an indeterminate checkbox is stored as null.
			App.Viewer.Option.DisplayIP = chkDisplayIP.IsChecked;

			// With no skin selected the saved skin stays.
			ListBoxItem item = (ListBoxItem)this.cmbSkins.SelectedItem;
			if (item != null) appSettings.Skin = item.Tag as string;
			appSettings.Save();

			App.Viewer.Save();

			// Clearing the flag first keeps Window_Closing from reverting the skin that was just
			// saved.
			this._needRecoverSkin = false;
			btnClose_Click(null, null);
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// With no stored value the checkbox keeps its default state.
				if (App.Viewer.Option.DisplayIP.HasValue)
				{
					chkDisplayIP.IsChecked = App.Viewer.Option.DisplayIP;
				}
			}
			catch
			{
			}

			BuildSkinsMenu();
		}

		private void BuildSkinsMenu()
		{
			cmbSkins.Items.Clear();
			// The handler is attached before items are added, so selecting the saved skin in the
			// loop already fires it, which applies that skin and clears the recovery flag.
			cmbSkins.SelectionChanged +=
				new SelectionChangedEventHandler(cmbSkins_SelectionChanged);

			NameValueCollection skins = App.Skins;
			foreach (var key in skins.AllKeys)
			{
				ListBoxItem skinMenu = new ListBoxItem();
				skinMenu.Content = key;
				skinMenu.Tag = skins[key];
				cmbSkins.Items.Add(skinMenu);

				if (appSettings.Skin.Equals(skinMenu.Tag))
				{
					cmbSkins.SelectedItem = skinMenu;
					skinMenu.IsSelected = true;
				}
			}
		}

		private void cmbSkins_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ListBoxItem item = (ListBoxItem)this.cmbSkins.SelectedItem;
			// The preview applies at once; the flag records only whether it differs from the saved
			// skin.
			this.ChangeSkin(item.Tag as string);
			if (appSettings.Skin.Equals(item.Tag))
				this._needRecoverSkin = false;
			else if (!this._needRecoverSkin)
				this._needRecoverSkin = true;
		}

		private void ChangeSkin(string skinName)
		{
			if (string.IsNullOrEmpty(skinName))
				return;

			// The skin is merged into a fresh dictionary that replaces all application resources,
			// so the previous skin's entries are dropped.
			ResourceDictionary newRes = new ResourceDictionary();
			newRes.MergedDictionaries.Add(
				Application.LoadComponent(
				new Uri(skinName, UriKind.Relative))
				as ResourceDictionary);
			Application.Current.Resources = newRes;
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (this._needRecoverSkin)
			{
				this.ChangeSkin(appSettings.Skin);
			}
		}
	}
}
