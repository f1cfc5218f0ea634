/*
 * Exposes versioned HTTP endpoints for application records: create, update, delete, read, paged
 * listing and code checks, plus a setup endpoint that provisions a new application. Most actions
 * wrap their work in the base class's ExecuteFunction, whose callback receives the calling user
 * and an application id that may be null. A few actions call the handler directly and pass its
 * response through Helper.TransformData. Record reads and writes go through the application
 * handler, while code lookups use the repository. Setup works on one generated id in a fixed
 * order: create the record, seed rights, roles and navigation, then create an administrator user
 * that depends on the seeded role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Framework.Logging;
using GALREVAN.Framework.Logging.Business.Enums;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Business.Services;
using GALREVAN.SeedData.Business;
using GALREVAN.SeedData.Business.Implementation;
using GALREVAN.SeedData.Business.RightsSeeder;

namespace Core.API
{
    /// <summary>
    /// Provides the endpoints related to applications
    /// </summary>
    [ApiVersion("1.0")]
    [ApiController]
    [Route("v{api-version:apiVersion}/applications")]
    [ApiExplorerSettings(GroupName = "System - Application")]
    public class SysApplicationController : ApiControllerBase
    {
        /// <summary>
        /// The handler serves record operations, while the repository is called directly for the
        /// code lookups in the verify and setup endpoints.
        /// </summary>
        private readonly IApplicationHandler _applicationHandler;
        private readonly IApplicationRepository _applicationRepository;
        /// <summary>
        /// _roleService and _userHandler are used only by the administrator-user step at the end of
        /// Bootstrap.
        /// </summary>
        private readonly IRoleService _roleService;
        private readonly IUserHandler _userHandler;
        private readonly IUserMapRoleHandler _userMapRoleHandler;
        /// <summary>
        /// Each of these three collections holds every registered implementation of its seeder
        /// interface. Bootstrap picks entries out by type name rather than by position, so
        /// registration order matters only when more than one type name contains the searched name.
        /// </summary>
        private readonly IEnumerable<INavigationDataSeederService> _navigationDataSeederServices;
        private readonly IEnumerable<IRightDataSeederService> _rightsDataSeederServices;
        private readonly IEnumerable<IRoleDataSeederService> _roleDataSeederServices;
        private readonly ILoggingService _loggingService;

        public SysApplicationController(IApplicationHandler applicationHandler,
            IApplicationRepository applicationRepository,
            IRoleService roleService,
            IUserHandler userHandler,
            IUserMapRoleHandler userMapRoleHandler,
            IEnumerable<INavigationDataSeederService> navigationDataSeederServices,
            IEnumerable<IRightDataSeederService> rightsDataSeederServices,
            IEnumerable<IRoleDataSeederService> roleDataSeederServices,
            ILoggingService loggingService)
        {
            _applicationHandler = applicationHandler;
            _applicationRepository = applicationRepository;
            _roleService = roleService;
            _userHandler = userHandler;
            _userMapRoleHandler = userMapRoleHandler;
            _navigationDataSeederServices = navigationDataSeederServices;
            _rightsDataSeederServices = rightsDataSeederServices;
            _roleDataSeederServices = roleDataSeederServices;
            _loggingService = loggingService;
        }

        /// <summary>
        /// Tạo mới Ứng dụng
        /// </summary>
        [Authorize]
        [HttpPost]
        [ProducesResponseType(typeof(ResponseObject<ApplicationModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> CreateAsync([FromBody] ApplicationCreateModel model)
        {
            // The callback ignores user and applicationId. The handler's response is returned to
            // ExecuteFunction, and the IActionResult it produces is what the client receives.
            var result = await ExecuteFunction(async (user, applicationId) =>
            {
                var response = await _applicationHandler.CreateAsync(model);

                return response;
            });

            return result;
        }

        /// <summary>
        /// Cập nhật ứng dụng
        /// </summary>
        [Authorize]
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(ResponseUpdate), StatusCodes.Status200OK)]
        public async Task<IActionResult> UpdateAsync(Guid id, [FromBody] ApplicationUpdateModel model)
        {
            // The record to update is chosen by the route id, which is passed to the handler
            // alongside the body.
            var result = await ExecuteFunction(async (user, applicationId)
                => await _applicationHandler.UpdateAsync(id, model));

            return result;
        }

        /// <summary>
        ///     Xóa ứng dụng
        /// </summary>
        [Authorize]
        [HttpDelete]
        [ProducesResponseType(typeof(ResponseDelete), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteAsync(Guid id)
        {
            // HttpDelete has no route template here, so id is bound from the query string, as in
            // ?id=<guid>, rather than from a path segment.
            var result = await ExecuteFunction(async (user, applicationId) => 
                await _applicationHandler.DeleteAsync(id));

            return result;
        }

        /// <summary>
        ///     Xóa nhiều ứng dụng
        /// </summary>
        [Authorize]
        [HttpDelete("delete-many")]
        [ProducesResponseType(typeof(ResponseDeleteMulti), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteRangeAsync([FromQuery] List<Guid> listId)
        {
            // Unlike most actions, this one skips ExecuteFunction, so the handler runs without the
            // caller context. listId arrives as repeated query keys: ?listId=a&listId=b gives a
            // two-item list.
            var result = await _applicationHandler.DeleteRangeAsync(listId);

            return Helper.TransformData(result);
        }

        /// <summary>
        ///     Get 1 Application
        /// </summary>
        [Authorize]
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(ResponseObject<ApplicationModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetByIdAsync(Guid id)
        {
            // Also skips ExecuteFunction; the handler's result for the route id goes straight
            // through Helper.TransformData.
            var response = await _applicationHandler.FindAsync(id);

            return Helper.TransformData(response);
        }
        
        /// <summary>
        ///     Get Application children 
        /// </summary>
        [Authorize]
        [HttpGet("{id}/children")]
        [ProducesResponseType(typeof(ResponsePagination<ApplicationModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAppChildrenAsync(Guid id, [FromQuery] int page = 1,
            [FromQuery] int size = 20, [FromQuery] string filter = "{}", [FromQuery] string sort = "")
        {
            var result = await ExecuteFunction(async (user, applicationId) =>
            {
                // filter must be a JSON object string; the literal null would deserialize to null
                // and the assignments below would throw. Fields from the JSON are set first, then
                // sort, size, page and the route id overwrite them. Example: ?page=2&size=10 gives
                // CurrentPage 2, PageSize 10 and ParentId equal to the route id, whatever ParentId
                // the filter held.
                var queryModel = JsonConvert.DeserializeObject<ApplicationQueryModel>(filter);
                queryModel.Sort = sort;
                queryModel.PageSize = size;
                queryModel.CurrentPage = page;
                queryModel.ParentId = id;


                var response = await _applicationHandler.GetPageAsync(queryModel);
                return response;
            });

            return result;
        }

        /// <summary>
        ///     Lấy ds app theo filter
        /// </summary>
        [Obsolete("Use api without filter instead.")]
        [Authorize]
        [HttpGet("filter")]
        [ProducesResponseType(typeof(ResponsePagination<ApplicationModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetFilterAsync([FromQuery] int page = 1,
            [FromQuery] int size = 20, [FromQuery] string filter = "{}", [FromQuery] string sort = "")
        {
            // Builds the query model the same way as the children endpoint, but sets no ParentId
            // and does not go through ExecuteFunction, so no caller context or tracking event is
            // involved.
            var queryModel = JsonConvert.DeserializeObject<ApplicationQueryModel>(filter);
            queryModel.Sort = sort;
            queryModel.PageSize = size;
            queryModel.CurrentPage = page;

            var response = await _applicationHandler.GetPageAsync(queryModel);

            return Helper.TransformData(response);
        }

        /// <summary>
        ///     Lấy ds app page
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(ResponseList<ApplicationModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAllAsync([FromQuery] int page = 1,
            [FromQuery] int size = 20, [FromQuery] string sort = "", [FromQuery] string filter = "{}")
        {
            var result = await ExecuteFunction(async (user, appId) =>
            {
                // The id supplied by ExecuteFunction wins, and the user's own ApplicationId is the
                // fallback when it is null. This value only labels the tracking event and is not
                // put into the query model.
                var applicationId = appId ?? user.ApplicationId;
                var queryModel = JsonConvert.DeserializeObject<ApplicationQueryModel>(filter);
                queryModel.Sort = sort;
                queryModel.PageSize = size;
                queryModel.CurrentPage = page;
                
                // The event is recorded before the query runs, so a call is logged even when
                // GetAllAsync then fails.
                _loggingService.TrackEvent(applicationId, user, ActionEvent.GetData, "Application", "- get all");
                var response = await _applicationHandler.GetAllAsync(queryModel);
                return response;
            });

            return result;
        }

        /// <summary>
        ///     Lấy ds app owner
        /// </summary>
        [Authorize]
        [HttpGet("owner")]
        [ProducesResponseType(typeof(ResponseList<ApplicationModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAllOwnerAsync()
        {
            var result = await ExecuteFunction(async (user, appId) =>
            {
                var applicationId = appId ?? user.ApplicationId;
                _loggingService.TrackEvent(applicationId, user, ActionEvent.GetData, "Application", "- get by owner");
                // Lists applications for the caller's own UserId, taken from the user object
                // rather than from the request.
                var response = await _applicationHandler.GetAllByUserIdAsync(user.UserId);

                return response;
            });

            return result;
        }

        /// <summary>
        /// userId is bound from the query string and passed unchanged to the handler; the caller's
        /// own id is not consulted.
        /// </summary>
        [Authorize]
        [HttpGet("user/all")]
        [ProducesResponseType(typeof(ResponseList<ApplicationModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAllByUserIdAsync(Guid userId)
        {
            var result = await ExecuteFunction(async (user, applicationId) =>
            {
                var response = await _applicationHandler.GetAllByUserIdAsync(userId);
                return response;
            });

            return result;
        }

        /// <summary>
        /// Get app by Code
        /// </summary>
        [Authorize]
        [HttpGet("{code}/verify-code")]
        [ProducesResponseType(typeof(ResponseList<ApplicationModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> VerifyAppByCodeAsync(string code)
        {
            var result = await ExecuteFunction(async (user, appId) =>
            {
                var applicationId = appId ?? user.ApplicationId;
                // Checks the code against the caller's application scope, falling back to the
                // user's ApplicationId when ExecuteFunction supplies none. The lookup runs before
                // tracking, so a lookup that throws leaves no event.
                var response = await _applicationRepository.VerifyAppByCodeAsync(applicationId, code);

                _loggingService.TrackEvent(applicationId, user, ActionEvent.SearchData, "Application",
                    "- check by code.");

                return response;
            });

            return result;
        }

        /// <summary>
        /// Get app count list app by Code and app id
        /// </summary>
        [Authorize]
        [HttpGet("{id}/verify")]
        [ProducesResponseType(typeof(ResponseList<ApplicationModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> VerifyAppByCodeAndIdAsync(Guid id, string code)
        {
            var result = await ExecuteFunction(async (user, appId) =>
            {
                // Same repository check as verify-code, but scoped by the route id instead of the
                // caller's application. The event is tagged with that route id too, and code comes
                // from the query string.
                var response = await _applicationRepository.VerifyAppByCodeAsync(id, code);

                _loggingService.TrackEvent(id, user, ActionEvent.SearchData, "Application",
                    "- check by code and id.");

                return response;
            });

            return result;
        }

        /// <summary>
        /// Tạo mới Ứng dụng
        /// </summary>
        [Authorize]
        [HttpPost("setup")]
        [ProducesResponseType(typeof(ResponseObject<ApplicationModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> Bootstrap( [FromBody] ApplicationCreateModel model)
        {
            var result = await ExecuteFunction(async (user, applicationId) =>
            {
                // Only the code is passed to this lookup. A null result is the only path that
                // creates and seeds, so a second setup call with the same code returns the
                // CodeExists error and changes nothing.
                var checkSuccess = await _applicationRepository.FindByCodeAsync(model.Code);
                
                Response result;

                // A body without ParentId takes the id from ExecuteFunction, making the new
                // application a child of the caller's application context. If that id is null too,
                // ParentId stays null.
                model.ParentId ??= applicationId;
                
                if (checkSuccess == null)
                {
                    // The new id is derived from a fixed prefix plus the code. It is reused for
                    // the record, every seeding step and the admin user below, so everything
                    // seeded belongs to this one application.
                    var appId = Utils.GenerateGuidFromString("S-ERP-SollaTix" + model.Code); 
                    result = await _applicationHandler.CreateAsync(appId, model);

                    // Tracking is labelled with the caller's context, or the user's ApplicationId
                    // when that is null, not with the new appId.
                    _loggingService.TrackEvent(applicationId ?? user.ApplicationId, user, ActionEvent.GetData,
                        "Application", "- tạo mới ứng dụng.");

                    #region Seed right

                    // Each seeder is found by checking whether its full runtime type name,
                    // namespace included, contains the short name of a known seeder class.
                    // FirstOrDefault takes the first match, and a seeder that is not registered is
                    // skipped without error.
                    var rightServiceName = typeof(UserManagementRightsDataSeederService).Name;

                    var rightSeederService = _rightsDataSeederServices.FirstOrDefault(x =>
                        x.GetType().ToString().Contains(rightServiceName));

                    if (rightSeederService != null)
                        await rightSeederService.SeedData(appId);

                    // The same look-up-and-seed pattern repeats for each rights seeder. Each one
                    // is awaited before the next starts, so they run strictly in this order.
                    rightServiceName = typeof(RoleManagementRightsDataSeederService).Name;
                    rightSeederService = _rightsDataSeederServices.FirstOrDefault(x =>
                        x.GetType().ToString().Contains(rightServiceName));

                    if (rightSeederService != null)
                        await rightSeederService.SeedData(appId);

                    rightServiceName = typeof(ResPartnerRightsDataSeederService).Name;

                    rightSeederService = _rightsDataSeederServices.FirstOrDefault(x =>
                        x.GetType().ToString().Contains(rightServiceName));

                    if (rightSeederService != null)
                        await rightSeederService.SeedData(appId);

                    rightServiceName = typeof(AccoutingRightsDataSeederService).Name;

                    rightSeederService = _rightsDataSeederServices.FirstOrDefault(x =>
                        x.GetType().ToString().Contains(rightServiceName));

                    if (rightSeederService != null)
                        await rightSeederService.SeedData(appId);

                    rightServiceName = typeof(CRMResRightsDataSeederService).Name;
                    rightSeederService = _rightsDataSeederServices.FirstOrDefault(x =>
                        x.GetType().ToString().Contains(rightServiceName));

                    if (rightSeederService != null)
                        await rightSeederService.SeedData(appId);

                    rightServiceName = typeof(PIMRightsDataSeederService).Name;
                    rightSeederService = _rightsDataSeederServices.FirstOrDefault(x =>
                        x.GetType().ToString().Contains(rightServiceName));

                    if (rightSeederService != null)
                        await rightSeederService.SeedData(appId);

                    #endregion

                    #region Seed role

                    // Roles are seeded after rights, and the admin-user block below looks up the
                    // Administrator role, so this step has to stay ahead of it.
                    var roleServiceName = typeof(SollaTixChildRolesDataSeederService).Name;

                    var roleSeederService = _roleDataSeederServices.FirstOrDefault(x =>
                        x.GetType().ToString().Contains(roleServiceName));

                    if (roleSeederService != null)
                        await roleSeederService.SeedData(appId);

                    #endregion

                    #region Seed navigation

                    // Navigation is seeded with the same name match, this time against the
                    // navigation seeder collection.
                    var navsName = typeof(SollaTixChildNavigationDataSeederService).Name;

                    var navService = _navigationDataSeederServices
                        .FirstOrDefault(x => x.GetType().ToString().Contains(navsName));

                    if (navService != null)
                        await navService.SeedData(appId);

                    #endregion
                    
                    #region CreateDebugUser

                    // Any exception in this block is discarded, including the one thrown when role
                    // is null and role.Id is read. Setup then still returns the creation result
                    // even though no admin user was created.
                    try
                    {
                        // The role is looked up by the enum member's name inside the new
                        // application, so this relies on the role seeder above having run for
                        // appId.
                        var role = await _roleService.GetRoleAsync(appId, SollaTixChildRoles.Administrator.ToString());
               
                        // The user is bound to appId and receives the Administrator role through
                        // ListAddRoleId.
                        var createModel = new UserCreateModel()
                        {
                            ApplicationId = appId,
                            UserName = "admin",
                            Name = "Admin",
                            Email = "admin@new.example",
                            Type = 0,
                            Password = "DEFAULT_ADMIN_PASSWORD",
                            ListAddRoleId = new List<Guid>() {role.Id}
                        };
                    
                        await _userHandler.CreateAsync(createModel, appId);
                    }
                    catch
                    {
                        // ignored
                    }

                    #endregion
                }
                else
                {
                    // Returned through ExecuteFunction like the success result; the message
                    // CodeExists tells the caller why nothing was created.
                    result = new ResponseError(Code.ServerError, "CodeExists");
                }

                return result;
            });
            return result;
        }
    }
}
