namespace GALREVAN.Identity.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.DB;
    using GALREVAN.Identity.DB.Entities;

    public interface INavigationHandler
    {
        /// <summary>The tree of the navigations mapped to a role that the user holds in the application.</summary>
        Task<Response> GetByUserIdAsync(Guid userId, Guid applicationId);
        Task<Response> GetTreeAsync(Guid applicationId, bool isGetRoles);
        Task<Response> CreateAsync(NavigationCreateModel model, Guid applicationId, Guid userId);
        Task<Response> GetAsync(Guid applicationId, Guid id);
        Task<Response> UpdateAsync(Guid id, NavigationUpdateModel model, Guid applicationId, Guid userId);
        Task<Response> DeleteAsync(Guid id);
        /// <summary>Maps the navigation to exactly these roles.</summary>
        Task<Response> UpdateRoleInNavigations(Guid id, IList<Guid> listRoleId);
    }

    public class NavigationHandler : BaseHandler<SystemNavigation, NavigationModel, BaseQueryModel>, INavigationHandler
    {
        public NavigationHandler(IdentityDataContext db) : base(db)
        {
        }

        public Task<Response> GetByUserIdAsync(Guid userId, Guid applicationId)
            => GetTreeAsync(_db.Navigations.Where(x => x.ApplicationId == applicationId && _db.NavigationMapRoles.Any(m => m.NavigationId == x.Id
                && _db.UserMapRoles.Any(u => u.RoleId == m.RoleId && u.UserId == userId && u.ApplicationId == applicationId))), false);

        public Task<Response> GetTreeAsync(Guid applicationId, bool isGetRoles)
            => GetTreeAsync(_db.Navigations.Where(x => x.ApplicationId == applicationId), isGetRoles);

        public Task<Response> CreateAsync(NavigationCreateModel model, Guid applicationId, Guid userId)
            => CreateEntityAsync(model, x => x.ApplicationId = applicationId);

        public Task<Response> GetAsync(Guid applicationId, Guid id) => FindAsync(id);

        public Task<Response> UpdateAsync(Guid id, NavigationUpdateModel model, Guid applicationId, Guid userId)
            => UpdateEntityAsync(id, model);

        public async Task<Response> UpdateRoleInNavigations(Guid id, IList<Guid> listRoleId)
        {
            var navigation = await _db.Navigations.FindAsync(id);
            if (navigation == null)
            {
                return NotFound();
            }

            var result = await MapAsync<NavigationMapRole>(x => x.NavigationId == id, x => x.RoleId, listRoleId,
                roleId => new NavigationMapRole { NavigationId = id, RoleId = roleId, ApplicationId = navigation.ApplicationId }, replace: true);
            return result.Code == Code.Success ? new ResponseUpdate(id) : result;
        }

        /// <summary>The navigations by order, each under its parent when the parent is among them.</summary>
        private async Task<Response> GetTreeAsync(IQueryable<SystemNavigation> navigations, bool isGetRoles)
        {
            var items = await ToModelsAsync<SystemNavigation, NavigationModel>(navigations.OrderBy(x => x.Order));
            foreach (var item in items)
            {
                item.Children = items.Where(x => x.ParentId == item.Id).ToList();
                if (isGetRoles)
                {
                    item.Roles = await ToModelsAsync<SystemRole, BaseRoleModel>(
                        _db.NavigationMapRoles.Where(x => x.NavigationId == item.Id).Select(x => x.Role));
                }
            }

            return new ResponseList<NavigationModel>(items.Where(x => items.All(parent => parent.Id != x.ParentId)).ToList());
        }
    }
}
