/*
 * A WPF profile dialog like MoreInfo that also allows the mobile number to be changed, guarded by
 * a picture captcha and an SMS code. Editing the number turns on the captcha and SMS controls.
 * "Get code" then checks the picture code, requests an SMS through LoginUtil.GetVerificationCode
 * and starts a 60-second DispatcherTimer countdown. OK runs InfoValidate, which includes the
 * server SMS check when the controls are on. It then calls LoginUtil.BindMobile, copies the fields
 * into the current user info and saves them. Like MoreInfo, the window is a singleton cleared on
 * close.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Revit2GFCLogin
{
    /// <summary>
    /// MoreInfoForMobile.xaml 的交互逻辑
    /// </summary>
    public partial class MoreInfoForMobile : Window
    {

        /// <summary>
        /// Private so that callers must go through GetInstance.
        /// </summary>
        private MoreInfoForMobile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 单例模式
        /// </summary>
        /// <returns></returns>
        private static MoreInfoForMobile moreInfo = null;
        public static MoreInfoForMobile GetInstance()
        {
            // Returns the cached window if one exists; MoreInfoForMobile_OnClosed resets it to
            // null.
            if (moreInfo == null) moreInfo = new MoreInfoForMobile();
            return moreInfo;
        }


        /// <summary>
        /// 页面加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Login_OnLoaded(object sender, RoutedEventArgs e)
        {
            txtName.Text = LoginUtil.CurrentUserInfo().UserNick;
            txtMobile.Text = LoginUtil.CurrentUserInfo().Mobile;
            txtQQ.Text = LoginUtil.CurrentUserInfo().QQ;
            txtCompany.Text = LoginUtil.CurrentUserInfo().Company;
            // A new captcha image is loaded each time the window loads.
            imgVerification.Source = LoginUtil.GetPicture();
            if (string.IsNullOrEmpty(txtQQ.Text.Trim()))
            {
                txtQQ.IsEnabled = true;
            }
            // Subscribed only after txtMobile.Text has been filled, so loading the stored number
            // does not turn on the verification controls.
            txtMobile.TextChanged += txtMobile_TextChanged;
        }


        /// <summary>
        /// 点击确定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            if (!InfoValidate()) return;
            // In the shown code only txtMobile_TextChanged turns this box on, so binding is
            // attempted only after the number was edited.
            if (txtVerification.IsEnabled)
            {
                //验证是否可以绑定手机

                if (!LoginUtil.BindMobile(txtMobile.Text.Trim(), txtMobileVerification.Text.Trim()))
                {
                    txtError.Text = "您输入的手机号已注册为账号，不能绑定到当前账号";
                    txtError.Margin = new Thickness(10, 5, 0, 0);
                    LoginUtil.ShowErrorMessage(borderMobile,panelError);
                    return ;
                }
            }
            // Fields are copied into the shared user info only after validation and binding
            // succeed.
            LoginUtil.CurrentUserInfo().UserNick = txtName.Text.Trim();
            LoginUtil.CurrentUserInfo().Mobile = txtMobile.Text.Trim();
            LoginUtil.CurrentUserInfo().QQ = txtQQ.Text.Trim();
            LoginUtil.CurrentUserInfo().Company = txtCompany.Text.Trim();
            // On failure the window stays open, so the user can retry without re-entering data.
            if (!LoginUtil.SaveUserInfo())
            {
                txtError.Text = "提交信息失败";
                txtError.Margin = new Thickness(100, 5, 0, 0);
                panelError.Visibility = Visibility.Visible;
            }
            else
            {
                DialogResult = true;
                Close();
            }

        }

        //计时时上，60s倒计时
        int leftTime;
        /// <summary>
        /// Recreated for every successful SMS request; timer_Tick stops it when leftTime reaches
        /// zero.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// 获取手机短信验证码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnGetMobileVerification_OnClick(object sender, RoutedEventArgs e)
        {
            // Hides any earlier error before the new checks run.
            panelError.Visibility = Visibility.Collapsed;
            if (string.IsNullOrEmpty(txtVerification.Text.Trim()))
            {
                txtError.Text = "验证码不能为空";
                txtError.Margin = new Thickness(100, 5, 0, 0);
                LoginUtil.ShowErrorMessage(borderVerification, panelError);
                return;
            }

            // The picture code is checked first, so no SMS is requested with a wrong captcha.
            if (!LoginUtil.ValidatePicture(txtVerification.Text.Trim()))
            {
                txtError.Text = "验证码错误";
                txtError.Margin = new Thickness(120, 5, 0, 0);
                LoginUtil.ShowErrorMessage(borderVerification, panelError);
                return;
            }

            // GetVerificationCode fills message by ref on failure; it is only inspected when the
            // call returns false.
            var message = "";
            if (LoginUtil.GetVerificationCode(txtVerification.Text.Trim(), txtMobile.Text.Trim(),
                ref message))
            {
                // The button stays disabled until the countdown ends or the number is edited
                // again.
                btnGetMobileVerification.IsEnabled = false;
                if (timer != null) timer.Stop();
                timer = new DispatcherTimer();
                // 60 ticks at 1000 ms each gives a countdown of about 60 seconds.
                leftTime = 60;
                timer.Interval = TimeSpan.FromMilliseconds(1000);
                timer.Start();
                // Each successful request creates a new timer. Editing the number re-enables the
                // button during a countdown, so the earlier timer is stopped first.
                timer.Tick += timer_Tick;


            }
            else
            {

                // A message containing "403" is shown as "too frequent"; any other failure gets
                // the generic message.
                if (message.Contains("403"))
                {
                    txtError.Text = "获取过于频繁";
                    txtError.Margin = new Thickness(110, 5, 0, 0);
                    panelError.Visibility = Visibility.Visible;
                }
                else
                {
                    txtError.Text = "校验码获取失败";
                    txtError.Margin = new Thickness(100, 5, 0, 0);
                    panelError.Visibility = Visibility.Visible;
                }
            }
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // Shows the value after this tick: with leftTime 60 the first tick displays "59s", and
            // the 60th tick displays "0s".
            btnGetMobileVerification.Content = (leftTime - 1) + "s";
            leftTime--;
            // At zero the label is restored, the button is re-enabled and the timer stops, so
            // leftTime never goes negative.
            if (leftTime == 0)
            {
                btnGetMobileVerification.Content = "获取校验码";
                btnGetMobileVerification.IsEnabled = true;
                timer.Stop();
            }
        }

        /// <summary>
        /// 验证基本信息
        /// </summary>
        /// <returns></returns>
        private bool InfoValidate()
        {
            // Order is name, mobile, SMS code (only when enabled), QQ, company; the first failure
            // stops validation and highlights that field.
            if (txtName.Text.Trim() == "")
            {
                txtError.Text = "姓名不能为空";
                txtError.Margin = new Thickness(110, 5, 0, 0);
                LoginUtil.ShowErrorMessage(borderName, panelError);
                return false;
            }
            if (txtMobile.Text.Trim() == "")
            {
                txtError.Text = "手机号码不能为空";
                txtError.Margin = new Thickness(100, 5, 0, 0);
                LoginUtil.ShowErrorMessage(borderMobile, panelError);
                return false;
            }
            // The SMS code is required only while the verification controls are on, i.e. after the
            // number was edited.
            if (txtMobileVerification.IsEnabled && txtMobileVerification.Text.Trim() == "")
            {
                txtError.Text = "校验码不能为空";
                txtError.Margin = new Thickness(100, 5, 0, 0);
                LoginUtil.ShowErrorMessage(borderMobileVerification, panelError);
                return false;
            }
            if (txtQQ.Text.Trim() == "")
            {
                txtError.Text = "QQ号不能为空";
                txtError.Margin = new Thickness(110, 5, 0, 0);
                LoginUtil.ShowErrorMessage(borderQQ, panelError);
                return false;
            }
            if (txtCompany.Text.Trim() == "")
            {
                txtError.Text = "工作单位不能为空";
                txtError.Margin = new Thickness(100, 5, 0, 0);
                LoginUtil.ShowErrorMessage(borderCompany, panelError);
                return false;
            }
            // The server check runs last, so no request is made while any required field is blank.
            if (txtVerification.IsEnabled)
            {
                //验证校验码是否正确
                if (!LoginUtil.ValidateMobileCode(txtMobileVerification.Text.Trim(),txtMobile.Text.Trim()))
                {
                    txtError.Text = "校验码输入有误";
                    txtError.Margin = new Thickness(100, 5, 0, 0);
                    LoginUtil.ShowErrorMessage(borderMobileVerification, panelError);
                    return false;
                }
            }
            return true;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Drops the singleton so a closed window is never handed out again.
        /// </summary>
        private void MoreInfoForMobile_OnClosed(object sender, EventArgs e)
        {
            moreInfo = null;
        }


        private void HkChangePicture_OnClick(object sender, RoutedEventArgs e)
        {
            // Loads a new captcha image, for when the current one is hard to read.
            imgVerification.Source = LoginUtil.GetPicture();
        }
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void TxtName_OnGotFocus(object sender, RoutedEventArgs e)
        {
            HideErrorMessage();
        }

        private void TxtMobile_OnGotFocus(object sender, RoutedEventArgs e)
        {
            HideErrorMessage();
        }

        private void TxtVerification_OnGotFocus(object sender, RoutedEventArgs e)
        {
            HideErrorMessage();
        }

        private void TxtMobileVerification_OnGotFocus(object sender, RoutedEventArgs e)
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


        /// <summary>
        /// Clears all six borders, so any focused field removes whichever highlight is showing.
        /// </summary>
        private void HideErrorMessage()
        {
            LoginUtil.HideBorder(borderName);
            LoginUtil.HideBorder(borderMobile);
            LoginUtil.HideBorder(borderVerification);
            LoginUtil.HideBorder(borderMobileVerification);
            LoginUtil.HideBorder(borderQQ);
            LoginUtil.HideBorder(borderCompany);
            panelError.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 手机号发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void txtMobile_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Nothing in the shown code turns these controls off again, so they stay on for the
            // life of the window once the number changes.
            txtVerification.IsEnabled = true;
            txtMobileVerification.IsEnabled = true;
            hkChangePicture.IsEnabled = true;
            btnGetMobileVerification.IsEnabled = true;
            lbVerification.IsEnabled = true;
            lbMobileVerification.IsEnabled = true;
            imgVerification.IsEnabled = true;
        }

        private void TxtMobile_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Mobile and QQ both pass their key events to LoginUtil.OnlyNum before the box handles
            // them.
            LoginUtil.OnlyNum(e);
        }

        private void TxtQQ_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            LoginUtil.OnlyNum(e);
        }

        private void ImgVerification_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the image loads a new captcha, the same as the change-picture link.
            imgVerification.Source = LoginUtil.GetPicture();
        }
    }
}
