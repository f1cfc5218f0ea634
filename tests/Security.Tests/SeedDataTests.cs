/*
 * Tests the seed endpoints. Each seed call goes through Seed, so every check also covers a repeat
 * call. Rights are seeded per module, then the Administrator role, its menu, parameters and the
 * admin user. Later seeds build on earlier ones, which is why tests seed rights before roles and
 * roles before navigations. A final test checks which token codes may call the seed routes.
 */
namespace Security.Tests
{
    using System.Net;

    public class SeedDataTests
    {
        /// <summary>
        /// These module names are passed to the rights seeder as they stand, and their sorted order
        /// is the expected group order of the tree.
        /// </summary>
        private static readonly string[] Modules = { "UserManagement", "RoleManagement", "ResPartner", "Accouting", "CRMRes", "PIM" };

        /// <summary>Seeds twice, as a second call must add nothing.</summary>
        private static async Task Seed(HttpClient client, string url)
        {
            await client.Data("POST", "v1/seeddata/" + url);
            await client.Data("POST", "v1/seeddata/" + url);
        }

        [Fact]
        public async Task SeedsTheRightsOfEachModule()
        {
            using var api = new Api();
            var client = api.Admin();
            foreach (var module in Modules)
            {
                await Seed(client, "rights?module=" + module);
            }

            var tree = await client.Data("GET", "v1/rights/all-tree");
            // The groups come back sorted by name, and each module holds 4 rights even after being
            // seeded twice.
            Assert.Equal(Modules.Order(), tree.Values("groupCode"));
            Assert.All(tree, group => Assert.Equal(4, group["rights"].Count()));
            // An unknown module answers 500 with message RightSeederNotFound.
            var (status, body) = await client.Send("POST", "v1/seeddata/rights?module=Unknown");
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal("RightSeederNotFound", (string)body["message"]);
        }

        [Fact]
        public async Task SeedsTheAdministratorRoleHoldingTheRights()
        {
            using var api = new Api();
            var client = api.Admin();
            await Seed(client, "rights?module=PIM");
            await Seed(client, "roles?module=SollaTixChild");
            Assert.Single(await client.Data("GET", $"v1/roles/all?applicationId={api.AppId}"));
            // Administrator holds 4 rights, the same count that each module's rights seed adds,
            // here PIM's.
            Assert.Equal(4, (await client.Data("GET", "v1/roles/bycode/Administrator/detail"))["rights"].Count());
        }

        [Fact]
        public async Task SeedsTheMenuForTheAdministrator()
        {
            using var api = new Api();
            var client = api.Admin();
            await Seed(client, "roles?module=SollaTixChild");
            await Seed(client, "navigations?module=SollaTixChild");
            var tree = await client.Data("GET", "v1/navigations/tree?isGetRoles=true");
            Assert.Equal(new[] { "System" }, tree.Values("code"));
            // The single System root has 4 children, and the first one is mapped to Administrator.
            Assert.Equal(4, tree[0]["children"].Count());
            Assert.Equal(new[] { "Administrator" }, tree[0]["children"][0]["roles"].Values("code"));
        }

        [Fact]
        public async Task SeedsParameters()
        {
            using var api = new Api();
            var client = api.Admin();
            await Seed(client, "parameters?module=SollaTixChild");
            Assert.Equal(3, (await client.Data("GET", "v1/parameters/all")).Count());
        }

        [Fact]
        public async Task SeedsTheAdminUserWhoSeesTheSeededMenu()
        {
            using var api = new Api();
            var client = api.Admin();
            await Seed(client, "rights?module=UserManagement");
            await Seed(client, "roles?module=SollaTixChild");
            await Seed(client, "navigations?module=SollaTixChild");
            var admin = await client.Data("POST", $"v1/seeddata/users?applicationId={api.AppId}").Id();
            // Seeding users again returns the same id instead of creating another user.
            Assert.Equal(admin, await client.Data("POST", $"v1/seeddata/users?applicationId={api.AppId}").Id());
            Assert.Equal(new[] { "admin" }, (await client.Data("GET", "v1/roles/bycode/Administrator/users")).Values("userName"));
            // admin holds Administrator, which the seeded menu is mapped to, so his menu shows the
            // System root.
            Assert.Equal(new[] { "System" }, (await client.Data("GET", $"v1/navigations/user/{admin}")).Values("code"));
        }

        [Fact]
        public async Task RefusesACallWithoutCodeOne()
        {
            using var api = new Api();
            // A token with code 101 is refused, and so is a client without a token (403, not 401).
            // A token with code 1 is accepted.
            Assert.Equal(HttpStatusCode.Forbidden, (await api.Client(101).Send("POST", "v1/seeddata/rights?module=PIM")).Status);
            Assert.Equal(HttpStatusCode.Forbidden, (await api.CreateClient().Send("POST", "v1/seeddata/users")).Status);
            Assert.Equal(HttpStatusCode.OK, (await api.Client(1).Send("POST", "v1/seeddata/rights?module=PIM")).Status);
        }
    }
}
