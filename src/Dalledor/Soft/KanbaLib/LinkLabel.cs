/*
 * A WPF content control shown as blue text with a hand cursor that acts like a hyperlink, raising
 * a bubbling routed Click event when the left mouse button is released over it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dalledor.Soft.KanbaLib
{
    /// <summary>
    /// 可点击的链接文字
    /// </summary>
    public class LinkLabel : ContentControl
    {
        /// <summary>
        /// Bubbling strategy, so a parent can handle clicks from many labels with one
        /// LinkLabel.Click handler.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LinkLabel));

        public event RoutedEventHandler Click
        {
            add { this.AddHandler(ClickEvent, value); }
            remove { this.RemoveHandler(ClickEvent, value); }
        }

        public LinkLabel()
        {
            this.Cursor = Cursors.Hand;
            this.Foreground = Brushes.Blue;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Raised after the base handling, with the label itself as source.
            this.RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }
    }
}
