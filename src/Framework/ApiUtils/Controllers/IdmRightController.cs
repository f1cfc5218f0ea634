/*
 * Exposes HTTP endpoints under the versioned rights route for creating, updating, deleting,
 * listing and grouping rights, and for attaching rights to or detaching them from roles and users.
 * Every action requires [Authorize] plus a PermissionJWT function code. Most actions then resolve
 * the caller through Helper.GetRequestInfo and an application id through the base
 * GetApplicationId. Each action hands the work to one of the injected handlers or the right
 * service, and wraps the result with Helper.TransformData or ExecuteFunction. The controller keeps
 * no state beyond its injected collaborators.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.Common.Constants;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Business.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Responses = GALREVAN.Framework.Common.Responses;

namespace GALREVAN.Framework.ApiUtils.Controllers
{
    /// <summary>
    /// Rights are scoped per application. The read and mapping endpoints use the base class's
    /// application id first and fall back to the caller's request info. The delete and get-by-id
    /// endpoints work on the right id alone.
    /// </summary>
    [ApiVersion("1.0")]
    [ApiController]
    [Route("v{api-version:apiVersion}/rights")]
	[ApiExplorerSettings(GroupName = "Admin Right")]
	public class IdmRightController : ApiControllerBase
	{
		/// <summary>
		/// Backs create, update, delete, single, paged, full-list and detail lookups of rights.
		/// </summary>
		private readonly IRightHandler _rightHandler;
		/// <summary>
		/// Lists, adds and removes the mappings between a right and roles.
		/// </summary>
		private readonly IRightMapRoleHandler _rightMapRoleHandler;
		/// <summary>
		/// Lists, adds and removes the mappings between a right and users.
		/// </summary>
		private readonly IRightMapUserHandler _rightMapUserHandler;
		/// <summary>
		/// Used only by the all-tree endpoint, to fetch the flat list that is then grouped.
		/// </summary>
		private readonly IRightService _rightService;

		public IdmRightController(IRightHandler rightHandler,
			IRightMapRoleHandler rightMapRoleHandler,
			IRightMapUserHandler rightMapUserHandler,
			IRightService rightService)
		{
			_rightHandler = rightHandler;
			_rightMapRoleHandler = rightMapRoleHandler;
			_rightMapUserHandler = rightMapUserHandler;
			_rightService = rightService;
		}

        #region User du lieu
        [Authorize]
		[HttpPost]
		[Route("")]
		[PermissionJWT(FunctionCode.NhomQuyen_PhanQuyen)]
		[ProducesResponseType(typeof(Responses.ResponseObject<RightModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> CreateAsync([FromBody] RightCreateModel model,
			[FromQuery] Guid? applicationId = null)
		{
			// The caller's UserId is passed to the handler as the actor. The application id comes
			// only from the base class here, with no fallback to the request info, unlike the
			// detail and mapping endpoints below.
			var userInfo = await Helper.GetRequestInfo(Request);
			var actorId = userInfo.UserId;
			var appId = await GetApplicationId();
			var result = await _rightHandler.CreateAsync(model, appId, actorId);
			return Helper.TransformData(result);
		}

		[Authorize]
		[HttpPut]
		[Route("{id}")]
		[PermissionJWT(FunctionCode.NhomQuyen_CapNhat)]
		[ProducesResponseType(typeof(Responses.ResponseUpdate), StatusCodes.Status200OK)]
		public async Task<IActionResult> UpdateAsync(Guid id, [FromBody] RightUpdateModel model,
			[FromQuery] Guid? applicationId = null)
		{
			var userInfo = await Helper.GetRequestInfo(Request);
			var actorId = userInfo.UserId;
			var appId = await GetApplicationId();
			var result = await _rightHandler.UpdateAsync(id, model, appId, actorId);
			return Helper.TransformData(result);
		}

		[Authorize]
		[HttpDelete]
		[Route("{id}")]
		[PermissionJWT(FunctionCode.NhomQuyen_Xoa)]
		[ProducesResponseType(typeof(Responses.ResponseDelete), StatusCodes.Status200OK)]
		public async Task<IActionResult> DeleteAsync(Guid id)
		{
			// Deletes by id only; no application id or actor is passed.
			var result = await _rightHandler.DeleteAsync(id);
			return Helper.TransformData(result);
		}

		[Authorize]
		[HttpDelete]
		[Route("")]
		[PermissionJWT(FunctionCode.NhomQuyen_Xoa)]
		[ProducesResponseType(typeof(Responses.ResponseDeleteMulti), StatusCodes.Status200OK)]
		public async Task<IActionResult> DeleteRangeAsync([FromQuery] List<Guid> listId)
		{
			// listId binds from repeated query keys, so ?listId=a&listId=b gives two ids. An empty
			// list goes to the handler unchanged.
			var result = await _rightHandler.DeleteRangeAsync(listId);
			return Helper.TransformData(result);
		}

		[Authorize]
		[HttpGet]
		[Route("{id}")]
		[PermissionJWT(FunctionCode.NhomQuyen_Xem)]
		[ProducesResponseType(typeof(Responses.ResponseObject<RightModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetByIdAsync(Guid id)
		{
			var result = await _rightHandler.FindAsync(id);
			return Helper.TransformData(result);
		}

		[Authorize]
		[HttpGet]
		[Route("")]
		[PermissionJWT(FunctionCode.NhomQuyen_Xem)]
		[ProducesResponseType(typeof(Responses.ResponsePagination<RightModel>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetFilterAsync(
			[FromQuery] int page = 1,
			[FromQuery] int size = 20,
			[FromQuery] string filter = "{}",
			[FromQuery] string sort = null)
		{
			// ExecuteFunction invokes the lambda with the caller (u) and an application id, and
			// its result is returned as this action's response.
			var res = await ExecuteFunction(async (u, appId) =>
			{
				// The filter query value is JSON for RightQueryModel; the default "{}" yields a
				// model with no criteria set.
				var filterModel = JsonConvert.DeserializeObject<RightQueryModel>(filter);
				// A sort query value overrides any Sort inside the filter JSON. When sort is
				// omitted, the JSON value stays.
				filterModel.Sort = sort ?? filterModel.Sort;
				// Outside the root application, results are confined to the current application
				// unless the filter names one explicitly. For the root application the filter's
				// ApplicationId is left as given, possibly null. Example: filter "{}" with default
				// paging under non-root application X gives ApplicationId X, PageSize 20 and
				// CurrentPage 1.
				if (appId != Common.Constants.AppConstants.RootAppId)
				{
					filterModel.ApplicationId = filterModel.ApplicationId ?? appId;
				}

				// Paging comes only from the page and size query values and overwrites any paging
				// fields in the filter JSON.
				filterModel.PageSize = size;
				filterModel.CurrentPage = page;
				var data = await _rightHandler.GetPageAsync(filterModel);

				return data;
			});
			return res;
		}

		[Authorize]
		[HttpGet]
		[Route("all")]
		[PermissionJWT(FunctionCode.NhomQuyen_Xem)]
		[ProducesResponseType(typeof(Responses.ResponseObject<List<RightModel>>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllAsync(
			[FromQuery] string filter = "{}")
		{
			// Uses the same application scoping as the paged endpoint, but with no paging and no
			// sort override, so every match is returned.
			var appId = await GetApplicationId();

			var filterModel = JsonConvert.DeserializeObject<RightQueryModel>(filter);
			if (appId != Common.Constants.AppConstants.RootAppId)
			{
				filterModel.ApplicationId = filterModel.ApplicationId ?? appId;
			}

			var data = await _rightHandler.GetAllAsync(filterModel);

			return Helper.TransformData(data);
		}


		[Authorize]
		[HttpGet]
		[Route("all-tree")]
		[PermissionJWT(FunctionCode.NhomQuyen_Xem)]
		[ProducesResponseType(typeof(Responses.ResponseObject<List<RightGroupModel>>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetAllGroupAsync(
			[FromQuery] string filter = "{}")
		{
			var res = await ExecuteFunction(async (u, appId) =>
			{
				var filterModel = JsonConvert.DeserializeObject<RightQueryModel>(filter);
				// Uses the lambda's application id, falling back to the caller's own. The list is
				// materialized because it is scanned once per group below.
				var rightList = (await _rightService.GetAllAsync(appId ?? u.ApplicationId, filterModel)).ToList();
				// Builds one group per distinct GroupCode, in order of first appearance. For
				// example, rights with codes A, B, A give groups A and B.
				var data = rightList.Select(x => x.GroupCode).Distinct().Select(x => new RightGroupModel(x)).ToList();
				foreach (var rightGroup in data)
				{
					// Each group collects the rights whose code matches, so group A above holds
					// two rights and B holds one. Rights with a null GroupCode share a single
					// null-code group.
					rightGroup.Rights = rightList.Where(x => x.GroupCode == rightGroup.GroupCode).ToList();
				}

				return data;
			});
			return res;
		}

		[Authorize]
		[HttpGet]
		[Route("{id}/detail")]
		[PermissionJWT(FunctionCode.NhomQuyen_Xem)]
		[ProducesResponseType(typeof(Responses.ResponseObject<List<RightDetailModel>>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetDetail(Guid id, [FromQuery] Guid? applicationId = null)
		{
			var requestInfo = await Helper.GetRequestInfo(Request);
			var appId = await GetApplicationId();
			// Uses the base application id first, then the one from the caller's request info.
			var result = await _rightHandler.GetDetail(id, appId ?? requestInfo.ApplicationId);
			return Helper.TransformData(result);
		}

		[Authorize]
		[HttpGet]
		[Route("{id}/user")]
		[PermissionJWT(FunctionCode.NhomQuyen_Xem)]
		[ProducesResponseType(typeof(Responses.ResponseObject<List<BaseUserModel>>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetUserMapRightAsync(Guid id, [FromQuery] Guid? applicationId = null)
		{
			var requestInfo = await Helper.GetRequestInfo(Request);
			var appId = await GetApplicationId();
			// Uses the same application fallback as the detail endpoint, returning the users
			// mapped to this right.
			var result =
				await _rightMapUserHandler.GetUserMapRightAsync(id, appId ?? requestInfo.ApplicationId);
			return Helper.TransformData(result);
		}

		[Authorize]
		[HttpGet]
		[Route("{id}/role")]
		[PermissionJWT(FunctionCode.NhomQuyen_Xem)]
		[ProducesResponseType(typeof(Responses.ResponseObject<List<BaseRoleModel>>), StatusCodes.Status200OK)]
		public async Task<IActionResult> GetRoleMapRightAsync(Guid id, [FromQuery] Guid? applicationId = null)
		{
			var requestInfo = await Helper.GetRequestInfo(Request);
			var appId = await GetApplicationId();
			// Uses the same fallback, returning the roles mapped to this right.
			var result =
				await _rightMapRoleHandler.GetRoleMapRightAsync(id, appId ?? requestInfo.ApplicationId);
			return Helper.TransformData(result);
		}

		[Authorize]
		[HttpPost]
		[Route("{id}/role")]
		[PermissionJWT(FunctionCode.NhomQuyen_PhanCongNhomQuyen)]
		[ProducesResponseType(typeof(Responses.Response), StatusCodes.Status200OK)]
		public async Task<IActionResult> AddRightMapRoleAsync([FromBody] List<Guid> listRoleId, Guid id,
			[FromQuery] Guid? applicationId = null)
		{
			var requestInfo = await Helper.GetRequestInfo(Request);
			var actorId = requestInfo.UserId;
			// The fallback is applied once, and the resulting id is passed as both the third and
			// fourth handler arguments. The caller's UserId goes along as the actor.
			var appId = await GetApplicationId() ?? requestInfo.ApplicationId;
			var result = await _rightMapRoleHandler.AddRightMapRoleAsync(listRoleId, id, appId, appId, actorId);
			return Helper.TransformData(result);
		}

		[Authorize]
		[HttpPost]
		[Route("{id}/user")]
		[PermissionJWT(FunctionCode.NhomQuyen_PhanCongNguoiDung)]
		[ProducesResponseType(typeof(Responses.Response), StatusCodes.Status200OK)]
		public async Task<IActionResult> AddRightMapUserAsync([FromBody] List<Guid> listUserId, Guid id,
			[FromQuery] Guid? applicationId = null)
		{
			var requestInfo = await Helper.GetRequestInfo(Request);
			var actorId = requestInfo.UserId;
			// Resolves the application id the same way as role assignment, and passes it in the
			// same two positions.
			var appId = await GetApplicationId() ?? requestInfo.ApplicationId;
			var result = await _rightMapUserHandler.AddRightMapUserAsync(listUserId, id, appId,
				appId, actorId);
			return Helper.TransformData(result);
		}

		[Authorize]
		[HttpDelete]
		[Route("{id}/role")]
		[PermissionJWT(FunctionCode.NhomQuyen_PhanCongNhomQuyen)]
		[ProducesResponseType(typeof(Responses.Response), StatusCodes.Status200OK)]
		public async Task<IActionResult> DeleteRightMapRoleAsync([FromBody] List<Guid> listRoleId, Guid id,
			[FromQuery] Guid? applicationId = null)
		{
			var requestInfo = await Helper.GetRequestInfo(Request);
			var appId = await GetApplicationId() ?? requestInfo.ApplicationId;
			// Removal passes no actor, only the role ids from the body, the right id and the
			// resolved application id.
			var result = await _rightMapRoleHandler.DeleteRightMapRoleAsync(listRoleId, id, appId);
			return Helper.TransformData(result);
		}

		[Authorize]
		[HttpDelete]
		[Route("{id}/user")]
		[PermissionJWT(FunctionCode.NhomQuyen_PhanCongNguoiDung)]
		[ProducesResponseType(typeof(Responses.Response), StatusCodes.Status200OK)]
		public async Task<IActionResult> DeleteRightMapUserAsync([FromBody] List<Guid> listUserId, Guid id,
			[FromQuery] Guid? applicationId = null)
		{
			var requestInfo = await Helper.GetRequestInfo(Request);
			var appId = await GetApplicationId() ?? requestInfo.ApplicationId;
			// Mirrors role removal for users. The user ids come from the request body even though
			// this is a DELETE.
			var result = await _rightMapUserHandler.DeleteRightMapUserAsync(listUserId, id, appId);
			return Helper.TransformData(result);
		}

        #endregion
	}
}
