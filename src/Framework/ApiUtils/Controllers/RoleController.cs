using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Framework.Common.Constants;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Business.Services;

namespace GALREVAN.Framework.ApiUtils.Controllers
{
    /// <summary>
    /// Every action is served under v{api-version}/roles and requires both an authenticated user
    /// and the PermissionJWT code named on it. Reads need Role_View. Right-map writes need
    /// Role_Edit. All three writes on /users need Role_Remove.
    /// </summary>
    [ApiVersion("1.0")]
    [ApiController]
    [Route("v{api-version:apiVersion}/roles")]
    [ApiExplorerSettings(GroupName = "Admin Role")]
    public class RoleController : ApiControllerBase
    {
        private readonly IRoleService _roleService;
        private readonly IRoleHandler _roleHandler;
        private readonly IRightMapRoleHandler _rightMapRoleHandler;
        private readonly IUserMapRoleHandler _userMapRoleHandler;

        /// <summary>
        /// The role service handles code lookups, details and replacing a role's rights. The
        /// handlers cover role CRUD, adding and removing rights, and the user-role links.
        /// </summary>
        public RoleController(IRoleService roleService,
            IRoleHandler roleHandler,
            IRightMapRoleHandler rightMapRoleHandler,
            IUserMapRoleHandler userMapRoleHandler)
        {
            _roleService = roleService;
            _roleHandler = roleHandler;
            _rightMapRoleHandler = rightMapRoleHandler;
            _userMapRoleHandler = userMapRoleHandler;
        }

        /// <summary>
        /// Create info role.
        /// </summary>
        /// <param name="model">Model create role</param>
        /// <returns>The requested role</returns>
        /// <response code="200">Returns the requested role</response>
        [Authorize]
        [HttpPost]
        [PermissionJWT(PermissionCode.Role_Create)]
        [ProducesResponseType(typeof(ResponseObject<RoleModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> CreateAsync([FromBody] RoleCreateModel model)
        {
            return await base.ExecuteFunction<Response>(async (user, appId) =>
            {
                // Application ids are resolved this way throughout: the appId handed to the
                // callback comes first, and the user's own ApplicationId is the fallback. If both
                // are null, appId.Value throws InvalidOperationException.
                appId = appId ?? user.ApplicationId;
                var userId = user.UserId;
                // The new role is created under the resolved application and attributed to the
                // calling user's id.
                return await _roleHandler.CreateAsync(model, applicationId: appId.Value, userId: userId);
            });
        }

        /// <summary>
        /// Update Role.
        /// </summary>
        /// <param name="id">Role Id for Update</param>
        /// <param name="model">Model Update Role</param>
        /// <returns>The requested role</returns>
        /// <response code="200">Returns the requested role</response>
        [Authorize]
        [HttpPut("{id}")]
        [PermissionJWT(PermissionCode.Role_Update)]
        [ProducesResponseType(typeof(ResponseUpdate), StatusCodes.Status200OK)]
        public async Task<IActionResult> UpdateAsync(Guid id, [FromBody] RoleUpdateModel model)
        {
            return await base.ExecuteFunction<Response>(async (user, appId) =>
            {
                appId = appId ?? user.ApplicationId;
                var userId = user.UserId;
                // Updates are scoped by the same resolved application id as creation, and the
                // acting user is recorded.
                return await _roleHandler.UpdateAsync(id, model, applicationId: appId.Value, userId: userId);
            });
        }

        /// <summary>
        /// Delete role.
        /// </summary>
        /// <param name="id">Role id for delete</param>
        /// <returns>The requested role</returns>
        /// <response code="200">Returns the requested role</response>
        [Authorize]
        [HttpDelete("{id}")]
        [PermissionJWT(PermissionCode.Role_Delete)]
        [ProducesResponseType(typeof(ResponseDelete), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteAsync(Guid id)
        {
            return await base.ExecuteFunction<Response>(async (user, appId) =>
            {
                // The role id alone picks the record to delete. Neither the user nor the
                // application id is passed on.
                return await _roleHandler.DeleteAsync(id);
            });
        }

        /// <summary>
        /// Delete list role.
        /// </summary>
        /// <param name="listId">Role id for delete</param>
        /// <returns>The requested role</returns>
        /// <response code="200">Returns the requested role</response>
        [Authorize]
        [HttpDelete]
        [PermissionJWT(PermissionCode.Role_Delete)]
        [ProducesResponseType(typeof(ResponseDeleteMulti), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteRangeAsync([FromBody] List<Guid> listId)
        {
            return await base.ExecuteFunction<Response>(async (user, appId) =>
            {
                // Every id in the body goes to the handler in one call. The user and the
                // application id are not passed on.
                return await _roleHandler.DeleteRangeAsync(listId);
            });
        }

        /// <summary>
        /// Get Info By Id.
        /// </summary>
        /// <param name="id">Role Id</param>
        /// <returns>The requested role</returns>
        /// <response code="200">Returns the requested role</response>
        [Authorize]
        [HttpGet("{id}")]
        [PermissionJWT(PermissionCode.Role_View)]
        [ProducesResponseType(typeof(ResponseObject<RoleModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetByIdAsync(Guid id)
        {
            // This action calls the handler directly instead of going through ExecuteFunction. No
            // user or application id is resolved, so the lookup is by role id alone.
            var role = await _roleHandler.FindAsync(id);

            return Helper.TransformData(role);
        }

        /// <summary>
        /// Get RoleModel.
        /// </summary>
        /// <param name="page">Page</param>
        /// <param name="size">Size</param>
        /// <param name="filter">Filter</param>
        /// <param name="sort">Sort</param>
        /// <returns>The requested role</returns>
        /// <response code="200">Returns the requested role</response>
        [Authorize]
        [HttpGet]
        [PermissionJWT(PermissionCode.Role_View)]
        [ProducesResponseType(typeof(ResponsePagination<RoleModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetFilterAsync([FromQuery] int page = 1, [FromQuery] int size = 20, [FromQuery] string filter = "{}", [FromQuery] string sort = null)
        {
            return await base.ExecuteFunction<Response>(async (u, appId) =>
            {
                // The filter must be a JSON object matching RoleQueryModel. The default "{}" gives
                // a query with every field at its default, which the lines below then complete.
                var query = Newtonsoft.Json.JsonConvert.DeserializeObject<RoleQueryModel>(filter);

                // A sort given in the query string replaces the filter's Sort. Without one, the
                // filter's own Sort is kept.
                query.Sort = sort != null ? sort : query.Sort;
                // A null appId compares unequal to RootAppId and so enters this branch, but then
                // leaves query.ApplicationId unchanged. Only a caller acting as the root
                // application skips the branch, and its query keeps whatever ApplicationId the
                // filter held, including none.
                if (appId != AppConstants.RootAppId)
                {
                    // An ApplicationId given in the filter wins. The caller's application id is
                    // filled in only when the filter leaves it out.
                    query.ApplicationId = query.ApplicationId ?? appId;
                }
                // Paging always comes from the query string and overwrites any page values in the
                // filter JSON. With no parameters this is page 1 with 20 rows.
                query.PageSize = size;
                query.CurrentPage = page;

                return await _roleHandler.GetPageAsync(query);
            });
        }

        /// <summary>
        /// Get Role by Application
        /// </summary>
        /// <returns>The requested role</returns>
        /// <response code="200">Returns the requested role</response>
        [Authorize]
        [HttpGet("all")]
        [PermissionJWT(PermissionCode.Role_View)]
        [ProducesResponseType(typeof(ResponseObject<List<RoleModel>>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAllAsync([FromQuery] string filter = "{}")
        {
            return await base.ExecuteFunction<Response>(async (u, applicationId) =>
            {
                var query = JsonConvert.DeserializeObject<RoleQueryModel>(filter);
                // This follows the same rule as GetFilterAsync. Non-root callers have their
                // application id filled in only when the filter names none, and a null
                // applicationId leaves the filter untouched.
                if (applicationId != AppConstants.RootAppId)
                {
                    query.ApplicationId = query.ApplicationId ?? applicationId;
                }
                var result = await _roleHandler.GetAllAsync(query);

                return result;
            });
        }

        /// <summary>
        /// Get Role Detail by Application
        /// </summary>
        /// <param name="id">Role id</param>
        /// <returns>The requested user detail</returns>
        /// <response code="200">Returns the requested user detail</response>
        [Authorize]
        [HttpGet("{id}/detail")]
        [PermissionJWT(PermissionCode.Role_View)]
        [ProducesResponseType(typeof(ResponseObject<List<RoleDetailModel>>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetDetail(Guid id)
        {
            return await base.ExecuteFunction<RoleDetailModel>(async (user, appId) =>
            {
                var applicationId = appId ?? user.ApplicationId;
                // ExecuteFunction is typed with the model here rather than Response, because the
                // service returns RoleDetailModel itself.
                var result = await _roleService.GetRoleDetailAsync(applicationId, id);
                return result;
            });
        }

        /// <summary>
        /// Get Users MapRole
        /// </summary>
        /// <param name="id">Role Id</param>
        /// <returns>The requested user detail</returns>
        /// <response code="200">Returns the requested user detail</response>
        [Authorize]
        [HttpGet("{id}/users")]
        [PermissionJWT(PermissionCode.Role_View)]
        [ProducesResponseType(typeof(ResponseObject<List<BaseUserModel>>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetUsersMapRoleAsync(Guid id)
        {
            return await base.ExecuteFunction<IList<BaseUserModel>>(async (user, appId) =>
            {
                // The Guid overload of GetUsersInRoleAsync is used here. The string route further
                // down goes to the overload that takes a role code.
                var result = await _roleService.GetUsersInRoleAsync(appId ?? user.ApplicationId, id);
                return result;
            });
        }

        /// <summary>
        /// Get Role By Code
        /// </summary>
        /// <param name="code">Role Code</param>
        /// <returns>The requested user detail</returns>
        /// <response code="200">Returns the requested user detail</response>
        [Authorize]
        [HttpGet("bycode/{code}")]
        [PermissionJWT(PermissionCode.Role_View)]
        [ProducesResponseType(typeof(ResponseObject<List<BaseUserModel>>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetRoleByCodeAsync(string code)
        {
            return await base.ExecuteFunction<RoleModel>(async (user, appId) =>
            {
                var result = await _roleService.GetRoleAsync(appId ?? user.ApplicationId, code);
                return result;
            });
        }

        /// <summary>
        /// Get Role Detail by Application
        /// </summary>
        /// <param name="code">Role code</param>
        /// <returns>The requested role detail</returns>
        /// <response code="200">Returns the requested role detail</response>
        [Authorize]
        [HttpGet("bycode/{code}/detail")]
        [PermissionJWT(PermissionCode.Role_View)]
        [ProducesResponseType(typeof(ResponseObject<List<RoleDetailModel>>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetDetailByCode(string code)
        {
            return await base.ExecuteFunction<RoleDetailModel>(async (user, appId) =>
            {
                var applicationId = appId ?? user.ApplicationId;
                // The detail lookup needs the role's Guid, so the code is first resolved to a role
                // under the same application id that the detail call then uses.
                var role = await _roleService.GetRoleAsync(applicationId, code);

                var result = await _roleService.GetRoleDetailAsync(applicationId, role.Id);
                return result;
            });
        }

        /// <summary>
        /// Get Users MapRole
        /// </summary>
        /// <param name="code">Role Code</param>
        /// <returns>The requested user detail</returns>
        /// <response code="200">Returns the requested user detail</response>
        [Authorize]
        [HttpGet("bycode/{code}/users")]
        [PermissionJWT(PermissionCode.Role_View)]
        [ProducesResponseType(typeof(ResponseObject<List<BaseUserModel>>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetUsersMapRoleAsync(string code)
        {
            return await base.ExecuteFunction<IList<BaseUserModel>>(async (user, appId) =>
            {
                var result = await _roleService.GetUsersInRoleAsync(appId ?? user.ApplicationId, code);
                return result;
            });
        }

        /// <summary>
        /// Get Users And Rights.
        /// </summary>
        /// <param name="id">Role Id</param>
        /// <param name="applicationId">Application Id</param>
        /// <returns></returns>
        /// <response code="200">Returns the requested role</response>
        [Authorize]
        [HttpGet("{id}/rights")]
        [PermissionJWT(PermissionCode.Role_View)]
        [ProducesResponseType(typeof(ResponseObject<List<BaseRightModel>>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetRightMapRoleAsync(Guid id, [FromQuery] Guid? applicationId = null)
        {
            return await base.ExecuteFunction<Response>(async (user, appId) =>
            {
                // The role id and the resolved application id together select which rights are
                // returned.
                return await _rightMapRoleHandler.GetRightMapRoleAsync(id, appId ?? user.ApplicationId);
            });
        }

        /// <summary>
        /// Add Right Map Role.
        /// </summary>
        /// <param name="id">Role Id</param>
        /// <param name="listRightIds">List Right Id</param>
        /// <returns>The requested user and right</returns>
        /// <response code="200">Returns the requested user and right</response>
        [Authorize]
        [HttpPost("{id}/rights")]
        [PermissionJWT(PermissionCode.Role_Edit)]
        [ProducesResponseType(typeof(Response), StatusCodes.Status200OK)]
        public async Task<IActionResult> AddRightMapRoleAsync(Guid id, [FromBody] List<Guid> listRightIds)
        {
            return await base.ExecuteFunction<Response>(async (user, appId) =>
            {
                // The resolved application id goes in as the third argument. The unresolved appId,
                // which may still be null, goes in as the fourth.
                return await _rightMapRoleHandler.AddRightsMapRoleAsync(id, listRightIds, appId ?? user.ApplicationId, appId, user.UserId);
            });
        }

        /// <summary>
        /// UpdateRightMapRoleAsync.
        /// </summary>
        /// <param name="id">Role Id</param>
        /// <param name="listRightIds">List Right Id</param>
        /// <returns>The requested</returns>
        /// <response code="200">Returns the requested</response>
        [Authorize]
        [HttpPut("{id}/rights")]
        [PermissionJWT(PermissionCode.Role_Edit)]
        [ProducesResponseType(typeof(ResponseObject<RoleDetailModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> UpdateRightMapRoleAsync(Guid id, [FromBody] List<Guid> listRightIds)
        {
            return await base.ExecuteFunction<RoleDetailModel>(async (user, appId) =>
            {
                var applicationId = appId ?? user.ApplicationId;
                // This replaces the role's rights through the role service rather than the
                // right-map handler. The result is returned as the updated RoleDetailModel.
                var result = await _roleService.UpdateRightsMapRoleAsync(applicationId, id, listRightIds, user.UserId);
                return result;
            });
        }

        /// <summary>
        /// Delete Right Map Role.
        /// </summary>
        /// <param name="id">Role Id</param>
        /// <param name="listRightId">List Right Id</param>
        /// <param name="applicationId">Application Id</param>
        /// <returns>The requested user and right</returns>
        /// <response code="200">Returns the requested user and right</response>
        [Authorize]
        [HttpDelete("{id}/rights")]
        [PermissionJWT(PermissionCode.Role_Edit)]
        [ProducesResponseType(typeof(Response), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteRightMapRoleAsync(Guid id, [FromBody] List<Guid> listRightId, [FromQuery] Guid? applicationId = null)
        {
            return await base.ExecuteFunction<Response>(async (user, appId) =>
            {
                var requestApplicationId = appId ?? user.ApplicationId;
                // Only the rights listed in the body are removed from the role, scoped to the
                // resolved application.
                return await _rightMapRoleHandler.DeleteRightMapRoleAsync(id, listRightId, requestApplicationId);
            });
        }

        /// <summary>
        /// DeleteUserMapRoleAsync.
        /// </summary>
        /// <param name="id">Role Id</param>
        /// <param name="listUserIds">List User Id</param>
        /// <param name="applicationId">Application Id</param>
        /// <returns>The requested</returns>
        /// <response code="200">Returns the requested</response>
        [Authorize]
        [HttpDelete("{id}/users")]
        [PermissionJWT(PermissionCode.Role_Remove)]
        [ProducesResponseType(typeof(Response), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteUserMapRoleAsync(Guid id, [FromBody] List<Guid> listUserIds, [FromQuery] Guid? applicationId = null)
        {
            return await base.ExecuteFunction<Response>(async (user, appId) =>
            {
                // The users listed in the body are unlinked from the role within the resolved
                // application.
                return await _userMapRoleHandler.DeleteUserMapRoleAsync(id, listUserIds, appId ?? user.ApplicationId);
            });
        }

        /// <summary>
        /// Assign UserMapRoleAsync.
        /// </summary>
        /// <param name="id">Role Id</param>
        /// <param name="listUserId">List User Id</param>
        /// <param name="applicationId">Application Id</param>
        /// <returns>The requested</returns>
        /// <response code="200">Returns the requested</response>
        [Authorize]
        [HttpPut("{id}/users")]
        [PermissionJWT(PermissionCode.Role_Remove)]
        [ProducesResponseType(typeof(Response), StatusCodes.Status200OK)]
        public async Task<IActionResult> AssignRoleListUserAsync(Guid id, [FromBody] List<Guid> listUserId, [FromQuery] Guid? applicationId = null)
        {
            return await base.ExecuteFunction<Response>(async (u, appId) =>
            {
                var userId = u.UserId;
                var applicationIdUse = appId ?? u.ApplicationId;
                // Both application arguments receive the same resolved id here.
                // AddRightMapRoleAsync instead passes the unresolved appId as its second one.
                var result = await _rightMapRoleHandler.AssignRoleToListUserAsync(id, listUserId, applicationIdUse, applicationIdUse, userId);
                return result;
            });
        }

        /// <summary>
        /// Add UserMapRoleAsync.
        /// </summary>
        /// <param name="id">Role Id</param>
        /// <param name="listUserIds">List User Id</param>
        /// <returns>The requested</returns>
        /// <response code="200">Returns the requested</response>
        [Authorize]
        [HttpPost("{id}/users")]
        [PermissionJWT(PermissionCode.Role_Remove)]
        [ProducesResponseType(typeof(Response), StatusCodes.Status200OK)]
        public async Task<IActionResult> AddUserMapRoleAsync(Guid id, [FromBody] List<Guid> listUserIds)
        {
            return await base.ExecuteFunction<Response>(async (user, appId) =>
            {
                // This uses the same argument pattern as AddRightMapRoleAsync: the resolved
                // application id, then the raw appId, which may be null, then the acting user.
                return await _userMapRoleHandler.AddUserMapRoleAsync(id, listUserIds, appId ?? user.ApplicationId, appId, user.UserId);
            });
        }
    }
}
