/*
 * Tests the login layer against a local sign-in service that the class fixture starts once on a
 * free loopback port, serving a copy of the accounts file in a temporary folder. Because LoginUtil
 * keeps its paths and current user in static state, each test's constructor points those paths
 * into the fixture folder. It then writes a config whose Server and Tracking entries target that
 * port, removes saved accounts and resets the login state on a fresh ribbon. The tests cover
 * password login, profile fetching, remembered-password encryption, auto-login, config updates and
 * ribbon switching, checking the config file, the ribbon items and the service's tracking log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;
using Autodesk.Revit.UI;
using Revit2GFCControls;
using Revit2GFCControls.Public;
using Revit2GFCLogin;
using Xunit;

namespace Revit2GFC.Tests
{
    /// <summary>
    /// Starts the sign-in stand-in on a free local port with a copy of its accounts, and points
    /// LoginUtil's settings and saved accounts at a temporary folder.
    /// </summary>
    public sealed class SignInFixture : IDisposable
    {
        /// <summary>
        /// A GUID in the name gives each fixture its own folder; Dispose deletes it recursively,
        /// taking the config, saved accounts and tracking log with it.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "LoginTests-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        readonly SignInServer.Service service;

        public SignInFixture()
        {
            Directory.CreateDirectory(Dir);
            // The service works on its own copy of accounts.xml from the test output folder, so
            // nothing it writes reaches the shipped file; File.Copy throws if that file is absent.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.xml"), Path.Combine(Dir, "accounts.xml"));
            Port = FreePort();
            service = new SignInServer.Service(Path.Combine(Dir, "accounts.xml"));
            service.Start(Port);
        }

        /// <summary>
        /// Binding a listener to port 0 lets the OS choose an unused loopback port; reading
        /// LocalEndpoint after Start yields it, and Stop releases it so the caller can bind it
        /// next.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            // The service is stopped before the folder is deleted so none of its files are still
            // open.
            service.Stop();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// xUnit builds one SignInFixture for the whole class but a new LoginTests for every test, so
    /// the constructor below runs before each test while the service and folder are shared.
    /// </summary>
    public class LoginTests : IClassFixture<SignInFixture>
    {
        const string Tab = "Cubicost BIM QTO";
        const string Ui = "/plugin/bin/Revit2GFCUI.dll";
        readonly SignInFixture server;

        public LoginTests(SignInFixture server)
        {
            this.server = server;
            // These paths are static fields, so every test sets them again; the user folder is not
            // created here, which is why the auto-login test creates it itself.
            LoginUtil.loginConfigPath = Path.Combine(server.Dir, "LoginConfig.xml");
            LoginUtil.userInfoPath = Path.Combine(server.Dir, "user", "LoginInfo.json");
            // The Server URL ends in a slash and Tracking sits under /tracking on the same port;
            // empty AutoLogin and GQI elements exist from the start for UpdateXmlElement and
            // Setting.
            File.WriteAllText(LoginUtil.loginConfigPath, "<LoginConfig><Server>http://127.0.0.1:" + server.Port + "/</Server>"
                + "<Tracking>http://127.0.0.1:" + server.Port + "/tracking</Tracking><AutoLogin /><GQI /></LoginConfig>");
            // Saved accounts from an earlier test in the same fixture folder would otherwise feed
            // auto-login.
            if (File.Exists(LoginUtil.userInfoPath)) File.Delete(LoginUtil.userInfoPath);
            // Logging off on a throwaway ribbon clears the user token and the AutoLogin entry that
            // an earlier test may have left in the shared state.
            LoginUtil.RibbonChange(false, NewApp());
        }

        /// <summary>The tab, panel and kept export button that Revit2GFCUI.OnStartup makes before it calls LoginUtil.</summary>
        static UIControlledApplication NewApp()
        {
            var app = new UIControlledApplication(new Autodesk.Revit.ApplicationServices.Application());
            app.CreateRibbonTab(Tab);
            // The export button is named "Export GFC"; storing it in MenuData.ExportBtn lets
            // RibbonChange enable or disable it, which the last test checks.
            RibbonItem export = app.CreateRibbonPanel(Tab, "BIM Manage").AddItem(new PushButtonData("Export GFC", "Export GFC", Ui, "Revit2GFCUI.ExportCommand"));
            MenuData.ExportBtn = new ControlData { Item = export };
            return app;
        }

        /// <summary>
        /// Reloads the file on every call so it sees what LoginUtil last wrote; a missing element
        /// leaves SelectSingleNode null and fails the test with a NullReferenceException.
        /// </summary>
        static string Setting(string name)
        {
            var doc = new XmlDocument();
            doc.Load(LoginUtil.loginConfigPath);
            return doc.DocumentElement.SelectSingleNode(name).InnerText;
        }

        static Dictionary<string, RibbonItem> Items(UIControlledApplication app)
        {
            // ToDictionary throws on a repeated item name, so any ribbon holding duplicate buttons
            // fails here.
            return app.GetRibbonPanels(Tab).SelectMany(p => p.GetItems()).ToDictionary(i => i.Name);
        }

        static void AssertLoggedInRibbon(UIControlledApplication app, bool loggedIn)
        {
            var items = Items(app);
            // Login is visible exactly when logged out, and the other three buttons exactly when
            // logged in.
            Assert.Equal(!loggedIn, items["Login"].Visible);
            foreach (string name in new[] { "Change", "User Center", "Log Off" })
                Assert.Equal(loggedIn, items[name].Visible);
        }

        [Fact]
        public void PassWordLogin_with_a_wrong_password_fails_with_401_in_Body()
        {
            var response = new HttpResponseParameter();
            // The ref parameter receives the service's reply even on failure, which is how the 401
            // status reaches the Body.
            Assert.False(LoginUtil.PassWordLogin("demo@example.com", "wrong", ref response));
            Assert.Contains("401", response.Body);
            Assert.True(string.IsNullOrEmpty(LoginUtil.CurrentUserInfo().UserToken));
        }

        [Fact]
        public void Excute_sends_a_raw_cookie_string_given_without_a_collection()
        {
            // A second listener on another free port echoes the request's Cookie header as its
            // body; a missing header echoes an empty body.
            string url = "http://127.0.0.1:" + SignInFixture.FreePort() + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // GetContextAsync serves exactly one request, which is all this test sends.
            listener.GetContextAsync().ContinueWith(t =>
            {
                byte[] cookie = Encoding.UTF8.GetBytes(t.Result.Request.Headers["Cookie"] ?? "");
                t.Result.Response.OutputStream.Write(cookie, 0, cookie.Length);
                t.Result.Response.Close();
            });
            HttpResponseParameter response = HttpUtil.Excute(new HttpRequestParameter
            {
                Method = HttpUtil.Get, Url = url, Cookie = new HttpCookieType { CookieString = "sid=abc" }
            });
            // Excute has already returned the reply by this point, so closing the listener cannot
            // cut the exchange short.
            listener.Close();
            Assert.Equal("sid=abc", response.Body);
        }

        [Fact]
        public void GetUserInfo_fills_the_current_user_from_the_profile()
        {
            var response = new HttpResponseParameter();
            Assert.True(LoginUtil.PassWordLogin("13800000001", "demo123", ref response));
            // The stored user token must equal the access token parsed out of the login response
            // body.
            Assert.Equal(LoginUtil.CurrentUserInfo().UserToken, HttpUtil.GetParameterByBody(HttpUtil.AccessToken, response.Body));
            Assert.True(LoginUtil.GetUserInfo("13800000001", "demo123"));
            UserInfo user = LoginUtil.CurrentUserInfo();
            Assert.Equal("10001", user.CloudId);
            Assert.Equal("演示用户", user.UserNick);
            Assert.Equal("demo@example.com", user.Email);
            Assert.Equal("13800000001", user.Mobile);
            Assert.Equal("10001", user.QQ);
            Assert.Equal("示例公司", user.Company);
            // The profile's password is stored encrypted and decrypts back to the login password.
            Assert.Equal("demo123", MyEncrypt.DecryptDES(user.PassWord));
        }

        [Fact]
        public void Remembered_passwords_are_protected_for_the_user_and_those_saved_with_DES_still_read()
        {
            string saved = MyEncrypt.EncryptDES("demo123");
            // Two encryptions of the same text differ, yet both decrypt to it.
            Assert.NotEqual(saved, MyEncrypt.EncryptDES("demo123"));
            Assert.Equal("demo123", MyEncrypt.DecryptDES(saved));
            // A fixed DES ciphertext must still decrypt, so DecryptDES reads both forms.
            Assert.Equal("demo123", MyEncrypt.DecryptDES("ViKIXNGnvyA="));
        }

        [Fact]
        public void IsLoginForCommand_logs_in_with_the_saved_account_marked_AutoLogin()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LoginUtil.userInfoPath));
            // Only the second saved account has AutoLogin and a stored password; the first, listed
            // earlier, must be passed over.
            File.WriteAllText(LoginUtil.userInfoPath, new JavaScriptSerializer().Serialize(new List<LoginInfo>
            {
                new LoginInfo { LoginName = "new@example.com", PassWord = "", SavePassWord = false, AutoLogin = false },
                new LoginInfo { LoginName = "demo@example.com", PassWord = MyEncrypt.EncryptDES("demo123"), SavePassWord = true, AutoLogin = true }
            }));
            // Registering the product's UI assembly under GQI is what MergeRibbon builds the login
            // buttons from.
            LoginUtil.UpdateXmlElement("GQI", Ui);
            var app = NewApp();
            LoginUtil.MergeRibbon(app);

            Assert.True(LoginUtil.IsLoginForCommand(app));

            Assert.Equal("10001", LoginUtil.CurrentUserInfo().CloudId);
            Assert.Equal("demo@example.com", Setting("AutoLogin"));
            AssertLoggedInRibbon(app, true);
            // The service appends tracking events to tracking.log in the fixture folder; event
            // 10101 must have been posted for this login.
            Assert.Contains("\"event\":\"10101\"", File.ReadAllText(Path.Combine(server.Dir, "tracking.log")));

            // Logging off stops the auto-login but keeps the saved password.
            LoginUtil.RibbonChange(false, app);
            // Index 1 is the AutoLogin account, as the list was written in that order.
            LoginInfo saved = new JavaScriptSerializer().Deserialize<List<LoginInfo>>(File.ReadAllText(LoginUtil.userInfoPath))[1];
            Assert.False(saved.AutoLogin);
            Assert.Equal("demo123", MyEncrypt.DecryptDES(saved.PassWord));
        }

        [Fact]
        public void UpdateXmlElement_writes_and_clears_entries_and_creates_the_file()
        {
            LoginUtil.UpdateXmlElement("GQI", Ui);
            // GGJ is absent from the written template, so this shows UpdateXmlElement adds missing
            // elements.
            LoginUtil.UpdateXmlElement("GGJ", "x");
            Assert.Equal(Ui, Setting("GQI"));
            Assert.Equal("x", Setting("GGJ"));
            LoginUtil.UpdateXmlElement("GQI", "");
            Assert.Equal("", Setting("GQI"));

            File.Delete(LoginUtil.loginConfigPath);
            // With the file deleted, the update must recreate it with the element present.
            LoginUtil.UpdateXmlElement("AutoLogin", "");
            Assert.Equal("", Setting("AutoLogin"));
        }

        [Fact]
        public void Ribbon_is_built_from_the_registered_product_and_switches_between_login_states()
        {
            LoginUtil.UpdateXmlElement("GQI", Ui);
            var app = NewApp();
            LoginUtil.HelpRibbon(app, Ui, "帮助GQI");
            LoginUtil.MergeRibbon(app);
            // The second merge must not add buttons again; Items would throw on the duplicate
            // names.
            LoginUtil.MergeRibbon(app);

            var items = Items(app);
            var expected = new[] { "ExportCommand", "SpecificationCommand", "AboutCMD", "ExportVisibleCommand", "ModelCheckCommand",
                "ElementVisibilityCommand", "LoginCommand", "ChangeCommand", "UserCenterCommand", "LogOffCommand" };
            // Class names are compared sorted and without the namespace prefix, so the ribbon must
            // hold exactly these ten commands in any order.
            Assert.Equal(expected.OrderBy(c => c), items.Values.Cast<PushButton>().Select(b => b.ClassName.Replace("Revit2GFCUI.", "")).OrderBy(c => c));
            // Every button must load from the assembly path registered under GQI.
            Assert.All(items.Values.Cast<PushButton>(), b => Assert.Equal(Ui, b.AssemblyName));
            AssertLoggedInRibbon(app, false);

            var response = new HttpResponseParameter();
            Assert.True(LoginUtil.PassWordLogin("demo@example.com", "demo123", ref response));
            Assert.True(LoginUtil.GetUserInfo("demo@example.com", "demo123"));
            LoginUtil.RibbonChange(true, app);
            AssertLoggedInRibbon(app, true);
            // The items were captured before login; they are the same button objects, so their
            // state shows what RibbonChange did to them.
            Assert.True(items["Export GFC"].Enabled);
            Assert.Equal("demo@example.com", Setting("AutoLogin"));

            LoginUtil.RibbonChange(false, app);
            AssertLoggedInRibbon(app, false);
            Assert.False(items["Export GFC"].Enabled);
            // Logging off leaves the token null, not an empty string.
            Assert.Null(LoginUtil.CurrentUserInfo().UserToken);
            Assert.Equal("", Setting("AutoLogin"));
        }
    }
}
