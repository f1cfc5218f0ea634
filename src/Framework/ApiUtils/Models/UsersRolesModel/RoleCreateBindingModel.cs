/*
 * Carries the fields for creating a role; only Name is validated, as required and between 2 and
 * 256 characters long.
 */
namespace GALREVAN.Framework.ApiUtils.Models.UsersRolesModel
{
    using System.ComponentModel.DataAnnotations;

    public class RoleCreateBindingModel
    {
        public string Company { get; set; }

        [Required]
        [StringLength(256, ErrorMessage = "The {0} must be at least {2} characters long.", MinimumLength = 2)]
        [Display(Name = "Role name")]
        public string Name { get; set; }

        public string Description { get; set; }
    }
}
