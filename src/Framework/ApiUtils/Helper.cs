namespace GALREVAN.Framework.ApiUtils
{
    using System;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common.Responses;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;

    public class RequestUser
    {
        public Guid UserId { get; set; }
        public Guid ApplicationId { get; set; }
    }

    public static class RequestUserUtils
    {
        public static RequestUser CreateRequestUser(Guid applicationId, Guid userId)
            => new RequestUser { ApplicationId = applicationId, UserId = userId };
    }

    public static class Helper
    {
        /// <summary>The user and application of the request's token; empty Guids when there is none.</summary>
        public static Task<RequestUser> GetRequestInfo(HttpRequest request)
        {
            Guid.TryParse(request.HttpContext.User.FindFirst("userId")?.Value, out var userId);
            Guid.TryParse(request.HttpContext.User.FindFirst("applicationId")?.Value, out var applicationId);
            return Task.FromResult(RequestUserUtils.CreateRequestUser(applicationId, userId));
        }

        public static IActionResult TransformData(this Response response)
            => new ObjectResult(response) { StatusCode = (int)response.Code };
    }

    /// <summary>Lets the request through only when its token carries the code as a "permission" claim.</summary>
    public class PermissionJWTAttribute : Attribute, IAuthorizationFilter
    {
        private readonly int _code;

        public PermissionJWTAttribute(int code)
        {
            _code = code;
        }

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            if (!context.HttpContext.User.HasClaim("permission", _code.ToString()))
            {
                context.Result = new ResponseError(Code.Forbidden, "Forbidden").TransformData();
            }
        }
    }
}
