/*
 * Shows a combo box of forum themes; choosing a real theme stamps its browse time and asks the
 * helper to search its topic list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Dalledor.Soft.KanbaLib;

namespace YueduViewer.Controls
{
    /// <summary>
    /// MOPSelectControl.xaml 的交互逻辑
    /// </summary>
    public partial class MOPSelectControl : UserControl
    {
        IViewHelper _helper = null;
        public MOPSelectControl(IViewHelper helper)
        {
            InitializeComponent();
            _helper = helper;
            bindCombobox();
        }

        private void bindCombobox()
        {
            List<Theme> tlist = new List<Theme>();
            // The first item is a placeholder with an empty URL, so nothing is searched until a
            // real theme is picked.
            tlist.Add(new Theme() { Name = @"请选择......", Url = "" });
            tlist.Add(new Theme() { Name = @"猫扑大杂烩", Url = @"http://dzh.mop.com/static/listSubLeft_0_0.html" });

            cmbForum.ItemsSource = tlist;
            cmbForum.DisplayMemberPath = "Name";
        }

        private void cmbForum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbForum.SelectedIndex < 0)
                return;

            Theme t = (Theme)cmbForum.SelectedItem;

            // The placeholder, or any theme with an empty URL, is ignored.
            if (string.IsNullOrEmpty(t.Url))
                return;

            t.RecentBrowseDate = DateTime.Now;

            // The selected Theme object itself is passed on, so the browse time set above travels
            // with it.
            _helper.OnSearchTopicList(t);
        }
    }
}
