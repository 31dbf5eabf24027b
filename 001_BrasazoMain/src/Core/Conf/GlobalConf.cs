using Brasazo.Core.Entity;

namespace Brasazo.Core.Conf
{
    /// <summary>
    /// Program-wide state: the account in use. UserInfo stays null until someone signs in.
    /// </summary>
    public class GlobalConf
    {
        public static AccountSetting accountSetting = new AccountSetting();
    }
}
