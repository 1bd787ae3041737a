using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;
using Autodesk.Revit.UI;
using Revit2GFCControls;

namespace Revit2GFCLogin
{
    /// <summary>
    /// Account login for the add-in: talks to the sign-in service named in LoginConfig.xml, keeps
    /// the signed-in user, and builds and switches the help and account ribbon items. The members
    /// that use WPF types are in LoginUtil.Windows.cs, so this part also runs without WPF.
    /// </summary>
    public static partial class LoginUtil
    {
        /// <summary>
        /// Saved accounts (a JSON array of LoginInfo), written by the login window.
        /// </summary>
        public static string userInfoPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Revit2GFC Login", "LoginInfo.json");

        /// <summary>
        /// Login settings in the plugin root (the DLL's folder's parent): the service, tracking and
        /// user-centre addresses, the AutoLogin entry and one entry per product add-in.
        /// </summary>
        public static string loginConfigPath = Path.Combine(new DirectoryInfo(Assembly.GetExecutingAssembly().Location).Parent.Parent.FullName, "LoginConfig.xml");

        private const string TabName = "Cubicost BIM QTO";
        private static readonly string[] Products = { "GMP", "GQI", "GGJ", "GCL" };
        private static readonly string[] AccountItems = { "Login", "Change", "User Center", "Log Off" };
        private static readonly IHttpProvider http = new HttpProvider();
        private static readonly UserInfo userInfo = new UserInfo();
        private static string signupKey;
        private static HttpCookieType cookie;

        /// <summary>
        /// The signed-in user; the same instance every time, so the profile windows edit it in place.
        /// </summary>
        public static UserInfo CurrentUserInfo()
        {
            return userInfo;
        }

        public static bool PassWordLogin(string userName, string passWord, ref HttpResponseParameter responseParameter)
        {
            try
            {
                responseParameter = http.Excute(Request(HttpUtil.Post, "/login",
                    new Dictionary<string, string> { { "username", userName }, { "password", passWord } }));
                string token = HttpUtil.GetParameterByBody(HttpUtil.AccessToken, responseParameter.Body);
                if (string.IsNullOrEmpty(token))
                    return false;
                userInfo.UserToken = token;
                return true;
            }
            catch (Exception ex)
            {
                // The login window reads the reason ("401", "400", name resolution) from Body.
                responseParameter.Body = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Fills the current user from the account profile. A failed request offers a retry; an
        /// incomplete profile opens the window that completes it.
        /// </summary>
        public static bool GetUserInfo(string userName, string passWord)
        {
            userInfo.UserName = userName;
            userInfo.PassWord = MyEncrypt.EncryptDES(passWord);
            string body;
            while ((body = TrySend(HttpUtil.Get, "/user", null)) == null)
            {
                if (!RetryUserInfo())
                {
                    // A login counts only with its profile, so the token goes with the failure.
                    userInfo.UserToken = null;
                    return false;
                }
            }
            userInfo.CloudId = HttpUtil.GetParameterByBody(HttpUtil.CloudId, body);
            userInfo.UserNick = HttpUtil.GetParameterByBody(HttpUtil.UserNick, body);
            userInfo.Mobile = HttpUtil.GetParameterByBody(HttpUtil.Mobile, body);
            userInfo.Email = HttpUtil.GetParameterByBody(HttpUtil.Email, body);
            userInfo.QQ = HttpUtil.GetParameterByBody(HttpUtil.QQ, body);
            userInfo.Company = HttpUtil.GetParameterByBody(HttpUtil.Company, body);
            if (string.IsNullOrEmpty(userInfo.UserNick) || string.IsNullOrEmpty(userInfo.Mobile)
                || string.IsNullOrEmpty(userInfo.QQ) || string.IsNullOrEmpty(userInfo.Company))
                CompleteUserInfo(string.IsNullOrEmpty(userInfo.Mobile));
            return true;
        }

        public static bool SaveUserInfo()
        {
            return TrySend(HttpUtil.Put, "/user", new Dictionary<string, string>
            {
                { HttpUtil.UserNick, userInfo.UserNick ?? "" }, { HttpUtil.QQ, userInfo.QQ ?? "" },
                { HttpUtil.Company, userInfo.Company ?? "" }, { HttpUtil.Mobile, userInfo.Mobile ?? "" }
            }) != null;
        }

        public static bool ValidatePicture(string captcha)
        {
            return TrySend(HttpUtil.Post, "/captcha/validate", new Dictionary<string, string> { { "captcha", captcha } }) != null;
        }

        public static bool GetVerificationCode(string captcha, string mobile, ref string message)
        {
            try
            {
                http.Excute(Request(HttpUtil.Post, "/sms", new Dictionary<string, string> { { "captcha", captcha }, { "mobile", mobile } }));
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        public static bool ValidateMobileCode(string code, string mobile)
        {
            return TrySend(HttpUtil.Post, "/sms/validate", new Dictionary<string, string> { { "mobile", mobile }, { "code", code } }) != null;
        }

        public static bool BindMobile(string mobile, string code)
        {
            return TrySend(HttpUtil.Put, "/user/mobile", new Dictionary<string, string> { { "mobile", mobile }, { "code", code } }) != null;
        }

        /// <summary>
        /// Sets one entry of the login settings and saves them, creating the file or entry if missing.
        /// </summary>
        public static void UpdateXmlElement(string elementName, string value)
        {
            XmlDocument xmlDoc = new XmlDocument();
            if (File.Exists(loginConfigPath))
                xmlDoc.Load(loginConfigPath);
            else
                xmlDoc.AppendChild(xmlDoc.CreateElement("LoginConfig"));
            XmlElement node = (XmlElement)(xmlDoc.DocumentElement.SelectSingleNode(elementName)
                ?? xmlDoc.DocumentElement.AppendChild(xmlDoc.CreateElement(elementName)));
            if (string.IsNullOrEmpty(value))
                node.IsEmpty = true;
            else
                node.InnerText = value;
            xmlDoc.Save(loginConfigPath);
        }

        /// <summary>
        /// Adds this product's help items (help document and About) to a panel of the add-in's tab.
        /// </summary>
        public static void HelpRibbon(UIControlledApplication app, string dllPath, string name)
        {
            RibbonPanel panel = GetPanel(app, name);
            AddButton(panel, "Specification", "帮助", dllPath, "Revit2GFCUI.SpecificationCommand");
            AddButton(panel, "About", "关于", dllPath, "Revit2GFCUI.AboutCMD");
        }

        /// <summary>
        /// Adds the items that the product add-ins sharing the tab have in common, once, running the
        /// commands of the first product registered in the login settings, and shows the account
        /// items for the current login state.
        /// </summary>
        public static void MergeRibbon(UIControlledApplication app)
        {
            string dllPath = Products.Select(ReadXmlElement).FirstOrDefault(p => p != "");
            if (dllPath == null)
                return;
            RibbonPanel manage = GetPanel(app, "BIM Manage");
            AddButton(manage, "Export Visible", "导出可见图元", dllPath, "Revit2GFCUI.ExportVisibleCommand");
            AddButton(manage, "Model Check", "模型检查", dllPath, "Revit2GFCUI.ModelCheckCommand");
            AddButton(manage, "Element Visibility", "构件显隐", dllPath, "Revit2GFCUI.ElementVisibilityCommand");
            RibbonPanel account = GetPanel(app, "账号");
            AddButton(account, AccountItems[0], "登录", dllPath, "Revit2GFCUI.LoginCommand");
            AddButton(account, AccountItems[1], "切换账号", dllPath, "Revit2GFCUI.ChangeCommand");
            AddButton(account, AccountItems[2], "个人中心", dllPath, "Revit2GFCUI.UserCenterCommand");
            AddButton(account, AccountItems[3], "注销", dllPath, "Revit2GFCUI.LogOffCommand");
            ShowAccountItems(app, IsLogin());
        }

        /// <summary>
        /// Logged in: records the account for this session and shows change account, user centre
        /// and log off. Logged out: forgets the user and stops the saved account's auto-login, so
        /// commands ask for a login again, and shows only the login item. The export button the
        /// start kept is enabled with the login and disabled with the log-off.
        /// </summary>
        public static void RibbonChange(bool isLogin, UIControlledApplication app)
        {
            if (!isLogin)
            {
                List<LoginInfo> loginInfos = ReadLoginInfos();
                LoginInfo saved = loginInfos.FirstOrDefault(i => i.AutoLogin && i.LoginName == userInfo.UserName);
                if (saved != null)
                {
                    saved.AutoLogin = false;
                    File.WriteAllText(userInfoPath, new JavaScriptSerializer().Serialize(loginInfos), Encoding.UTF8);
                }
                foreach (PropertyInfo property in typeof(UserInfo).GetProperties())
                    property.SetValue(userInfo, null);
            }
            UpdateXmlElement("AutoLogin", isLogin ? userInfo.UserName : "");
            ShowAccountItems(app, isLogin);
            MenuData.ExportBtn.Item.Enabled = isLogin;
        }

        /// <summary>
        /// true when a user is signed in, after an auto-login from a saved account (the one this
        /// session logged in with, or one marked AutoLogin), or after a login in the login window.
        /// </summary>
        public static bool IsLoginForCommand(UIControlledApplication app)
        {
            if (IsLogin())
                return true;
            if (!AutoLogin() && !ShowLoginForm())
                return false;
            UserTrackingAction.GetInstance().SendTrackingInfo(null, "10101", "", "");
            RibbonChange(true, app);
            return true;
        }

        /// <summary>
        /// Opens the account centre in the browser, signed in with the current token.
        /// </summary>
        public static void LoginUserCenter()
        {
            string url = ReadXmlElement("UserCenter") + "?" + HttpUtil.AccessToken + "=" + userInfo.UserToken;
            try
            {
                Process.Start(new ProcessStartInfo(url));
            }
            catch (Exception)
            {
                ShowBrowserError(url);
            }
        }

        private static bool IsLogin()
        {
            return !string.IsNullOrEmpty(userInfo.UserToken);
        }

        private static bool AutoLogin()
        {
            string sessionUser = ReadXmlElement("AutoLogin");
            LoginInfo loginInfo = ReadLoginInfos().FirstOrDefault(i => i.SavePassWord && !string.IsNullOrEmpty(i.PassWord)
                && (i.AutoLogin || i.LoginName == sessionUser));
            if (loginInfo == null)
                return false;
            string passWord = MyEncrypt.DecryptDES(loginInfo.PassWord);
            HttpResponseParameter responseParameter = new HttpResponseParameter();
            return PassWordLogin(loginInfo.LoginName, passWord, ref responseParameter) && GetUserInfo(loginInfo.LoginName, passWord);
        }

        /// <summary>
        /// The saved accounts, as the login window writes them.
        /// </summary>
        private static List<LoginInfo> ReadLoginInfos()
        {
            List<LoginInfo> loginInfos = File.Exists(userInfoPath)
                ? new JavaScriptSerializer().Deserialize<List<LoginInfo>>(File.ReadAllText(userInfoPath)) : null;
            return loginInfos ?? new List<LoginInfo>();
        }

        private static void ShowAccountItems(UIControlledApplication app, bool isLogin)
        {
            foreach (RibbonItem item in app.GetRibbonPanels(TabName).SelectMany(p => p.GetItems()).Where(i => AccountItems.Contains(i.Name)))
                item.Visible = (item.Name == AccountItems[0]) != isLogin;
        }

        private static RibbonPanel GetPanel(UIControlledApplication app, string name)
        {
            return app.GetRibbonPanels(TabName).FirstOrDefault(p => p.Name == name) ?? app.CreateRibbonPanel(TabName, name);
        }

        private static void AddButton(RibbonPanel panel, string name, string text, string dllPath, string className)
        {
            if (!panel.GetItems().Any(i => i.Name == name))
                panel.AddItem(new PushButtonData(name, text, dllPath, className));
        }

        /// <summary>
        /// One entry of the login settings, "" when it or the file is missing.
        /// </summary>
        internal static string ReadXmlElement(string elementName)
        {
            if (!File.Exists(loginConfigPath))
                return "";
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(loginConfigPath);
            XmlNode node = xmlDoc.DocumentElement.SelectSingleNode(elementName);
            return node == null ? "" : node.InnerText;
        }

        /// <summary>
        /// Sends a request and returns the reply's body, or null when it fails.
        /// </summary>
        internal static string TrySend(string method, string url, IDictionary<string, string> parameters)
        {
            try
            {
                return http.Excute(Request(method, url, parameters)).Body;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A request to the sign-in service (a path) or to a full address, carrying the user's token
        /// and the captcha's Signup-Key and cookies.
        /// </summary>
        private static HttpRequestParameter Request(string method, string url, IDictionary<string, string> parameters)
        {
            return new HttpRequestParameter
            {
                Method = method,
                Url = url.StartsWith("/") ? ReadXmlElement("Server").TrimEnd('/') + url : url,
                ContentType = "application/json",
                HeaderValue = IsLogin() ? "Bearer " + userInfo.UserToken : "",
                SignupKey = signupKey,
                Cookie = cookie,
                Parameters = parameters
            };
        }
    }
}
