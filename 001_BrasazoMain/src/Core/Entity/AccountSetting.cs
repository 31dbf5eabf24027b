namespace Brasazo.Core.Entity
{
    /// <summary>
    /// The signed-in account: the token sent to the program's server and the user it belongs to.
    /// </summary>
    public class AccountSetting
    {
        public string Token { get; set; }
        public UserInfo UserInfo { get; set; }
    }
}
