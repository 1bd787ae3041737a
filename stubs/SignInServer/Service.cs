// Stand-in for the online sign-in service that Revit2GFCLogin.LoginUtil calls (see README).
// Accounts come from accounts.xml; tokens, captchas and text-message codes live in memory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml;

namespace SignInServer
{
    public class Service
    {
        static readonly string[] ProfileFields = { "id", "fullname", "mobile", "email", "qq", "company" };
        readonly string accountsPath;
        readonly XmlDocument accounts = new XmlDocument();
        readonly HttpListener listener = new HttpListener();
        readonly JavaScriptSerializer json = new JavaScriptSerializer();
        readonly Random random = new Random();
        readonly Dictionary<string, XmlElement> tokens = new Dictionary<string, XmlElement>();
        readonly Dictionary<string, string> captchas = new Dictionary<string, string>();
        readonly Dictionary<string, string> smsCodes = new Dictionary<string, string>();
        readonly Dictionary<string, DateTime> smsSent = new Dictionary<string, DateTime>();

        public Service(string accountsPath)
        {
            this.accountsPath = accountsPath;
            accounts.Load(accountsPath);
        }

        public void Start(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    lock (this) Handle(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                var args = string.IsNullOrEmpty(body) ? new Dictionary<string, object>() : json.Deserialize<Dictionary<string, object>>(body);
                string route = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/');
                Log(route);
                switch (route)
                {
                    case "POST /login": Login(response, Arg(args, "username"), Arg(args, "password")); break;
                    case "GET /user": Profile(response, User(request)); break;
                    case "PUT /user": PutProfile(response, User(request), args); break;
                    case "GET /captcha": Captcha(response); break;
                    case "POST /captcha/validate":
                        Status(response, CaptchaOk(request, Arg(args, "captcha")) ? 200 : 400); break;
                    case "POST /sms": SendSms(response, request, Arg(args, "captcha"), Arg(args, "mobile")); break;
                    case "POST /sms/validate": Status(response, SmsOk(Arg(args, "mobile"), Arg(args, "code")) ? 200 : 400); break;
                    case "PUT /user/mobile": BindMobile(response, User(request), Arg(args, "mobile"), Arg(args, "code")); break;
                    case "POST /tracking":
                        File.AppendAllText(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(accountsPath)), "tracking.log"),
                            DateTime.Now.ToString("s") + " " + body + Environment.NewLine);
                        Status(response, 200); break;
                    case "GET /usercenter": UserCenter(response, User(request)); break;
                    default: Status(response, 404); break;
                }
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                Status(response, 500);
            }
        }

        void Login(HttpListenerResponse response, string name, string password)
        {
            XmlElement account = Accounts().FirstOrDefault(a => !string.IsNullOrEmpty(name)
                && (a.GetAttribute("email") == name || a.GetAttribute("mobile") == name));
            if (account == null || account.GetAttribute("password") != password)
            {
                Status(response, 401);
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = account;
            Reply(response, 200, new Dictionary<string, string> { { "access_token", token } });
        }

        void Profile(HttpListenerResponse response, XmlElement account)
        {
            if (account == null) { Status(response, 401); return; }
            Reply(response, 200, ProfileFields.ToDictionary(f => f, f => account.GetAttribute(f)));
        }

        void PutProfile(HttpListenerResponse response, XmlElement account, Dictionary<string, object> args)
        {
            if (account == null) { Status(response, 401); return; }
            // The mobile number changes only through PUT /user/mobile, which checks the text-message code.
            foreach (string field in new[] { "fullname", "qq", "company" })
                if (args.ContainsKey(field)) account.SetAttribute(field, Arg(args, field));
            accounts.Save(accountsPath);
            Profile(response, account);
        }

        void Captcha(HttpListenerResponse response)
        {
            string key = Guid.NewGuid().ToString("N");
            string text = random.Next(1000, 10000).ToString();
            captchas[key] = text;
            Log("captcha " + key + ": " + text);
            using (var bitmap = new Bitmap(80, 30))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 14))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                graphics.DrawString(text, font, Brushes.Black, 8, 4);
                bitmap.Save(stream, ImageFormat.Png);
                response.Headers["Signup-Key"] = key;
                response.ContentType = "image/png";
                Write(response, 200, stream.ToArray());
            }
        }

        bool CaptchaOk(HttpListenerRequest request, string captcha)
        {
            string key = request.Headers["Signup-Key"] ?? "", text;
            return captchas.TryGetValue(key, out text) && text == captcha;
        }

        void SendSms(HttpListenerResponse response, HttpListenerRequest request, string captcha, string mobile)
        {
            DateTime last;
            if (!CaptchaOk(request, captcha) || string.IsNullOrEmpty(mobile)) { Status(response, 400); return; }
            if (smsSent.TryGetValue(mobile, out last) && DateTime.Now - last < TimeSpan.FromSeconds(60)) { Status(response, 403); return; }
            smsSent[mobile] = DateTime.Now;
            captchas.Remove(request.Headers["Signup-Key"]);
            smsCodes[mobile] = random.Next(100000, 1000000).ToString();
            // No phone exists here: the code is written to the console instead of being sent.
            Log("SMS code for " + mobile + ": " + smsCodes[mobile]);
            Status(response, 200);
        }

        bool SmsOk(string mobile, string code)
        {
            string sent;
            return !string.IsNullOrEmpty(mobile) && smsCodes.TryGetValue(mobile, out sent) && sent == code;
        }

        void BindMobile(HttpListenerResponse response, XmlElement account, string mobile, string code)
        {
            if (account == null) { Status(response, 401); return; }
            if (!SmsOk(mobile, code)) { Status(response, 400); return; }
            if (Accounts().Any(a => a != account && a.GetAttribute("mobile") == mobile)) { Status(response, 409); return; }
            smsCodes.Remove(mobile);
            account.SetAttribute("mobile", mobile);
            accounts.Save(accountsPath);
            Profile(response, account);
        }

        void UserCenter(HttpListenerResponse response, XmlElement account)
        {
            if (account == null) { Status(response, 401); return; }
            var html = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>User centre (stand-in)</title></head><body><table>");
            foreach (string field in ProfileFields)
                html.Append("<tr><td>" + field + "</td><td>" + WebUtility.HtmlEncode(account.GetAttribute(field)) + "</td></tr>");
            response.ContentType = "text/html; charset=utf-8";
            Write(response, 200, Encoding.UTF8.GetBytes(html.Append("</table></body></html>").ToString()));
        }

        /// <summary>The account of the token in "Authorization: Bearer token" or in ?access_token=.</summary>
        XmlElement User(HttpListenerRequest request)
        {
            string token = request.QueryString["access_token"] ?? (request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
            XmlElement account;
            return tokens.TryGetValue(token, out account) ? account : null;
        }

        IEnumerable<XmlElement> Accounts()
        {
            return accounts.DocumentElement.ChildNodes.OfType<XmlElement>();
        }

        static string Arg(Dictionary<string, object> args, string name)
        {
            object value;
            return args.TryGetValue(name, out value) && value != null ? value.ToString() : null;
        }

        void Status(HttpListenerResponse response, int code)
        {
            Reply(response, code, new Dictionary<string, string> { { "status", code.ToString() } });
        }

        void Reply(HttpListenerResponse response, int code, object value)
        {
            response.ContentType = "application/json; charset=utf-8";
            Write(response, code, Encoding.UTF8.GetBytes(json.Serialize(value)));
        }

        static void Write(HttpListenerResponse response, int code, byte[] bytes)
        {
            response.StatusCode = code;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        static void Log(string line)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + line);
        }
    }
}
