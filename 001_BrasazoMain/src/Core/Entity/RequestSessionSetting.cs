using Brasazo.Core.Conf;
using Brasazo.Core.Util;

namespace Brasazo.Core.Entity
{
    /// <summary>
    /// What a browser sends and keeps for one site: the token added to requests for Domain, the
    /// cache folder of its request context, and the cookies restored at start.
    /// </summary>
    public class RequestSessionSetting
    {
        public string Token { get; set; }
        public string Domain { get; set; }
        public string CachePath { get; set; }
        public string CookieData { get; set; }

        /// <summary>
        /// The program's own server, read at each use so a later sign-in is picked up: the signed-in
        /// token, that server's domain and the user's cache folder.
        /// </summary>
        public static RequestSessionSetting GarmetiaUserSetting
        {
            get
            {
                AccountSetting account = GlobalConf.accountSetting;
                return new RequestSessionSetting()
                {
                    Token = account.Token,
                    Domain = GarmetiaUtil.getDomain(GarmetiaUtil.url("")),
                    CachePath = GarmetiaUtil.defaultUserCachePath(account.UserInfo == null ? "" : account.UserInfo.UserId),
                };
            }
        }

        /// <summary>
        /// Any other site: no token is sent.
        /// </summary>
        public static RequestSessionSetting DefaultSetting
        {
            get { return new RequestSessionSetting(); }
        }
    }
}
