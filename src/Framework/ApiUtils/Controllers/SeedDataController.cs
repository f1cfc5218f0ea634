/*
 * Exposes POST endpoints that seed rights, roles, system parameters, navigations and users for an
 * application. For the first four, the module query value is joined to a fixed suffix, and the
 * matching injected collection is scanned for the first implementation whose runtime type name
 * contains that text. If nothing matches, an exception carrying a key such as RightSeederNotFound
 * is thrown. The chosen seeder runs inside ExecuteFunction, whose callback receives the caller and
 * an application id that may be null; seeding targets that id, or else the caller's ApplicationId.
 * User seeding skips the lookup and hands the optional applicationId query value straight to the
 * seed data handler.
 */
namespace GALREVAN.Framework.ApiUtils.Controllers
{
    using Common.Responses;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Extensions.Logging;
    using GALREVAN.Identity.Business;
    using GALREVAN.SeedData.Business;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Seed data APIs
    /// </summary>
    [ApiVersion("1.0")]
    [ApiController]
    [Route("v{api-version:apiVersion}/seeddata")]
    [AllowAnonymous]
    public class SeedDataController : ApiControllerBase
    {
        /// <summary>
        /// Used only by the users endpoint; the other endpoints go through the seeder collections
        /// below.
        /// </summary>
        private readonly ISeedDataHandler _seedDataService;
        /// <summary>
        /// Every injected rights seeder. SeedRightData picks one by its type name, so adding a
        /// module means registering a seeder whose type name contains the module name followed by
        /// RightsDataSeederService.
        /// </summary>
        private readonly IEnumerable<IRightDataSeederService> _rightsDataSeederServices;
        private readonly IEnumerable<IRoleDataSeederService> _roleDataSeederServices;
        private readonly IEnumerable<INavigationDataSeederService> _navigationDataSeederServices;
        /// <summary>
        /// Parameter seeders are matched case-insensitively, unlike the rights, role and navigation
        /// collections.
        /// </summary>
        private readonly IEnumerable<ISystemParameterSeederService> _systemParameterSeederServices;

        /// <summary>
        /// Initializes a new instance of the <see cref="SeedDataController"/> class.
        /// </summary>
        /// <param name="seedDataService">Seed data service</param>
        /// <param name="rightsDataSeederServices">Right seed data service</param>
        /// <param name="roleDataSeederServices">Role seed data service</param>
        /// <param name="navigationDataSeederServices">Navigation seed data service</param>
        /// <param name="systemParameterSeederServices">System parameter seed data service</param>
        /// <param name="logger">Logger</param>
        public SeedDataController(
            ISeedDataHandler seedDataService,
            IEnumerable<IRightDataSeederService> rightsDataSeederServices,
            IEnumerable<IRoleDataSeederService> roleDataSeederServices,
            IEnumerable<INavigationDataSeederService> navigationDataSeederServices,
            IEnumerable<ISystemParameterSeederService> systemParameterSeederServices,
            ILogger<SeedDataController> logger)
            : base(logger)
        {
            _seedDataService = seedDataService;
            _rightsDataSeederServices = rightsDataSeederServices;
            _roleDataSeederServices = roleDataSeederServices;
            _navigationDataSeederServices = navigationDataSeederServices;
            _systemParameterSeederServices = systemParameterSeederServices;
        }

        /// <summary>
        /// Intialize data for right module  
        /// </summary>
        /// <param name="applicationId">Application id</param>
        /// <param name="module">Module key</param>
        [HttpPost]
        [Route("rights")]
        [PermissionJWT(1)]
        [ProducesResponseType(typeof(Response), StatusCodes.Status200OK)]
        public async Task<IActionResult> SeedRightData([FromQuery] Guid applicationId, [FromQuery] string module)
        {
            return await ExecuteFunction<Response>(async (user, appId) =>
            {
                // With module "Sales" the text is "SalesRightsDataSeederService". A missing module
                // leaves just "RightsDataSeederService", because concatenating null yields the
                // suffix alone, so any rights seeder type qualifies.
                var serviceName = module + "RightsDataSeederService";
                // GetType().ToString() gives the namespace-qualified type name and Contains is
                // case-sensitive. So "sales" finds nothing, while a type such as
                // PreSalesRightsDataSeederService also matches "Sales"; the first match in
                // injection order wins.
                var atService = _rightsDataSeederServices.FirstOrDefault(x => x.GetType().ToString().Contains(serviceName))
                                                      ?? throw new Exception("RightSeederNotFound");
                // The application id from ExecuteFunction takes precedence; only when it is null
                // does the caller's own ApplicationId decide which application gets seeded.
                return await atService.SeedData(appId ?? user.ApplicationId);
            });
        }

        /// <summary>
        /// Intialize data for system role module
        /// </summary>
        /// <param name="applicationId">Application id</param>
        /// <param name="module">Module key</param>
        [HttpPost]
        [Route("roles")]
        [PermissionJWT(1)]
        [ProducesResponseType(typeof(Response), StatusCodes.Status200OK)]
        public async Task<IActionResult> SeedRoleData([FromQuery] Guid applicationId, [FromQuery] string module)
        {
            return await ExecuteFunction<Response>(async (user, appId) =>
            {
                // Same lookup as for rights but with the RolesDataSeederService suffix, so module
                // "Sales" needs a type name containing "SalesRolesDataSeederService".
                var serviceName = module + "RolesDataSeederService";
                var atService = _roleDataSeederServices.FirstOrDefault(x => x.GetType().ToString().Contains(serviceName))
                                                      ?? throw new Exception("RolesSeederNotFound");
                return await atService.SeedData(appId ?? user.ApplicationId);
            });
        }

        /// <summary>
        /// Intialize data for system parameter module
        /// </summary>
        /// <param name="applicationId">Application id</param>
        /// <param name="module">Module key</param>
        [HttpPost]
        [Route("parameters")]
        [PermissionJWT(1)]
        [ProducesResponseType(typeof(Response), StatusCodes.Status200OK)]
        public async Task<IActionResult> SeedParametersData([FromQuery] Guid applicationId, [FromQuery] string module)
        {
            return await ExecuteFunction<Response>(async (user, appId) =>
            {
                var serviceName = module + "ParametersDataSeederService";
                // Both sides are lowered before comparing, so module "sales" or "SALES" still
                // finds SalesParametersDataSeederService.
                var atService = _systemParameterSeederServices.FirstOrDefault(x => x.GetType().ToString().ToLower().Contains(serviceName.ToLower()))
                                                      ?? throw new Exception("ParameterSeederNotFound");
                return await atService.SeedData(appId ?? user.ApplicationId);
            });
        }

        /// <summary>
        /// Intialize navigations data
        /// </summary>
        /// <param name="applicationId">Application id</param>
        /// <param name="module">Module key</param>
        [HttpPost]
        [Route("navigations")]
        [PermissionJWT(1)]
        [ProducesResponseType(typeof(Response), StatusCodes.Status200OK)]
        public async Task<IActionResult> SeedDataNavigation([FromQuery] Guid applicationId, [FromQuery] string module)
        {
            return await ExecuteFunction<Response>(async (user, appId) =>
            {
                // The suffix is singular, NavigationDataSeederService, so module "Sales" looks for
                // "SalesNavigationDataSeederService"; matching is case-sensitive as for rights.
                var serviceName = module + "NavigationDataSeederService";

                var atService = _navigationDataSeederServices.FirstOrDefault(x => x.GetType().ToString().Contains(serviceName))
                                                    ?? throw new Exception("NavigationDataSeederServiceNotFound");
                return await atService.SeedData(appId ?? user.ApplicationId);
            });
        }

        /// <summary>
        /// Intialize users data
        /// </summary>
        /// <param name="applicationId">Application id</param>
        [HttpPost]
        [Route("users")]
        [PermissionJWT(1)]
        [ProducesResponseType(typeof(Response), StatusCodes.Status200OK)]
        public async Task<IActionResult> SeedDataUser([FromQuery] Guid? applicationId = null)
        {
            // No seeder lookup or ExecuteFunction here; the nullable query value, null when
            // omitted, is passed unchanged to the handler.
            var res = await _seedDataService.SeedDataUser(applicationId);
            return Helper.TransformData(res);
        }
    }
}
