/*
 * Reads one application's roles by id or by code, with their users and rights, and replaces a
 * role's rights. Code-based lookups first resolve the role through GetRoleAsync. The rights update
 * rereads the role detail after writing, so callers receive the stored state.
 */
namespace GALREVAN.Identity.Business.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.DB;
    using GALREVAN.Identity.DB.Entities;
    using Microsoft.EntityFrameworkCore;

    public interface IRoleService
    {
        /// <summary>The role with its users and rights in the application.</summary>
        Task<RoleDetailModel> GetRoleDetailAsync(Guid applicationId, Guid id);
        Task<IList<BaseUserModel>> GetUsersInRoleAsync(Guid applicationId, Guid id);
        Task<IList<BaseUserModel>> GetUsersInRoleAsync(Guid applicationId, string code);
        Task<RoleModel> GetRoleAsync(Guid applicationId, string code);
        /// <summary>Gives the role exactly these rights, and answers its detail.</summary>
        Task<RoleDetailModel> UpdateRightsMapRoleAsync(Guid applicationId, Guid id, List<Guid> listRightId, Guid userId);
    }

    public class RoleService : BaseHandler, IRoleService
    {
        public RoleService(IdentityDataContext db) : base(db)
        {
        }

        public async Task<RoleDetailModel> GetRoleDetailAsync(Guid applicationId, Guid id)
        {
            // Users and rights are filled only when mapping yields a detail; otherwise null is
            // handed back as is.
            var detail = (await _db.Roles.FindAsync(id)).AutoMap<SystemRole, RoleDetailModel>();
            if (detail != null)
            {
                detail.Users = await UsersOfRoleAsync(id, applicationId);
                detail.Rights = await RightsOfRoleAsync(id, applicationId);
            }

            return detail;
        }

        public async Task<IList<BaseUserModel>> GetUsersInRoleAsync(Guid applicationId, Guid id)
            => await UsersOfRoleAsync(id, applicationId);

        public async Task<IList<BaseUserModel>> GetUsersInRoleAsync(Guid applicationId, string code)
            => await UsersOfRoleAsync((await GetRoleAsync(applicationId, code)).Id, applicationId);

        /// <summary>
        /// The match uses both application and Code, so roles with the same code in other
        /// applications are ignored; FirstOrDefaultAsync takes the first match.
        /// </summary>
        public async Task<RoleModel> GetRoleAsync(Guid applicationId, string code)
            => (await _db.Roles.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code))
                .AutoMap<SystemRole, RoleModel>();

        public async Task<RoleDetailModel> UpdateRightsMapRoleAsync(Guid applicationId, Guid id, List<Guid> listRightId, Guid userId)
        {
            var result = await MapRightsToRoleAsync(id, listRightId, applicationId, replace: true);
            // Any code other than Success is turned into an exception carrying the helper's
            // message; the detail is reread only on success.
            if (result.Code != Code.Success)
            {
                throw new Exception(result.Message);
            }

            return await GetRoleDetailAsync(applicationId, id);
        }
    }
}
