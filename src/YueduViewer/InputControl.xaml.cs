/*
 * Provides a text box where the user types a forum name and submits it as a search. Submitting
 * builds a list-page address with the URL-encoded name and passes it to the helper's
 * OnSearchTopicList. When the helper raises ThemeChanged, the box is updated to the new theme's
 * name.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using HtmlAgilityPack;
using System.Net.NetworkInformation;
using Dalledor.Soft.KanbaLib;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Web;

namespace YueduViewer
{
    /// <summary>
    /// InputControl.xaml 的交互逻辑
    /// </summary>
    public partial class InputControl : UserControl
    {
        public IViewHelper Helper
        {
            get { return _helper; }
            set { _helper = value; }
        }
        private IViewHelper _helper = null;

        public InputControl(IViewHelper helper)
        {
            InitializeComponent();
            _helper = helper;
            // The subscription lasts as long as the helper does, so the helper keeps this control
            // alive.
            _helper.ThemeChanged += new ThemeEventHandler(_helper_ThemeChanged);
        }

        void _helper_ThemeChanged(IViewHelper sender, Theme theme)
        {
            InvokeMethod(setThemeName, theme);
        }
        private void InvokeMethod(NormalDelegate target, Object arg)
        {
            // BeginInvoke queues the call on this control's dispatcher at SystemIdle priority and
            // returns at once, so the text box is changed on the UI thread after pending work.
            this.Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, target, arg);
        }
        private delegate void NormalDelegate(object arg);
        private void setThemeName(object t)
        {
            Theme theme = t as Theme;
            if (theme == null) return;
            // The box is only rewritten when the name differs from what it already shows.
            if (!txtTiebaName.Text.Equals(theme.Name))
            {
                txtTiebaName.Text = theme.Name;
            }
        }


        private void btnTiebaSubmit_Click(object sender, RoutedEventArgs e)
        {
            Theme t = new Theme();
            t.Name = txtTiebaName.Text.Trim();
            // The name is encoded with the system default code page, not UTF-8.
            string kw =HttpUtility.UrlEncode(t.Name, System.Text.Encoding.Default);
            t.Url = string.Format("http://tieba.baidu.com/f?kw={0}", kw);
            _helper.OnSearchTopicList(t);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
