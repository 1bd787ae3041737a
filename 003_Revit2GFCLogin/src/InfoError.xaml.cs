/*
 * Provides a draggable modal window with OK, Cancel and close buttons and no data of its own. OK
 * sets DialogResult to true, the other two set it to false, and each one closes the window.
 * GetInstance hands out one shared window, creating it on first use. BrowserError_OnClosed clears
 * that reference, since a closed WPF window cannot be shown again and a later GetInstance must
 * build a fresh one.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Revit2GFCLogin
{
    /// <summary>
    /// InfoError.xaml 的交互逻辑
    /// </summary>
    public partial class InfoError : Window
    {
        private static InfoError infoError = null;


        private InfoError()
        {
            InitializeComponent();
        }

        public static InfoError GetInstance()
        {
            if (infoError == null)
                infoError = new InfoError();
            return infoError;
        }

        private void BrowserError_OnClosed(object sender, EventArgs e)
        {
            infoError = null;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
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
    }
}
