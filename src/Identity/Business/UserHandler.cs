/*
 * Creates a user for an application. The model is mapped to a SystemUser, the password is replaced
 * by an ASP.NET Core Identity hash, role links are added, and everything is written in one save.
 */
namespace GALREVAN.Identity.Business
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.DB;
    using GALREVAN.Identity.DB.Entities;
    using Microsoft.AspNetCore.Identity;

    public interface IUserHandler
    {
        /// <summary>Stores the user with a hashed password, holding the roles of ListAddRoleId.</summary>
        Task<Response> CreateAsync(UserCreateModel model, Guid applicationId);
    }

    public class UserHandler : BaseHandler, IUserHandler
    {
        public UserHandler(IdentityDataContext db) : base(db)
        {
        }

        public Task<Response> CreateAsync(UserCreateModel model, Guid applicationId)
        {
            var user = model.AutoMap<UserCreateModel, SystemUser>();
            user.ApplicationId = applicationId;
            // PasswordHasher produces a salted hash, and only that hash is kept on the entity.
            user.PasswordHash = new PasswordHasher<SystemUser>().HashPassword(user, model.Password);
            _db.Add(user);
            foreach (var roleId in model.ListAddRoleId ?? new List<Guid>())
            {
                // Linking through the User navigation lets EF Core fill UserId. A null list adds
                // no roles, and each entry, repeats included, adds one row.
                _db.Add(new UserMapRole { User = user, RoleId = roleId, ApplicationId = applicationId });
            }

            return SaveAsync(new ResponseObject<BaseUserModel>(user.AutoMap<SystemUser, BaseUserModel>()));
        }
    }
}
