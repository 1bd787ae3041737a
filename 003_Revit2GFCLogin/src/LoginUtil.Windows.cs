using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Revit2GFCLogin
{
    /// <summary>
    /// The LoginUtil members that name WPF types: the windows and their field highlighting. They are
    /// kept apart (no WPF-typed fields, no inlining) so the rest of LoginUtil runs where WPF does not.
    /// </summary>
    public static partial class LoginUtil
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ShowLoginForm()
        {
            return Login.GetInstance().ShowDialog() == true;
        }

        /// <summary>
        /// A new picture captcha; its Signup-Key and cookies go with the captcha and text-message
        /// requests that follow.
        /// </summary>
        public static ImageSource GetPicture()
        {
            try
            {
                HttpRequestParameter request = Request(HttpUtil.Get, "/captcha", null);
                request.BImage = true;
                HttpResponseParameter response = http.Excute(request);
                signupKey = response.SignupKey;
                cookie = response.Cookie;
                MemoryStream stream = new MemoryStream();
                response.OImage.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                return bitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void ShowErrorMessage(Border border, Panel panel)
        {
            border.BorderBrush = Brushes.Red;
            panel.Visibility = Visibility.Visible;
        }

        public static void ShowBorder(Border border, Panel panel)
        {
            border.BorderBrush = new SolidColorBrush(Color.FromRgb(0x2D, 0x7B, 0xD6));
            panel.Visibility = Visibility.Collapsed;
        }

        public static void HideBorder(Border border)
        {
            border.BorderBrush = new SolidColorBrush(Color.FromRgb(0xCC, 0xCC, 0xCC));
        }

        /// <summary>
        /// Lets only digits and the editing keys through.
        /// </summary>
        public static void OnlyNum(KeyEventArgs e)
        {
            bool digit = (e.Key >= Key.D0 && e.Key <= Key.D9 && Keyboard.Modifiers == ModifierKeys.None)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9);
            bool edit = e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Tab || e.Key == Key.Left || e.Key == Key.Right;
            e.Handled = !digit && !edit;
        }

        /// <summary>
        /// "获取信息失败，请重新尝试": OK tries again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool RetryUserInfo()
        {
            return InfoError.GetInstance().ShowDialog() == true;
        }

        /// <summary>
        /// Asks for the missing profile fields; the mobile window also binds a number.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CompleteUserInfo(bool bindMobile)
        {
            if (bindMobile)
                MoreInfoForMobile.GetInstance().ShowDialog();
            else
                MoreInfo.GetInstance().ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowBrowserError(string url)
        {
            BrowserError browserError = BrowserError.GetInstance();
            browserError.Web = url;
            browserError.ShowDialog();
        }
    }
}
