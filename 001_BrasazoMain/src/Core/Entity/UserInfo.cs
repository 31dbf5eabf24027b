/*
 * Holds the signed-in user's id, which names that user's cache folders.
 */
namespace Brasazo.Core.Entity
{
    public class UserInfo
    {
        public string UserId { get; set; }
    }
}
