/*
 * Manages roles through the shared CRUD base. Each new role is stamped with its application, and
 * list queries are narrowed to one application when the query names one.
 */
namespace GALREVAN.Identity.Business
{
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.DB;
    using GALREVAN.Identity.DB.Entities;

    public interface IRoleHandler : ICrudHandler<RoleQueryModel>
    {
        Task<Response> CreateAsync(RoleCreateModel model, Guid applicationId, Guid userId);
        Task<Response> UpdateAsync(Guid id, RoleUpdateModel model, Guid applicationId, Guid userId);
    }

    public class RoleHandler : BaseHandler<SystemRole, RoleModel, RoleQueryModel>, IRoleHandler
    {
        public RoleHandler(IdentityDataContext db) : base(db)
        {
        }

        public Task<Response> CreateAsync(RoleCreateModel model, Guid applicationId, Guid userId)
            => CreateEntityAsync(model, x => x.ApplicationId = applicationId);

        public Task<Response> UpdateAsync(Guid id, RoleUpdateModel model, Guid applicationId, Guid userId)
            => UpdateEntityAsync(id, model);

        /// <summary>
        /// A null ApplicationId in the query matches every role; otherwise only equal ids match, so
        /// query id A returns the roles of A alone. It is kept as an expression tree so EF Core can
        /// translate it into the query.
        /// </summary>
        protected override Expression<Func<SystemRole, bool>> Filter(RoleQueryModel query)
            => x => query.ApplicationId == null || x.ApplicationId == query.ApplicationId;
    }
}
