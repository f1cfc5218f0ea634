/*
 * Exposes HTTP endpoints for creating, updating, deleting and reading system parameters, and hands
 * each request to the injected ISystemParameterHandler. Every action runs its body through the
 * base class ExecuteFunction, whose lambda receives the calling user and an optional application
 * id. Create, update, code lookup and the two query actions use that id as the application, or the
 * user's own application when it is null. The actions marked Obsolete repeat the bodies of their
 * unmarked counterparts under extra route suffixes, so a change to one should be mirrored in the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using GALREVAN.Framework.ApiUtils;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Responses;
using GALREVAN.Identity.Business;

namespace GALREVAN.UserRolesManagement.Apis.Controllers
{
    /// <summary>
    /// The version segment of the route template is matched against the ApiVersion attribute, so
    /// these actions answer under the 1.0 version prefix followed by parameters.
    /// </summary>
    [ApiVersion("1.0")]
    [ApiController]
    [Route("v{api-version:apiVersion}/parameters")]
    public class SystemParameterController : ApiControllerBase
    {
        /// <summary>
        /// The handler holds the parameter logic; the controller only resolves the application and
        /// user and passes the request through.
        /// </summary>
        private readonly ISystemParameterHandler _parameterHandler;
        public SystemParameterController(ISystemParameterHandler parameterHandler, ILogger<SystemParameterController> logger) : base(logger)
        {
            _parameterHandler = parameterHandler;
        }
        #region Create
        [Authorize]
        [HttpPost]
        [ProducesResponseType(typeof(ResponseObject<ParameterModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> CreateAsync([FromBody] ParameterCreateModel model)
            => await ExecuteFunction(async (user, appId) =>
            {
                var userId = user.UserId;
                // An explicit application id wins over the user's. For example, a null appId with
                // user.ApplicationId X gives X, while a supplied appId Y gives Y whatever the
                // user's application is.
                var applicationId = appId ?? user.ApplicationId;
                var rs = await _parameterHandler.CreateAsync(model, applicationId, userId);

                return rs;
            });

        /// <summary>
        /// Same body as CreateAsync, reachable at POST parameters/add, so both paths create a
        /// parameter the same way.
        /// </summary>
        [Authorize]
        [HttpPost("add")]
        [Obsolete]
        [ProducesResponseType(typeof(ResponseObject<ParameterModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> CreateAsync2([FromBody] ParameterCreateModel model)
            => await ExecuteFunction(async (user, appId) =>
            {
                var userId = user.UserId;
                var applicationId = appId ?? user.ApplicationId;
                var rs = await _parameterHandler.CreateAsync(model, applicationId, userId);

                return rs;
            });
        #endregion

        #region Edit
        /// <summary>
        /// The target id comes from the query string and the changes come from the JSON body, as in
        /// PUT parameters?id=... with a body.
        /// </summary>
        [Authorize]
        [HttpPut]
        [ProducesResponseType(typeof(ResponseUpdate), StatusCodes.Status200OK)]
        public async Task<IActionResult> UpdateAsync([FromQuery] Guid id, [FromBody] ParameterUpdateModel model)
            => await ExecuteFunction(async (user, appId) =>
            {
                var userId = user.UserId;
                var applicationId = appId ?? user.ApplicationId;
                var rs = await _parameterHandler.UpdateAsync(id, model, applicationId, userId);

                return rs;
            });

        /// <summary>
        /// Same body as UpdateAsync, reachable at PUT parameters/update.
        /// </summary>
        [Authorize]
        [HttpPut("update")]
        [Obsolete]
        [ProducesResponseType(typeof(ResponseUpdate), StatusCodes.Status200OK)]
        public async Task<IActionResult> UpdateAsync2([FromQuery] Guid id, [FromBody] ParameterUpdateModel model)
            => await ExecuteFunction(async (user, appId) =>
            {
                var userId = user.UserId;
                var applicationId = appId ?? user.ApplicationId;
                var rs = await _parameterHandler.UpdateAsync(id, model, applicationId, userId);

                return rs;
            });
        #endregion

        #region Delete
        [Authorize]
        [HttpDelete]
        [ProducesResponseType(typeof(ResponseDelete), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteAsync([FromQuery] Guid id)
            => await ExecuteFunction(async (user, appId) =>
            {
                // Only the id reaches the handler here; create and update also pass the
                // application and user ids.
                var rs = await _parameterHandler.DeleteAsync(id);

                return rs;
            });



        /// <summary>
        /// Same body as DeleteAsync, reachable at DELETE parameters/delete.
        /// </summary>
        [Authorize]
        [HttpDelete("delete")]
        [Obsolete]
        [ProducesResponseType(typeof(ResponseDelete), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteAsync2([FromQuery] Guid id)
            => await ExecuteFunction(async (user, appId) =>
            {
                var rs = await _parameterHandler.DeleteAsync(id);

                return rs;
            });

        /// <summary>
        /// The ids bind from repeated query keys, so ?listIds=a&amp;listIds=b gives a two-item
        /// list.
        /// </summary>
        [Authorize]
        [HttpDelete("delete-many")]
        [ProducesResponseType(typeof(ResponseDeleteMulti), StatusCodes.Status200OK)]
        public async Task<IActionResult> DeleteRangeAsync([FromQuery] List<Guid> listIds)
            => await ExecuteFunction(async (user, appId) =>
            {
                var rs = await _parameterHandler.DeleteRangeAsync(listIds);
                return rs;
            });

        #endregion

        #region Get
        [Authorize]
        [HttpGet("get-by-id")]
        [ProducesResponseType(typeof(ResponseObject<ParameterModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetByIdAsync(Guid id)
        => await ExecuteFunction(async (user, appId) =>
        {
            var rs = await _parameterHandler.FindAsync(id);

            return rs.TransformData();
        });

        /// <summary>
        /// In ASP.NET Core routing, literal segments such as get-by-id, filter and all take
        /// precedence over this template, so those words never arrive here as a parameter code. The
        /// lookup is scoped to the resolved application.
        /// </summary>
        [Authorize]
        [HttpGet("{parameterCode}")]
        [ProducesResponseType(typeof(ResponseObject<ParameterModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetByIdAsync([FromRoute] string parameterCode)
        => await ExecuteFunction(async (user, appId) =>
        {
            var rs = await _parameterHandler.FindByCodeAsync(appId ?? user.ApplicationId, parameterCode);
            // The handler yields a database SystemParameter, which is mapped to ParameterModel
            // before it is returned.
            return rs.AutoMap<Identity.DB.SystemParameter, ParameterModel>();
        });
        #endregion
        [Authorize]
        [HttpGet("filter")]
        [ProducesResponseType(typeof(ResponsePagination<ParameterModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetFilterAsync([FromQuery] int page = 1, 
            [FromQuery] int size = 20, 
            [FromQuery] string filter = "{}", 
            [FromQuery] string sort = "")
            => await ExecuteFunction(async (user, appId) =>
            {
                // The filter is a JSON string; the default "{}" yields a query with no caller
                // criteria.
                var query = JsonConvert.DeserializeObject<ParameterQueryModel>(filter);

                // These assignments run after deserialising, so any application, sort or paging
                // values inside the filter JSON are overwritten. For example, page=2&size=20 sets
                // CurrentPage 2 and PageSize 20 even if the JSON carried other values.
                query.ApplicationId = appId ?? user.ApplicationId;
                query.Sort = sort;
                query.PageSize = size;
                query.CurrentPage = page;

                var rs = await _parameterHandler.GetPageAsync(query);

                return rs;
            });

        [Authorize]
        [HttpGet("all")]
        [ProducesResponseType(typeof(ResponseList<ParameterModel>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetAllAsync([FromQuery] string filter = "{}")
            => await ExecuteFunction(async (user, appId) =>
            {
                // Unlike the filter action, no paging or sort is set here; only the application id
                // in the JSON is replaced before the query reaches GetAllAsync.
                var query = JsonConvert.DeserializeObject<ParameterQueryModel>(filter);
                query.ApplicationId = appId ?? user.ApplicationId;

                var rs = await _parameterHandler.GetAllAsync(query);

                return rs;
            });
    }
}
