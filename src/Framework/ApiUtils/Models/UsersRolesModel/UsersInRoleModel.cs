/*
 * Pairs an Id with two string lists, users to enroll and users to remove, with no declared
 * validation.
 */
namespace GALREVAN.Framework.ApiUtils.Models.UsersRolesModel
{
    using System.Collections.Generic;

    public class UsersInRoleModel
    {
        public string Id { get; set; }

        public List<string> EnrolledUsers { get; set; }

        public List<string> RemovedUsers { get; set; }
    }
}
