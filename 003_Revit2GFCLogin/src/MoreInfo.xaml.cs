/*
 * A WPF dialog that shows the current user's nick, mobile, QQ and company from LoginUtil and lets
 * the user correct the name, QQ and company. The window is a per-class singleton: GetInstance
 * reuses the open window, and MoreInfo_OnClosed clears the reference so the next call builds a new
 * one. OK first validates the fields, then copies them into LoginUtil.CurrentUserInfo() and asks
 * LoginUtil.SaveUserInfo to persist them. DialogResult is true only after a successful save.
 * Focusing any text box clears the error panel and the highlighted borders.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Revit2GFCLogin
{
    /// <summary>
    /// MoreInfo.xaml 的交互逻辑
    /// </summary>
    public partial class MoreInfo : Window
    {

        /// <summary>
        /// Private so that callers must go through GetInstance.
        /// </summary>
        private MoreInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 单例模式
        /// </summary>
        /// <returns></returns>
        private static MoreInfo moreInfo = null;
        /// <summary>
        /// Returns the cached window if one exists, otherwise creates one.
        /// </summary>
        public static MoreInfo GetInstance()
        {
            if (moreInfo == null) moreInfo = new MoreInfo();
            return moreInfo;
        }


        /// <summary>
        /// 页面加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Login_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Mobile is shown but never written back by BtnOk_OnClick.
            txtName.Text = LoginUtil.CurrentUserInfo().UserNick;
            txtMobile.Text = LoginUtil.CurrentUserInfo().Mobile;
            txtQQ.Text = LoginUtil.CurrentUserInfo().QQ;
            txtCompany.Text = LoginUtil.CurrentUserInfo().Company;
            // The QQ box is switched on only when no QQ is stored; otherwise it keeps the enabled
            // state the XAML gives it.
            if (string.IsNullOrEmpty(txtQQ.Text.Trim()))
            {
                txtQQ.IsEnabled = true;
            }
        }


        /// <summary>
        /// 点击确定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing is copied into the user info unless every required field is filled.
            if (!InfoValidate()) return;
            LoginUtil.CurrentUserInfo().UserNick = txtName.Text.Trim();
            LoginUtil.CurrentUserInfo().QQ = txtQQ.Text.Trim();
            LoginUtil.CurrentUserInfo().Company = txtCompany.Text.Trim();
            // On a failed save the window stays open and shows the message, so the user can retry.
            if (!LoginUtil.SaveUserInfo())
            {
                txtError.Text = "提交信息失败";
                panelError.Visibility = Visibility.Visible;
            }
            else
            {
                // WPF throws when DialogResult is set on a window not opened with ShowDialog, so
                // this dialog must be shown modally.
                DialogResult = true;
                Close();
            }

        }


        /// <summary>
        /// 验证基本信息
        /// </summary>
        /// <returns></returns>
        private bool InfoValidate()
        {
            // Checks run in the order name, QQ, company, and the first blank field stops
            // validation, so only one error is shown at a time.
            if (txtName.Text.Trim() == "")
            {
                txtError.Text = "姓名不能为空";
                LoginUtil.ShowErrorMessage(borderName,panelError);
                return false;
            }
            if (txtQQ.Text.Trim() == "")
            {
                txtError.Text = "QQ号不能为空";
                txtError.Margin= new Thickness(100, 5, 0, 0);
                LoginUtil.ShowErrorMessage(borderQQ,panelError);
                return false;
            }
            if (txtCompany.Text.Trim() == "")
            {
                txtError.Text = "工作单位不能为空";
                LoginUtil.ShowErrorMessage(borderCompany,panelError);
                return false;
            }
            return true;
        }


        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void MoreInfo_OnClosed(object sender, EventArgs e)
        {
            // Drops the singleton so a closed window is never handed out again.
            moreInfo = null;
        }


        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }



        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, hence the check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void TxtName_OnGotFocus(object sender, RoutedEventArgs e)
        {
            HideErrorMessage();
        }

        private void TxtMobile_OnGotFocus(object sender, RoutedEventArgs e)
        {
            HideErrorMessage();
        }

        private void TxtQQ_OnGotFocus(object sender, RoutedEventArgs e)
        {
            HideErrorMessage();
        }

        private void TxtCompany_OnGotFocus(object sender, RoutedEventArgs e)
        {
            HideErrorMessage();
        }

        private void HideErrorMessage()
        {
            // Resets all four borders, so one call clears whichever field was flagged.
            LoginUtil.HideBorder(borderName);
            LoginUtil.HideBorder(borderMobile);
            LoginUtil.HideBorder(borderQQ);
            LoginUtil.HideBorder(borderCompany);
            panelError.Visibility = Visibility.Collapsed;
        }

        private void TxtQQ_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Passes the preview key event to LoginUtil.OnlyNum before the QQ box handles the key.
            LoginUtil.OnlyNum(e);
        }
    }
}
