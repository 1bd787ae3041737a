using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;

namespace Revit2GFCLogin
{
    /// <summary>
    /// Http Cookie参数
    /// </summary>
    public class HttpCookieType
    {
        /// <summary>
        /// Cookie
        /// </summary>
        public CookieCollection CookieCollection { get; set; }


        /// <summary>
        /// 字符Cookie
        /// </summary>
        public string CookieString { get; set; }
    }

    /// <summary>
    /// This is the IHttpProvider implementation that forwards every call to the static
    /// HttpUtil.Excute.
    /// </summary>
    public class HttpProvider : IHttpProvider
    {
        public HttpResponseParameter Excute(HttpRequestParameter requestParameter)
        {
            return HttpUtil.Excute(requestParameter);
        }
    }

    /// <summary>
    /// Http请求参数
    /// </summary>
    public class HttpRequestParameter
    {
        public HttpRequestParameter()
        {
            // UTF-8 is the default for both the body bytes and response decoding, unless the
            // caller replaces it.
            Encoding = Encoding.UTF8;
        }
        /// <summary>
        /// 请求方法
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// 请求是否返回图片
        /// </summary>
        public bool BImage { get; set; }

        /// <summary>
        /// 请求头数据
        /// </summary>
        public string HeaderValue { get; set; }

        /// <summary>
        /// ContentType
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// 请求重签名 key
        /// </summary>
        public string SignupKey { get; set; }

        /// <summary>
        /// 路径
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// cookies
        /// </summary>
        public HttpCookieType Cookie { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        public Encoding Encoding { get; set; }

        /// <summary>
        /// 参数
        /// </summary>
        public IDictionary<string, string> Parameters { get; set; }

        public string RefererUrl { get; set; }
    }

    /// <summary>
    /// Http结果参数
    /// </summary>
    public class HttpResponseParameter
    {
        public HttpResponseParameter()
        {
            // This starts non-null, but SetResponse replaces it with the response's cookies.
            Cookie = new HttpCookieType();
        }
        /// <summary>
        /// 请求url
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// 请求状态
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Cookie
        /// </summary>
        public HttpCookieType Cookie { get; set; }

        /// <summary>
        /// 返回的BODY数据
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// 请求重签名 key
        /// </summary>
        public string SignupKey { get; set; }


        /// <summary>
        /// 返回的图片
        /// </summary>
        public System.Drawing.Image OImage { get; set; }
    }

    /// <summary>
    /// Http请求帮助类
    /// </summary>
    public class HttpUtil
    {

        /// <summary>
        /// 请求鉴权参数
        /// </summary>
        public const string AccessToken = "access_token";
        

        #region 请求开发者云数据返回属性
        /// <summary>
        /// These are the JSON field names of the account reply, meant to be passed as the parameter
        /// to GetParameterByBody.
        /// </summary>
        public const string CloudId = "id";
        public const string UserNick = "fullname";
        public const string Mobile = "mobile";
        public const string Email = "email";
        public const string QQ = "qq";
        public const string Company = "company";
        #endregion

        /// <summary>
        /// Put 请求
        /// </summary>
        public const string Put = "PUT";

        /// <summary>
        /// Post 请求
        /// </summary>
        public const string Post = "POST";

        /// <summary>
        /// Get 请求
        /// </summary>
        public const string Get = "GET";

        /// <summary>
        /// 处理请求
        /// </summary>
        /// <param name="requestParameter"></param>
        /// <returns></returns>
        public static HttpResponseParameter Excute(HttpRequestParameter requestParameter)
        {
            // 创建请求对象
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(requestParameter.Url, UriKind.RelativeOrAbsolute));

            // 设置头
            SetHeader(webRequest, requestParameter);
            // 设置Cookie
            SetCookie(webRequest, requestParameter);
            // 验证安全证书
            if (Regex.IsMatch(requestParameter.Url, "^https://"))
            {
                // This replaces the callback for the whole AppDomain, not just this request, so it
                // stays in force for every later HTTPS call in the process. It accepts a
                // certificate only when there are no SSL policy errors.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
            }
            // 设置参数
            SetParameter(webRequest, requestParameter);

            // 设置响应消息结果并返回
            return SetResponse(webRequest, requestParameter);
        }

        /// <summary>
        /// 设置头
        /// </summary>
        /// <param name="webRequest"></param>
        /// <param name="requestParameter"></param>
        private static void SetHeader(HttpWebRequest webRequest, HttpRequestParameter requestParameter)
        {
            // 请求方法
            webRequest.Method = requestParameter.Method;

            // 定义请求类型
            webRequest.ContentType = requestParameter.ContentType;

            // 设置授权
            webRequest.Headers.Set(HttpRequestHeader.Authorization, requestParameter.HeaderValue);

            // 如果需要做请求重签名 则添加该头
            if (!string.IsNullOrEmpty(requestParameter.SignupKey))
            {
                // The Signup-Key header is added only when a key is given. An empty key sends no
                // header at all.
                webRequest.Headers.Set("Signup-Key", requestParameter.SignupKey);
            }
        }

        /// <summary>
        /// 设置Cookie
        /// </summary>
        /// <param name="webRequest"></param>
        /// <param name="requestParameter"></param>
        private static void SetCookie(HttpWebRequest webRequest, HttpRequestParameter requestParameter)
        {
            // 初始化CookieContainer
            webRequest.CookieContainer = new CookieContainer();

            // 设置Cookie
            if (requestParameter.Cookie != null && !string.IsNullOrEmpty(requestParameter.Cookie.CookieString))
            {
                // The raw cookie string goes straight into the Cookie header. A container replaces
                // that header when the request is sent, so with a CookieCollection below the
                // container's cookies go instead, and with the raw string alone no container is kept.
                webRequest.Headers[HttpRequestHeader.Cookie] = requestParameter.Cookie.CookieString;
            }
            // An empty collection is skipped, leaving a fresh, empty container on the request.
            if (requestParameter.Cookie != null && requestParameter.Cookie.CookieCollection != null && requestParameter.Cookie.CookieCollection.Count > 0)
            {
                webRequest.CookieContainer.Add(requestParameter.Cookie.CookieCollection);
            }
            else if (requestParameter.Cookie != null && !string.IsNullOrEmpty(requestParameter.Cookie.CookieString))
            {
                webRequest.CookieContainer = null;
            }
        }

        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="webRequest"></param>
        /// <param name="requestParameter"></param>
        private static void SetParameter(HttpWebRequest webRequest, HttpRequestParameter requestParameter)
        {
            if (requestParameter.Parameters == null || !(requestParameter.Parameters.Count > 0)) return;
            // Only POST and PUT send Parameters, as a JSON body. For GET the dictionary is
            // ignored. The comparison is case-sensitive, so "post" sends no body, and a null
            // Method throws here.
            if (requestParameter.Method.Equals(Post) || requestParameter.Method.Equals(Put))
            {
                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                // The dictionary becomes one flat JSON object, e.g. {"user":"a","pwd":"b"}. Every
                // value goes out as a JSON string.
                string body = jsSerializer.Serialize(requestParameter.Parameters);
                // 写入请求体
                var postBytes = requestParameter.Encoding.GetBytes(body);
                // ContentLength must be the encoded byte count, not the character count. Under
                // UTF-8 "é" is 2 bytes, so "aé" gives 3. It has to be set before GetRequestStream
                // is called.
                webRequest.ContentLength = postBytes.Length;
                using (var requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(postBytes, 0, postBytes.Length);
                    requestStream.Close();
                }
            }
        }

        /// <summary>
        /// 返回请求内容
        /// </summary>
        /// <param name="webRequest"></param>
        /// <param name="requestParameter"></param>
        /// <returns></returns>
        private static HttpResponseParameter SetResponse(HttpWebRequest webRequest, HttpRequestParameter requestParameter)
        {
            HttpResponseParameter responseParameter = new HttpResponseParameter();

            // 读取请求返回体
            using (HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse())
            {
                responseParameter.Uri = httpWebResponse.ResponseUri;
                responseParameter.StatusCode = httpWebResponse.StatusCode;
                // 设置Cookie
                responseParameter.Cookie = new HttpCookieType
                {
                    CookieCollection = httpWebResponse.Cookies,
                    CookieString = httpWebResponse.Headers["Set-Cookie"]
                };

                // For image requests the image is decoded from the response stream first. The
                // Signup-Key is taken only on this path, so text responses never fill SignupKey.
                if (requestParameter.BImage)
                {
                    // Image.FromStream needs the stream for the image's lifetime, and the response is
                    // disposed when the using block ends, so the image is read from a copy in memory.
                    MemoryStream imageStream = new MemoryStream();
                    httpWebResponse.GetResponseStream().CopyTo(imageStream);
                    imageStream.Position = 0;
                    responseParameter.OImage = Image.FromStream(imageStream);
                    responseParameter.SignupKey = httpWebResponse.Headers["Signup-Key"];
                }

                // Body is read for every request, using the caller's Encoding, which defaults to
                // UTF-8.
                using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), requestParameter.Encoding))
                {
                    responseParameter.Body = streamReader.ReadToEnd();
                }

            }
            return responseParameter;
        }
        /// <summary>
        /// 根据Body获取属性值
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public static string GetParameterByBody(string parameter, string body)
        {
            try
            {
                // An empty or null body returns null without trying to parse it.
                if (string.IsNullOrEmpty(body))
                    return null;

                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                // ReSharper disable once PossibleNullReferenceException
                Dictionary<string, object> o = (Dictionary<string, object>)jsSerializer.Deserialize(body, typeof(Dictionary<string, object>));
                // A missing key throws KeyNotFoundException, and a JSON null value makes ToString
                // throw. Both end in the catch and return null. A nested object or array comes
                // back as its .NET type name, not as JSON.
                var result = o[parameter];

                return result.ToString();
            }
            catch (Exception)
            {
                // Any parse or lookup failure gives null, so callers cannot tell bad JSON from a
                // missing field.
                return null;
            }
        }
    }
    /// <summary>
    /// 存储用户名和密码的参数类
    /// </summary>
    [Serializable]
    public class LoginInfo
    {
        
        /// <summary>
        /// 用户名
        /// </summary>
        public string LoginName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string PassWord { get; set; }
        /// <summary>
        /// 是否记住密码
        /// </summary>
        public bool SavePassWord { get; set; }
        /// <summary>
        /// 是否自动登录
        /// </summary>
        public bool AutoLogin { get; set; }
    }
}
