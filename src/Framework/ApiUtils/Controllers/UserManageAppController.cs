/*
 * Exposes HTTP endpoints that read, replace and clear the set of applications linked to one user,
 * and leaves the storage work to an injected user-application service. Each action hands a lambda
 * to ExecuteFunction from the base controller, which supplies the calling RequestUser and an
 * optional application id. The lambda uses that id when it is present and otherwise falls back to
 * the caller's own ApplicationId. Each service result is turned into a list before ExecuteFunction
 * returns it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using GALREVAN.Framework.ApiUtils;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Business.Services;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Identity.DB.Entities;

namespace GALREVAN.Framework.ApiUtils.Controllers
{
    /// <summary>
    /// The version attribute fills the {api-version} route segment, so version 1.0 requests resolve
    /// to v1/user-manage-app/{userId}.
    /// </summary>
    [ApiVersion("1.0")]
    [ApiController]
    [Route("v{api-version:apiVersion}/user-manage-app")]
    public class UserManageAppController : ApiControllerBase
    {
         private readonly IUserManageAppService _userManageAppService;

        public UserManageAppController(IUserManageAppService userManageAppService, ILogger<UserManageAppController> logger) : base(logger)
        {
            _userManageAppService = userManageAppService;
        }

        /// <summary>
        /// Sample request: GET v1/user-manage-app/{userId}?ApplicationId=00000000-0000-0000-0000-000000000000
        /// </summary>
        [HttpGet]
        [Route("{userId}")]
        [ProducesResponseType(typeof(ResponseList<SystemApplication>), StatusCodes.Status200OK)]        
        public async Task<IActionResult> GetByIdAsync(Guid userId)
        {
            var result = await ExecuteFunction(async (RequestUser u, Guid? appId) =>
            {
                var pApplicationId = appId ?? u.ApplicationId;
                // The request user is built from the path userId rather than from the caller u, so
                // the service queries as the target user within the chosen application.
                var requestUser = RequestUserUtils.CreateRequestUser(pApplicationId, userId);
                var r = await _userManageAppService.GetApplicationByUserAsync(pApplicationId, requestUser);
                return r.ToList();
            });

            return result;
        }
        
        /// <summary>
        /// Sample request: PUT v1/user-manage-app/{userId}?ApplicationId=00000000-0000-0000-0000-000000000000
        /// </summary>
        [HttpPut]
        [Route("{userId}")]
        [ProducesResponseType(typeof(ResponseList<SystemApplication>), StatusCodes.Status200OK)]        
        public async Task<IActionResult> AddApplicationToUserAsync(Guid userId, [FromBody]List<Guid> listApplicationIds)
        {
            var result = await ExecuteFunction(async (RequestUser u, Guid? appId) =>
            {
                // Clearing first and then adding makes PUT replace the user's applications with
                // listApplicationIds rather than merge into them; both calls resolve the same
                // application id.
                await _userManageAppService.RemoveAllApplicationsFromUserAsync(appId ?? u.ApplicationId, userId);
                var r = await _userManageAppService.AddApplicationsToUserAsync(appId ?? u.ApplicationId, userId, listApplicationIds);
                return r.ToList();
            });

            return result;
        }

        /// <summary>
        /// Sample request: DELETE v1/user-manage-app/{userId}?ApplicationId=00000000-0000-0000-0000-000000000000 
        /// </summary>
        [HttpDelete]
        [Route("{userId}")]
        [ProducesResponseType(typeof(ResponseObject<List<Guid>>), StatusCodes.Status200OK)]        
        public async Task<IActionResult> RemoveAllApplicationsFromUserAsync(Guid userId)
        {
            var result = await ExecuteFunction(async (RequestUser u, Guid? appId) =>
            {
                // Only the resolved application id and the path userId reach the service, and
                // whatever it returns is turned into a list for the response.
                var r = await _userManageAppService.RemoveAllApplicationsFromUserAsync(appId ?? u.ApplicationId, userId);
                return r.ToList();
            });

            return result;
        }

    }
}
