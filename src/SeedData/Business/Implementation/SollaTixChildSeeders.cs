/*
 * Seeds a child application with four things: its Administrator role holding every stored right, a
 * System menu of four entries shown to that role, three default parameters, and an admin user
 * holding the role. Each seeder reads what already exists and adds only what is missing, so reruns
 * add nothing new. The seeders depend on one another's output. The role picks up only rights
 * already saved, and the menu links and the admin user get the role only if it exists. Running
 * rights, then the role, then the menu and the user links everything.
 */
namespace GALREVAN.SeedData.Business.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using GALREVAN.Framework.Common;
    using GALREVAN.Framework.Common.Constants;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.Business;
    using GALREVAN.Identity.DB;
    using GALREVAN.Identity.DB.Entities;
    using Microsoft.EntityFrameworkCore;

    public enum SollaTixChildRoles
    {
        Administrator
    }

    public abstract class SollaTixChildSeederBase : BaseHandler
    {
        protected SollaTixChildSeederBase(IdentityDataContext db) : base(db)
        {
        }

        /// <summary>
        /// The code comes from nameof, so it is exactly the enum member name, Administrator.
        /// </summary>
        protected Task<SystemRole> FindAdministratorAsync(Guid applicationId)
            => _db.Roles.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == nameof(SollaTixChildRoles.Administrator));
    }

    /// <summary>The Administrator role, holding all the application's rights.</summary>
    public class SollaTixChildRolesDataSeederService : SollaTixChildSeederBase, IRoleDataSeederService
    {
        public SollaTixChildRolesDataSeederService(IdentityDataContext db) : base(db)
        {
        }

        public async Task<Response> SeedData(Guid applicationId)
        {
            var role = await FindAdministratorAsync(applicationId);
            if (role == null)
            {
                var code = nameof(SollaTixChildRoles.Administrator);
                role = new SystemRole { ApplicationId = applicationId, Code = code, Name = code };
                // Adding an entity with a Guid key makes EF Core generate its Id now, so role.Id
                // below can be used before any save.
                _db.Add(role);
            }

            // Only rights already stored for this application are read, not ones still pending in
            // the context.
            var rights = await _db.Rights.Where(x => x.ApplicationId == applicationId).Select(x => x.Id).ToListAsync();
            return await MapRightsToRoleAsync(role.Id, rights, applicationId, replace: false);
        }
    }

    /// <summary>A small administration menu, shown to the Administrator role.</summary>
    public class SollaTixChildNavigationDataSeederService : SollaTixChildSeederBase, INavigationDataSeederService
    {
        public SollaTixChildNavigationDataSeederService(IdentityDataContext db) : base(db)
        {
        }

        public async Task<Response> SeedData(Guid applicationId)
        {
            var existing = await _db.Navigations.Where(x => x.ApplicationId == applicationId).ToListAsync();
            // Reuses a stored entry with the same code, whatever its parent, or adds a new one. A
            // new entry's Url extends its parent's: System gives /system, and Users under it gives
            // /system/users.
            SystemNavigation Seed(string code, int order, SystemNavigation parent)
            {
                var navigation = existing.FirstOrDefault(x => x.Code == code);
                if (navigation == null)
                {
                    navigation = new SystemNavigation
                    {
                        ApplicationId = applicationId, Code = code, Name = code, Order = order, ParentId = parent?.Id,
                        Url = $"{parent?.Url}/{code.ToLowerInvariant()}"
                    };
                    _db.Add(navigation);
                }

                return navigation;
            }

            var root = Seed("System", 1, null);
            // Users, Roles, Rights and Parameters get Order 1 to 4 under root. Root is appended so
            // the role's links cover the whole menu.
            var menu = new[] { "Users", "Roles", "Rights", "Parameters" }.Select((code, i) => Seed(code, i + 1, root)).Append(root).ToList();
            var role = await FindAdministratorAsync(applicationId);
            // Without an Administrator role, the new entries are still saved but not linked to any
            // role.
            return role == null
                ? await SaveAsync(new Response())
                : await MapAsync<NavigationMapRole>(x => x.RoleId == role.Id, x => x.NavigationId, menu.Select(x => x.Id),
                    id => new NavigationMapRole { NavigationId = id, RoleId = role.Id, ApplicationId = applicationId });
        }
    }

    public class SollaTixChildParametersDataSeederService : BaseHandler, ISystemParameterSeederService
    {
        /// <summary>
        /// These defaults are added only for names the application lacks; stored values are never
        /// overwritten.
        /// </summary>
        private static readonly Dictionary<string, string> Parameters = new Dictionary<string, string>
        {
            ["DefaultLanguage"] = "en",
            ["DateFormat"] = "yyyy-MM-dd",
            ["PageSize"] = "20"
        };

        public SollaTixChildParametersDataSeederService(IdentityDataContext db) : base(db)
        {
        }

        public async Task<Response> SeedData(Guid applicationId)
        {
            var existing = await _db.SystemParameters.Where(x => x.ApplicationId == applicationId).Select(x => x.Name).ToListAsync();
            // The Contains check runs in memory against the loaded names, with ordinal,
            // case-sensitive matching.
            _db.AddRange(Parameters.Where(x => !existing.Contains(x.Key)).Select(x =>
                new SystemParameter { ApplicationId = applicationId, Name = x.Key, Value = x.Value, GroupCode = "SollaTixChild" }));
            return await SaveAsync(new Response());
        }
    }

    public class SeedDataHandler : SollaTixChildSeederBase, ISeedDataHandler
    {
        private readonly IUserHandler _userHandler;

        public SeedDataHandler(IdentityDataContext db, IUserHandler userHandler) : base(db)
        {
            _userHandler = userHandler;
        }

        /// <summary>Without an application, the root application's admin.</summary>
        public async Task<Response> SeedDataUser(Guid? applicationId)
        {
            var appId = applicationId ?? AppConstants.RootAppId;
            var admin = await _db.Users.FirstOrDefaultAsync(x => x.ApplicationId == appId && x.UserName == "admin");
            // An existing admin is answered as is, and nothing about it is updated, including its
            // roles.
            if (admin != null)
            {
                return new ResponseObject<BaseUserModel>(admin.AutoMap<SystemUser, BaseUserModel>());
            }

            // A missing Administrator role gives a user with no roles. Later runs return the
            // existing admin unchanged, so a role created afterwards is not linked.
            var role = await FindAdministratorAsync(appId);
            return await _userHandler.CreateAsync(new UserCreateModel
            {
                ApplicationId = appId,
                UserName = "admin",
                Name = "Admin",
                Email = "admin@new.example",
                Password = "DEFAULT_ADMIN_PASSWORD",
                ListAddRoleId = role == null ? new List<Guid>() : new List<Guid> { role.Id }
            }, appId);
        }
    }
}
