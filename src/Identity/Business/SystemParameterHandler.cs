/*
 * Manages application parameters through the shared CRUD base and adds a lookup of one parameter
 * by its name.
 */
namespace GALREVAN.Identity.Business
{
    using System;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.DB;
    using Microsoft.EntityFrameworkCore;

    public interface ISystemParameterHandler : ICrudHandler<ParameterQueryModel>
    {
        Task<Response> CreateAsync(ParameterCreateModel model, Guid applicationId, Guid userId);
        Task<Response> UpdateAsync(Guid id, ParameterUpdateModel model, Guid applicationId, Guid userId);
        /// <summary>The application's parameter of that name, or null.</summary>
        Task<SystemParameter> FindByCodeAsync(Guid applicationId, string code);
    }

    public class SystemParameterHandler : BaseHandler<SystemParameter, ParameterModel, ParameterQueryModel>, ISystemParameterHandler
    {
        public SystemParameterHandler(IdentityDataContext db) : base(db)
        {
        }

        public Task<Response> CreateAsync(ParameterCreateModel model, Guid applicationId, Guid userId)
            => CreateEntityAsync(model, x => x.ApplicationId = applicationId);

        public Task<Response> UpdateAsync(Guid id, ParameterUpdateModel model, Guid applicationId, Guid userId)
            => UpdateEntityAsync(id, model);

        public Task<SystemParameter> FindByCodeAsync(Guid applicationId, string code)
            => _db.SystemParameters.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Name == code);

        /// <summary>
        /// A query without ApplicationId lists the parameters of all applications.
        /// </summary>
        protected override Expression<Func<SystemParameter, bool>> Filter(ParameterQueryModel query)
            => x => query.ApplicationId == null || x.ApplicationId == query.ApplicationId;
    }
}
