/*
 * Reply list control with previous and next floor navigation, plus a converter that shows post
 * bodies as plain text. The host gives it the shared Option so the view can decide whether to show
 * IP locations. HtmlTextConverter runs post content through HTMLUtility.filterHTMLTags.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 回复帖列表
    /// </summary>
    public partial class TopicListView : ListView
    {
        /// <summary>
        /// Set by WinMain to the same Option instance ViewerManager saves, so changes made here are
        /// written on exit.
        /// </summary>
        private Option _option;

        public TopicListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 程序选项，DisplayIP 决定是否显示IP所在地
        /// </summary>
        public Option Option
        {
            get { return _option; }
            set { _option = value; }
        }

        /// <summary>
        /// 上一楼
        /// </summary>
        public void PrvTopic()
        {
            // Does nothing on the first row or with no selection (index -1).
            if (this.SelectedIndex > 0)
            {
                this.SelectedIndex--;
                this.ScrollIntoView(this.SelectedItem);
            }
        }

        /// <summary>
        /// 下一楼
        /// </summary>
        public void NextTopic()
        {
            // With no selection (index -1) and at least one item, the first row is selected. On
            // the last row nothing changes.
            if (this.SelectedIndex < this.Items.Count - 1)
            {
                this.SelectedIndex++;
                this.ScrollIntoView(this.SelectedItem);
            }
        }
    }

    /// <summary>
    /// 帖子内容去掉HTML标记后显示
    /// </summary>
    public class HtmlTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            return HTMLUtility.Instance.filterHTMLTags(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only, so bindings that use this converter must not write back.
            throw new NotSupportedException();
        }
    }
}
