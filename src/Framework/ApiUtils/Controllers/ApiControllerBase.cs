namespace GALREVAN.Framework.ApiUtils.Controllers
{
    using System;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common.Responses;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Logging;

    public abstract class ApiControllerBase : ControllerBase
    {
        protected readonly ILogger _logger;

        protected ApiControllerBase()
        {
        }

        protected ApiControllerBase(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>The "applicationId" query value, if the request names one.</summary>
        protected Task<Guid?> GetApplicationId()
            => Task.FromResult(Guid.TryParse(Request.Query["applicationId"], out var id) ? id : (Guid?)null);

        /// <summary>Runs the function for the request's user and application and answers with its result.</summary>
        protected async Task<IActionResult> ExecuteFunction<T>(Func<RequestUser, Guid?, Task<T>> function)
        {
            try
            {
                var result = await function(await Helper.GetRequestInfo(Request), await GetApplicationId());
                return result switch
                {
                    IActionResult actionResult => actionResult,
                    Response response => response.TransformData(),
                    _ => new ResponseObject<T>(result).TransformData()
                };
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "{Message}", ex.Message);
                return new ResponseError(Code.ServerError, ex.Message).TransformData();
            }
        }
    }
}
