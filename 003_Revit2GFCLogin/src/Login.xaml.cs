/*
 * Runs the login dialog. It loads remembered accounts from the JSON file at LoginUtil.userInfoPath
 * into cbxUserName, checks the typed name and password, and signs in through LoginUtil. The field
 * loginInfos is the shared state: Login_OnLoaded fills it, SaveLoginInfo puts a successful account
 * at the front in memory only, and DeleteButton_Click removes entries. Login_OnClosed then writes
 * whatever the list holds back to the file, whether the user logged in or cancelled. Saved
 * passwords pass through MyEncrypt, and links that cannot be opened fall back to BrowserError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Revit2GFCLogin
{
    /// <summary>
    /// Login.xaml 的交互逻辑
    /// </summary>
    public partial class Login : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string IpClassName, string IpWindowName);
        
        private static Login login = null;

        //账户登录信息
        private List<LoginInfo> loginInfos;

        private Login()
        {
            InitializeComponent();
        }

        public static Login GetInstance()
        {
            if (login == null)
                login = new Login();
            return login;
        }

        private void Login_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //加载历史登录信息
                if (File.Exists(LoginUtil.userInfoPath))
                {
                    // The file holds a JSON array of LoginInfo, newest first. A missing,
                    // unreadable or malformed file raises no error: the exception is swallowed and
                    // the form starts empty.
                    string loginJsonArray = File.ReadAllText(LoginUtil.userInfoPath);
                    JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                    loginInfos = jsonSerializer.Deserialize<List<LoginInfo>>(loginJsonArray);
                    if (loginInfos.Count == 0)
                        return;

                    cbxUserName.ItemsSource = loginInfos;
                    // Selecting the first entry raises CbxUserName_OnSelectionChanged, which fills
                    // the password and check boxes from it.
                    cbxUserName.SelectedIndex = 0;
                }
            }
            catch (Exception ) { }
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                HttpResponseParameter responseParameter = new HttpResponseParameter();
                //登录验证
                if (!LoginValidate(ref responseParameter))
                    return;

                //保存登录信息
                SaveLoginInfo();

                
                // SaveLoginInfo only changed the in-memory list, which Login_OnClosed writes out.
                // The dialog result is whatever LoginUtil.GetUserInfo returns for the same name
                // and password.
                DialogResult = LoginUtil.GetUserInfo(cbxUserName.Text, txtPassword.Password);
                Close();
            }
            catch (Exception )
            {
                // Any exception from validation, saving or fetching user info lands here and shows
                // a generic contact-support message instead of closing.
                txtError.Text = "未知错误，请联系客服";
            }

        }

        /// <summary>
        /// 登录验证
        /// </summary>
        private bool LoginValidate(ref HttpResponseParameter responseParameter )
        {

            // The checks stop at the first failure: empty name, then empty password, then the
            // server check. Whitespace-only input counts as empty. Shorter messages get a larger
            // left margin, from 170 for the five-character password prompt down to 120 for the
            // fourteen-character network message.
            if (cbxUserName.Text.Trim() == "")
            {
                txtError.Text = "请输入电子邮箱或手机号";
                txtError.Margin = new Thickness(140, 5, 0, 0);
                LoginUtil.ShowErrorMessage(borderUserName, panelError);
                return false;
            }
            else if (txtPassword.Password.Trim() == "")
            {
                txtError.Text = "请输入密码";
                txtError.Margin = new Thickness(170, 5, 0, 0);
                LoginUtil.ShowErrorMessage(borderPassword,panelError);
                return false;
            }
            else   //验证用户名和密码
            {
                if (!LoginUtil.PassWordLogin(cbxUserName.Text, txtPassword.Password ,ref responseParameter))
                {
                    panelError.Visibility = Visibility.Visible;
                    // The body is matched as plain text, and a 400 or 401 anywhere in it counts as
                    // bad credentials. This test runs first, so a body that also holds the
                    // resolve-failure text still gets the credentials message.
                    if (responseParameter.Body.Contains("401") || responseParameter.Body.Contains("400"))
                    {
                        txtError.Text = "用户名或密码错误";
                        txtError.Margin = new Thickness(160, 5, 0, 0);
                    }
                    else if (responseParameter.Body.Contains("未能解析此远程名称"))
                    {
                        // Reached when the body holds the system message saying the remote name
                        // could not be resolved, meaning the host lookup failed.
                        txtError.Text = "网络连接失败，请检查您的网络";
                        txtError.Margin = new Thickness(120, 5, 0, 0);
                    }
                    else
                    {
                        // Any other failure body gets a generic retry message.
                        txtError.Text = "登录失败，请重新尝试";
                        txtError.Margin = new Thickness(140, 5, 0, 0);
                    }
                    return false;
                }

                return true;
            }

        }

        /// <summary>
        /// 保存登录信息
        /// </summary>
        private void SaveLoginInfo()
        {
            try
            {
                string userName = cbxUserName.Text.Trim();
                // The list is still null when no history file was loaded.
                if (loginInfos == null)
                    loginInfos = new List<LoginInfo>();

                //删除相同登录信息
                for (int i = 0; i < loginInfos.Count; i++)
                {
                    // Names are compared after trimming, and only the first match is removed.
                    // Logging in again as a saved account moves it to the top without changing the
                    // count.
                    if (loginInfos[i].LoginName == userName)
                    {
                        loginInfos.RemoveAt(i);
                        break;
                    }
                }

                //保存
                LoginInfo loginInfo = new LoginInfo
                {
                    LoginName = userName,
                    PassWord = chkMemery.IsChecked == true ?MyEncrypt.EncryptDES(txtPassword.Password):"",
                    SavePassWord = chkMemery.IsChecked == true,
                    AutoLogin = chkAutoLogin.IsChecked == true
                };
                // Index 0 is what Login_OnLoaded selects next time. The password is stored
                // encrypted only when chkMemery is checked; otherwise an empty string is kept.
                loginInfos.Insert(0, loginInfo);

                //最多保存5个
                if (loginInfos.Count > 5)
                {
                    // At most one entry is dropped per save, the one at index 5. For example, five
                    // saved accounts plus a new name make six, and the oldest goes.
                    loginInfos.RemoveAt(5);
                }

            }
            catch (Exception )
            { }
        }

        /// <summary>
        /// 选择账户名称
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxUserName_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //保存的登录信息
            if (loginInfos == null || loginInfos.Count == 0)
                return;
            try
            {
                int idx= cbxUserName.SelectedIndex;
                // The index maps straight into loginInfos, which relies on ItemsSource being this
                // same list in the same order. The range check skips -1, raised when the selection
                // is cleared.
                if(idx>=0 &&idx<loginInfos.Count)
                {
                    cbxUserName.SelectedValue = loginInfos[idx];
                    // MyEncrypt.DecryptDES returns its input unchanged if it cannot decrypt it.
                    txtPassword.Password = MyEncrypt.DecryptDES(loginInfos[idx].PassWord);
                    chkMemery.IsChecked = loginInfos[idx].SavePassWord;
                    // This is set after chkMemery on purpose. If AutoLogin is true,
                    // CbxAutoLogin_OnChecked turns chkMemery back on; in the reverse order,
                    // unchecking chkMemery would clear auto-login.
                    chkAutoLogin.IsChecked = loginInfos[idx].AutoLogin;
                    // DisplayMemberPath makes the box show each entry's LoginName rather than the
                    // object's ToString text.
                    cbxUserName.DisplayMemberPath = "LoginName";
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// 保存历史登录记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Login_OnClosed(object sender, EventArgs e)
        {
            try
            {
                // The cached window is cleared first, so GetInstance can build a new one even if
                // saving fails below.
                login = null;
                if (!File.Exists(LoginUtil.userInfoPath))
                {
                    // The DirectoryInfo is used only for its Parent, the folder that must exist
                    // before the file can be created.
                    DirectoryInfo userInfoDir = new DirectoryInfo(LoginUtil.userInfoPath);
                    if (!Directory.Exists(userInfoDir.Parent.FullName))
                    {
                        Directory.CreateDirectory(userInfoDir.Parent.FullName);
                    }
                    // The new stream is closed at once so WriteAllText can open the file.
                    FileStream fileStream =System.IO.File.Create(LoginUtil.userInfoPath);
                    fileStream.Close();
                }
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                string loginJsonArray =jsonSerializer.Serialize(loginInfos);
                // This runs on every close, including cancel, so deletions made in the drop-down
                // are kept.
                File.WriteAllText(LoginUtil.userInfoPath, loginJsonArray,Encoding.UTF8);
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// 删除登录记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The list is re-read from the combo box, so the field follows whatever is bound; with
            // nothing bound the method stops.
            loginInfos = cbxUserName.ItemsSource as List<LoginInfo>;

            if (loginInfos == null || loginInfos.Count == 0)
                return;

            Button deleteButton = sender as Button;
            if (deleteButton == null)
                return;

            int temIndex = -1;

            for(int i=0; i<loginInfos.Count;i++)
            {
                // Each row's delete button carries its account name in Tag. The first entry with
                // that name is removed, and its old index is kept for reselecting.
                if (loginInfos[i].LoginName == deleteButton.Tag.ToString())
                {
                    loginInfos.Remove(loginInfos[i]);
                    temIndex = i;
                    break;
                }
            }

            //重新绑定
            cbxUserName.ItemsSource = null;
            // A plain List raises no change notifications, so the source is cleared and set again
            // to make the combo box show the removal.
            cbxUserName.ItemsSource = loginInfos;

            //清空文本
            if (loginInfos == null || loginInfos.Count == 0)
            {
                // With no accounts left, the form is reset so no deleted name or password stays on
                // screen.
                cbxUserName.Text = "";
                txtPassword.Password = "";
                chkMemery.IsChecked = false;
                chkAutoLogin.IsChecked = false;
                cbxUserName.IsDropDownOpen = false;
                return;
            }

            // The selection moves to a neighbour of the removed entry. Removing index 0 selects
            // the new first entry, and removing index 3 selects index 2. If no name matched,
            // temIndex stays -1 and the selection is left alone.
            if(temIndex==0)
            {
                cbxUserName.SelectedIndex = 0;
            }

            if(temIndex>0)
            {
                cbxUserName.SelectedIndex = temIndex-1;
            }

            cbxUserName.IsDropDownOpen = false;

        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// 选中自动登录时，默认选中记住密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxAutoLogin_OnChecked(object sender, RoutedEventArgs e)
        {
            // Together with CbxMemery_OnUnchecked, this keeps the two check boxes consistent
            // before SaveLoginInfo reads both.
            chkMemery.IsChecked = true;
        }

        /// <summary>
        /// 不选中记住密码时，默认不自动登录
        /// </summary>
        private void CbxMemery_OnUnchecked(object sender, RoutedEventArgs e)
        {
            chkAutoLogin.IsChecked = false;
        }


        /// <summary>
        /// 忘记密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hyForgetPwd_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Hyperlink hyperlink = sender as Hyperlink;
                if (hyperlink == null)
                    return;

                // Opens NavigateUri with the shell's default handler. Any failure, including a
                // link with no NavigateUri, goes to the catch.
                Process.Start(new ProcessStartInfo(hyperlink.NavigateUri.AbsoluteUri));
            }
            catch (Exception)
            {
                //打开忘记密码网址
                BrowserError browserError = BrowserError.GetInstance();
                // The fallback window shows the fixed password-reset address so the user can copy
                // it.
                browserError.Web = "https://account.braletor.com/forgetInit";
                // GetInstance returns the window configured above, since it has not been closed
                // yet.
                BrowserError.GetInstance().ShowDialog();
            }
        }

        /// <summary>
        /// 创建账户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hkCreateUser_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Hyperlink hyperlink = sender as Hyperlink;
                if (hyperlink == null)
                    return;

                // This follows the same pattern as hyForgetPwd_OnClick, with the registration
                // address as the fallback.
                Process.Start(new ProcessStartInfo(hyperlink.NavigateUri.AbsoluteUri));
            }
            catch (Exception)
            {
                //打开创建新账户网址
                BrowserError browserError = BrowserError.GetInstance();
                browserError.Web = "https://account.braletor.com/register";
                BrowserError.GetInstance().ShowDialog();
            }
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ( e.LeftButton == MouseButtonState.Pressed )
            {
                DragMove();
            }
        }

        private void CbxUserName_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the name field passes its border and the error panel to
            // LoginUtil.ShowBorder and hides the password field's border; TxtPassword_OnGotFocus
            // mirrors this.
            LoginUtil.ShowBorder(borderUserName, panelError);
            LoginUtil.HideBorder(borderPassword);
        }

        private void CbxUserName_OnLostFocus(object sender, RoutedEventArgs e)
        {
            LoginUtil.HideBorder(borderUserName);
        }

        private void TxtPassword_OnGotFocus(object sender, RoutedEventArgs e)
        {
            LoginUtil.ShowBorder(borderPassword, panelError);
            LoginUtil.HideBorder(borderUserName);
        }

        private void TxtPassword_OnLostFocus(object sender, RoutedEventArgs e)
        {
            LoginUtil.HideBorder(borderPassword);
        }
    }
}
