/*
 * Manages rights through the shared CRUD base: create and update hand off to base helpers, list
 * queries are narrowed by Filter, and GetDetail builds one right together with the users and roles
 * linked to it inside one application.
 */
namespace GALREVAN.Identity.Business
{
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.DB;
    using GALREVAN.Identity.DB.Entities;

    public interface IRightHandler : ICrudHandler<RightQueryModel>
    {
        Task<Response> CreateAsync(RightCreateModel model, Guid? applicationId, Guid userId);
        Task<Response> UpdateAsync(Guid id, RightUpdateModel model, Guid? applicationId, Guid userId);
        /// <summary>The right with its users and roles in the application.</summary>
        Task<Response> GetDetail(Guid id, Guid applicationId);
    }

    public class RightHandler : BaseHandler<SystemRight, RightModel, RightQueryModel>, IRightHandler
    {
        public RightHandler(IdentityDataContext db) : base(db)
        {
        }

        /// <summary>
        /// The callback stamps the new right with the application id. A null id stays null, since
        /// SystemRight.ApplicationId is nullable.
        /// </summary>
        public Task<Response> CreateAsync(RightCreateModel model, Guid? applicationId, Guid userId)
            => CreateEntityAsync(model, x => x.ApplicationId = applicationId);

        public Task<Response> UpdateAsync(Guid id, RightUpdateModel model, Guid? applicationId, Guid userId)
            => UpdateEntityAsync(id, model);

        public async Task<Response> GetDetail(Guid id, Guid applicationId)
        {
            var right = await _db.Rights.FindAsync(id);
            // FindAsync gives null for an unknown id, which becomes a NotFound response before any
            // mapping is done.
            if (right == null)
            {
                return NotFound();
            }

            var detail = right.AutoMap<SystemRight, RightDetailModel>();
            // Users and roles are both read for the given application, so links made in other
            // applications are left out.
            detail.Users = await UsersOfRightAsync(id, applicationId);
            detail.Roles = await RolesOfRightAsync(id, applicationId);
            return new ResponseObject<RightDetailModel>(detail);
        }

        protected override Expression<Func<SystemRight, bool>> Filter(RightQueryModel query)
            => x => query.ApplicationId == null || x.ApplicationId == query.ApplicationId;
    }
}
