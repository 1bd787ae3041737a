namespace Revit2GFCLogin
{
    public class UserInfo
    {
        /// <summary>
        /// 登录邮箱
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 登录密文
        /// </summary>
        public string PassWord { get; set; }
        /// <summary>
        /// 昵称
        /// </summary>
        public string UserNick { get; set; }
        /// <summary>
        /// 云id
        /// </summary>
        public string CloudId { get; set; }
        /// <summary>
        /// 云令牌
        /// </summary>
        public string UserToken { get; set; }
        /// <summary>
        /// 电子邮箱
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string Mobile { get; set; }
        /// <summary>
        /// QQ
        /// </summary>
        public string QQ { get; set; }
        /// <summary>
        /// 公司
        /// </summary>
        public string Company { get; set; }
        /// <summary>
        /// 生日
        /// </summary>
        public string Birthday { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public string Gender { get; set; }
    }
}
