/*
 * Validates a password change: NewPassword is required with 6 to 100 characters, and
 * ConfirmPassword is required and must equal NewPassword, or validation fails with the mismatch
 * message.
 */
namespace GALREVAN.UserRolesManagement.Apis.Models
{
    using System.ComponentModel.DataAnnotations;

    public class UserChangePasswordModel
    {
        [Required(ErrorMessage = "New password can not be empty.")]
        [StringLength(100, ErrorMessage = "The {0} must be at least {2} characters long.", MinimumLength = 6)]
        [Display(Name = "New password")]
        public string NewPassword { get; set; }

        [Required]
        [Display(Name = "Confirm new password")]
        [Compare("NewPassword", ErrorMessage = "The new password and confirmation password do not match.")]
        public string ConfirmPassword { get; set; }
    }
}
