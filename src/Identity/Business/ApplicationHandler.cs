namespace GALREVAN.Identity.Business
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.DB;
    using GALREVAN.Identity.DB.Entities;
    using Microsoft.EntityFrameworkCore;

    public interface IApplicationHandler : ICrudHandler<ApplicationQueryModel>
    {
        Task<Response> CreateAsync(ApplicationCreateModel model);
        Task<Response> CreateAsync(Guid id, ApplicationCreateModel model);
        Task<Response> UpdateAsync(Guid id, ApplicationUpdateModel model);
        /// <summary>The applications that user-manage-app assigns to the user.</summary>
        Task<Response> GetAllByUserIdAsync(Guid userId);
    }

    public interface IApplicationRepository
    {
        /// <summary>How many applications other than this one hold the code.</summary>
        Task<int> VerifyAppByCodeAsync(Guid applicationId, string code);
        Task<SystemApplication> FindByCodeAsync(string code);
    }

    public class ApplicationHandler : BaseHandler<SystemApplication, ApplicationModel, ApplicationQueryModel>, IApplicationHandler
    {
        public ApplicationHandler(IdentityDataContext db) : base(db)
        {
        }

        public Task<Response> CreateAsync(ApplicationCreateModel model) => CreateEntityAsync(model, x => { });

        public Task<Response> CreateAsync(Guid id, ApplicationCreateModel model) => CreateEntityAsync(model, x => x.Id = id);

        public Task<Response> UpdateAsync(Guid id, ApplicationUpdateModel model) => UpdateEntityAsync(id, model);

        public async Task<Response> GetAllByUserIdAsync(Guid userId)
            => new ResponseList<ApplicationModel>(await ToModelsAsync<SystemApplication, ApplicationModel>(
                _db.Applications.Where(x => _db.UserManageApps.Any(m => m.UserId == userId && m.ManagedApplicationId == x.Id))));

        protected override Expression<Func<SystemApplication, bool>> Filter(ApplicationQueryModel query)
            => x => query.ParentId == null || x.ParentId == query.ParentId;
    }

    public class ApplicationRepository : BaseHandler, IApplicationRepository
    {
        public ApplicationRepository(IdentityDataContext db) : base(db)
        {
        }

        public Task<int> VerifyAppByCodeAsync(Guid applicationId, string code)
            => _db.Applications.CountAsync(x => x.Code == code && x.Id != applicationId);

        public Task<SystemApplication> FindByCodeAsync(string code)
            => _db.Applications.FirstOrDefaultAsync(x => x.Code == code);
    }
}
