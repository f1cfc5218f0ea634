/*
 * Keeps, per application context, the list of other applications a user manages, stored as
 * UserManageApp rows. Reads project those rows to their ManagedApplication. Additions go through
 * the base MapAsync helper and are then reread. Removal deletes every row of the user in that
 * context and reports which managed ids went away.
 */
namespace GALREVAN.Identity.Business.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using GALREVAN.Framework.ApiUtils;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.DB;
    using GALREVAN.Identity.DB.Entities;
    using Microsoft.EntityFrameworkCore;

    /// <summary>The applications that a user manages, as set in the context of an application.</summary>
    public interface IUserManageAppService
    {
        Task<IEnumerable<SystemApplication>> GetApplicationByUserAsync(Guid applicationId, RequestUser user);
        Task<IEnumerable<SystemApplication>> AddApplicationsToUserAsync(Guid applicationId, Guid userId, List<Guid> listApplicationIds);
        /// <summary>Answers the ids of the applications removed.</summary>
        Task<IEnumerable<Guid>> RemoveAllApplicationsFromUserAsync(Guid applicationId, Guid userId);
    }

    public class UserManageAppService : BaseHandler, IUserManageAppService
    {
        public UserManageAppService(IdentityDataContext db) : base(db)
        {
        }

        public async Task<IEnumerable<SystemApplication>> GetApplicationByUserAsync(Guid applicationId, RequestUser user)
            => await _db.UserManageApps.Where(x => x.ApplicationId == applicationId && x.UserId == user.UserId)
                .Select(x => x.ManagedApplication).ToListAsync();

        public async Task<IEnumerable<SystemApplication>> AddApplicationsToUserAsync(Guid applicationId, Guid userId, List<Guid> listApplicationIds)
        {
            // The arguments give MapAsync the rows in scope (this user in this context), the key
            // to compare them by (ManagedApplicationId) and a factory for new rows.
            var result = await MapAsync<UserManageApp>(x => x.ApplicationId == applicationId && x.UserId == userId, x => x.ManagedApplicationId,
                listApplicationIds, id => new UserManageApp { ApplicationId = applicationId, UserId = userId, ManagedApplicationId = id });
            if (result.Code != Code.Success)
            {
                throw new Exception(result.Message);
            }

            // The answer is reread from the database with a RequestUser built from the two ids,
            // not built from the input list.
            return await GetApplicationByUserAsync(applicationId, RequestUserUtils.CreateRequestUser(applicationId, userId));
        }

        public async Task<IEnumerable<Guid>> RemoveAllApplicationsFromUserAsync(Guid applicationId, Guid userId)
        {
            var rows = await _db.UserManageApps.Where(x => x.ApplicationId == applicationId && x.UserId == userId).ToListAsync();
            _db.RemoveRange(rows);
            await _db.SaveChangesAsync();
            // The rows are already in memory, so their ids can still be read after the save. With
            // no rows, nothing changes and an empty sequence is returned.
            return rows.Select(x => x.ManagedApplicationId);
        }
    }
}
