/*
 * Shows a modal window that displays the address in Web and copies it to the clipboard when OK is
 * pressed; Login falls back to it when a link cannot be opened. Callers get the shared window from
 * GetInstance, set Web, then call ShowDialog. Web is copied into lbWeb only when the window loads,
 * so it must be set before showing. The Closed handler drops the cached instance, so the next
 * GetInstance builds a new window.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Revit2GFCLogin
{
    /// <summary>
    /// BrowserError.xaml 的交互逻辑
    /// </summary>
    public partial class BrowserError : Window
    {
        private static BrowserError browserError = null;


        private BrowserError()
        {
            InitializeComponent();
        }

        public string Web { get; set; }

        public static BrowserError GetInstance()
        {
            if (browserError == null)
                browserError = new BrowserError();
            return browserError;
        }

        private void BrowserError_OnLoaded(object sender, RoutedEventArgs e)
        {
            lbWeb.Content = Web;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the drag starts only while it is
            // pressed.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Web))
            {
                Clipboard.SetDataObject(Web);
            }
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BrowserError_OnClosed(object sender, EventArgs e)
        {
            browserError = null;
        }
    }
}
