namespace Brasazo.Core.Entity
{
    /// <summary>
    /// The website account that an account-registration job logs in to.
    /// </summary>
    public class WebAccountLoginDto
    {
        public long WebsiteId { get; set; }
        public string WebsiteName { get; set; }
    }
}
