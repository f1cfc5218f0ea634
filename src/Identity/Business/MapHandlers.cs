namespace GALREVAN.Identity.Business
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.DB;
    using GALREVAN.Identity.DB.Entities;

    public interface IRightMapRoleHandler
    {
        Task<Response> GetRightMapRoleAsync(Guid roleId, Guid applicationId);
        Task<Response> GetRoleMapRightAsync(Guid rightId, Guid applicationId);
        Task<Response> AddRightsMapRoleAsync(Guid roleId, List<Guid> listRightId, Guid applicationId, Guid? appId, Guid actorId);
        Task<Response> AddRightMapRoleAsync(List<Guid> listRoleId, Guid rightId, Guid applicationId, Guid? appId, Guid actorId);
        Task<Response> DeleteRightMapRoleAsync(Guid roleId, List<Guid> listRightId, Guid applicationId);
        Task<Response> DeleteRightMapRoleAsync(List<Guid> listRoleId, Guid rightId, Guid applicationId);
        /// <summary>Gives the role to exactly these users.</summary>
        Task<Response> AssignRoleToListUserAsync(Guid roleId, List<Guid> listUserId, Guid applicationId, Guid? appId, Guid actorId);
    }

    public interface IRightMapUserHandler
    {
        Task<Response> GetUserMapRightAsync(Guid rightId, Guid applicationId);
        Task<Response> AddRightMapUserAsync(List<Guid> listUserId, Guid rightId, Guid applicationId, Guid? appId, Guid actorId);
        Task<Response> DeleteRightMapUserAsync(List<Guid> listUserId, Guid rightId, Guid applicationId);
    }

    public interface IUserMapRoleHandler
    {
        Task<Response> AddUserMapRoleAsync(Guid roleId, List<Guid> listUserId, Guid applicationId, Guid? appId, Guid actorId);
        Task<Response> DeleteUserMapRoleAsync(Guid roleId, List<Guid> listUserId, Guid applicationId);
    }

    public class RightMapRoleHandler : BaseHandler, IRightMapRoleHandler
    {
        public RightMapRoleHandler(IdentityDataContext db) : base(db)
        {
        }

        public async Task<Response> GetRightMapRoleAsync(Guid roleId, Guid applicationId)
            => new ResponseList<BaseRightModel>(await RightsOfRoleAsync(roleId, applicationId));

        public async Task<Response> GetRoleMapRightAsync(Guid rightId, Guid applicationId)
            => new ResponseList<BaseRoleModel>(await RolesOfRightAsync(rightId, applicationId));

        public Task<Response> AddRightsMapRoleAsync(Guid roleId, List<Guid> listRightId, Guid applicationId, Guid? appId, Guid actorId)
            => MapRightsToRoleAsync(roleId, listRightId, applicationId, replace: false);

        public Task<Response> AddRightMapRoleAsync(List<Guid> listRoleId, Guid rightId, Guid applicationId, Guid? appId, Guid actorId)
            => MapAsync<RightMapRole>(x => x.RightId == rightId && x.ApplicationId == applicationId, x => x.RoleId, listRoleId,
                id => new RightMapRole { RoleId = id, RightId = rightId, ApplicationId = applicationId });

        public Task<Response> DeleteRightMapRoleAsync(Guid roleId, List<Guid> listRightId, Guid applicationId)
            => UnmapAsync<RightMapRole>(x => x.RoleId == roleId && listRightId.Contains(x.RightId) && x.ApplicationId == applicationId);

        public Task<Response> DeleteRightMapRoleAsync(List<Guid> listRoleId, Guid rightId, Guid applicationId)
            => UnmapAsync<RightMapRole>(x => x.RightId == rightId && listRoleId.Contains(x.RoleId) && x.ApplicationId == applicationId);

        public Task<Response> AssignRoleToListUserAsync(Guid roleId, List<Guid> listUserId, Guid applicationId, Guid? appId, Guid actorId)
            => MapUsersToRoleAsync(roleId, listUserId, applicationId, replace: true);
    }

    public class RightMapUserHandler : BaseHandler, IRightMapUserHandler
    {
        public RightMapUserHandler(IdentityDataContext db) : base(db)
        {
        }

        public async Task<Response> GetUserMapRightAsync(Guid rightId, Guid applicationId)
            => new ResponseList<BaseUserModel>(await UsersOfRightAsync(rightId, applicationId));

        public Task<Response> AddRightMapUserAsync(List<Guid> listUserId, Guid rightId, Guid applicationId, Guid? appId, Guid actorId)
            => MapAsync<RightMapUser>(x => x.RightId == rightId && x.ApplicationId == applicationId, x => x.UserId, listUserId,
                id => new RightMapUser { UserId = id, RightId = rightId, ApplicationId = applicationId });

        public Task<Response> DeleteRightMapUserAsync(List<Guid> listUserId, Guid rightId, Guid applicationId)
            => UnmapAsync<RightMapUser>(x => x.RightId == rightId && listUserId.Contains(x.UserId) && x.ApplicationId == applicationId);
    }

    public class UserMapRoleHandler : BaseHandler, IUserMapRoleHandler
    {
        public UserMapRoleHandler(IdentityDataContext db) : base(db)
        {
        }

        public Task<Response> AddUserMapRoleAsync(Guid roleId, List<Guid> listUserId, Guid applicationId, Guid? appId, Guid actorId)
            => MapUsersToRoleAsync(roleId, listUserId, applicationId, replace: false);

        public Task<Response> DeleteUserMapRoleAsync(Guid roleId, List<Guid> listUserId, Guid applicationId)
            => UnmapAsync<UserMapRole>(x => x.RoleId == roleId && listUserId.Contains(x.UserId) && x.ApplicationId == applicationId);
    }
}
