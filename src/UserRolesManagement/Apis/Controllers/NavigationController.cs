/*
 * Serves authorized endpoints for navigation entries: lookup by user, a tree view, create, read,
 * update, delete and mapping roles to a navigation. Each delegates to the navigation handler and
 * returns its response through the shared helper or ExecuteFunction. The tree and detail reads run
 * inside ExecuteFunction and use the application id it supplies when non-null, otherwise the
 * caller's ApplicationId. The user lookup, create and update instead read the caller from the
 * request via Helper.GetRequestInfo and use the caller's own ApplicationId, plus UserId for
 * writes. Delete and role mapping pass only ids, with no application or user context.
 */
namespace GALREVAN.UserRolesManagement.Apis.Controllers
{
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Logging;
    using GALREVAN.Framework.ApiUtils;
    using GALREVAN.Framework.ApiUtils.Controllers;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.Business;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// NavigationController.
    /// </summary>
    [ApiVersion("1.0")]
    [ApiController]
    [Route("v{api-version:apiVersion}/navigations")]
    public class NavigationController : ApiControllerBase
    {
        /// <summary>
        /// The handler does all navigation work; the controller only chooses which ids and context
        /// to pass to it.
        /// </summary>
        private readonly INavigationHandler _navigationHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationController" /> class.
        /// </summary>
        /// <param name="navigationHandler">Navigation Manager.</param>
        /// <param name="logger">Logger</param>
        public NavigationController(INavigationHandler navigationHandler, ILogger<NavigationController> logger)
            : base(logger)
        {
            _navigationHandler = navigationHandler;
        }

        /// <summary>
        /// Get navigations sub Title, Id by userId.
        /// </summary>
        /// <param name="userId">userId</param>
        /// <returns></returns>
        [Authorize]
        [HttpGet]
        [Route("user/{userId}")]
        [ProducesResponseType(typeof(ResponseObject<IList<NavigationModel>>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetByUserIdAsync(Guid userId)
        {
            // The route userId decides whose navigations are fetched, but the application comes
            // from the caller's request, so another user's entries are looked up within the
            // caller's application.
            var user = await Helper.GetRequestInfo(Request);
            var appId = user.ApplicationId;
            var res = await _navigationHandler.GetByUserIdAsync(userId, appId);
            return Helper.TransformData(res);
        }

        /// <summary>
        /// Get the tree view of all navigations
        /// </summary>
        /// <returns></returns>
        [Authorize]
        [HttpGet]
        [Route("tree")]
        [ProducesResponseType(typeof(ResponseObject<IList<NavigationModel>>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetTreeAsync(bool isGetRoles)
        {
            // isGetRoles has no binding attribute, so as a simple type it is read from the query
            // string and is false when omitted.
            return await ExecuteFunction(
                async (user, appId) =>
                await _navigationHandler.GetTreeAsync(appId ?? user.ApplicationId, isGetRoles));
        }

        /// <summary>
        /// Create a new Navigation.
        /// </summary>
        /// <param name="request">Request.</param>
        /// <returns></returns>
        [Authorize]
        [HttpPost]
        [ProducesResponseType(typeof(ResponseObject<NavigationModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> CreateAsync([FromBody] NavigationCreateModel request)
        {
            var user = await Helper.GetRequestInfo(Request);
            var userId = user.UserId;
            var appId = user.ApplicationId;
            // Both the application and the creating user's id are taken from the caller's request
            // rather than from the body parameters.
            var res = await _navigationHandler.CreateAsync(request, appId, userId);
            return Helper.TransformData(res);
        }

        /// <summary>
        /// Get detail of Navigation.
        /// </summary>
        /// <param name="id">Navigation id</param>
        /// <returns></returns>
        [Authorize]
        [HttpGet("{id}")]
        [ProducesResponseType(typeof(ResponseUpdate), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAsync(Guid id)
        {
            // The argument order here is application id first, then navigation id, unlike
            // UpdateAsync, which takes the id first.
            return await ExecuteFunction(
                async (user, appId) =>
                await _navigationHandler.GetAsync(appId ?? user.ApplicationId, id));
        }

        /// <summary>
        /// Update existing Navigation data.
        /// </summary>
        /// <param name="id">Navigation id.</param>
        /// <param name="request">Request.</param>
        [Authorize]
        [HttpPut("{id}")]
        [ProducesResponseType(typeof(ResponseUpdate), StatusCodes.Status200OK)]
        public async Task<IActionResult> UpdateAsync(Guid id, [FromBody] NavigationUpdateModel request)
        {
            var user = await Helper.GetRequestInfo(Request);
            var userId = user.UserId;
            var appId = user.ApplicationId;
            // The route id and the body go to the handler separately, together with the caller's
            // ApplicationId and UserId.
            var response = await _navigationHandler.UpdateAsync(id, request, appId, userId);
            return Helper.TransformData(response);
        }

        /// <summary>
        /// Delete existing Navigation data.
        /// </summary>
        /// <param name="id">Navigation id.</param>
        /// <returns></returns>
        [Authorize]
        [HttpDelete("{id}")]
        [ProducesResponseType(typeof(ResponseDelete), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteAsync(Guid id)
        {
            // Only the navigation id reaches the handler, without any application or user context.
            var response = await _navigationHandler.DeleteAsync(id);
            return Helper.TransformData(response);
        }

        /// <summary>
        /// Update list role for navigation by navigation id.
        /// </summary>
        /// <param name="id">navigation id</param>
        /// <param name="listRoleId">list role id</param>
        /// <returns></returns>
        [Authorize]
        [HttpPut]
        [Route("{id}/map")]
        [ProducesResponseType(typeof(ResponseUpdate), StatusCodes.Status200OK)]
        public async Task<IActionResult> UpdateRoleInNavigations(Guid id, [FromBody] IList<Guid> listRoleId)
        {
            // The role id list from the body is passed as received, so an empty list or duplicate
            // ids reach the handler unchanged.
            var response = await _navigationHandler.UpdateRoleInNavigations(id, listRoleId);
            return Helper.TransformData(response);
        }
    }
}
