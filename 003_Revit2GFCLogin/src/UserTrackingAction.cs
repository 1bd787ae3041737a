using System;
using System.Collections.Generic;

namespace Revit2GFCLogin
{
    /// <summary>
    /// Usage tracking: sends an event (10101 = login) with the signed-in user to the tracking
    /// address in the login settings.
    /// </summary>
    public class UserTrackingAction
    {
        private static UserTrackingAction instance;

        private UserTrackingAction() { }

        public static UserTrackingAction GetInstance()
        {
            if (instance == null)
                instance = new UserTrackingAction();
            return instance;
        }

        /// <summary>
        /// Sends one event; one that could not be delivered never stops the command.
        /// </summary>
        public void SendTrackingInfo(object context, string eventCode, string eventParam, string remark)
        {
            UserInfo user = LoginUtil.CurrentUserInfo();
            LoginUtil.TrySend(HttpUtil.Post, LoginUtil.ReadXmlElement("Tracking"), new Dictionary<string, string>
            {
                { "event", eventCode }, { "param", eventParam ?? "" }, { "remark", remark ?? "" },
                { HttpUtil.CloudId, user.CloudId ?? "" }, { "user", user.UserName ?? "" }, { "time", DateTime.Now.ToString("s") }
            });
        }
    }
}
