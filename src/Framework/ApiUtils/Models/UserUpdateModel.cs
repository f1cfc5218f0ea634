/*
 * Carries a user's first name, last name, username and password for an update.
 */
namespace GALREVAN.Framework.ApiUtils.Models
{
    public class UserUpdateModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
