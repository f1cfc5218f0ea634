/*
 * Tests navigation CRUD, the tree ordered by the order field, role mapping on a node, and the menu
 * a user gets through their roles. Navigations are created through CreateNavigation with the plain
 * client, and roles are created through the Admin client. A PUT to the map route replaces a node's
 * roles, and both the tree and the per-user list read those links back.
 */
namespace Security.Tests
{
    using System.Net;
    using Newtonsoft.Json.Linq;

    public class NavigationTests
    {
        /// <summary>
        /// The url is "/" plus the code, so "Home" gets "/Home". order defaults to 1, and a null
        /// parentId makes a root node.
        /// </summary>
        private static Task<Guid> CreateNavigation(HttpClient client, string code, int order = 1, Guid? parentId = null)
            => client.Data("POST", "v1/navigations", new { code, name = code, url = "/" + code, order, parentId }).Id();

        [Fact]
        public async Task CreatesGetsUpdatesAndDeletesANavigation()
        {
            using var api = new Api();
            var client = api.Client();
            var id = await CreateNavigation(client, "Home");
            // The body carries no application id, yet the stored navigation holds api.AppId, so it
            // comes from the caller's context.
            Assert.Equal(api.AppId, (Guid)(await client.Data("GET", $"v1/navigations/{id}"))["applicationId"]);
            await client.Data("PUT", $"v1/navigations/{id}", new { code = "Home", name = "Start", url = "/start" });
            Assert.Equal("/start", (string)(await client.Data("GET", $"v1/navigations/{id}"))["url"]);
            Assert.Equal("Start", (string)(await client.Data("DELETE", $"v1/navigations/{id}"))["name"]);
            // After the delete, the same id answers 404.
            Assert.Equal(HttpStatusCode.NotFound, (await client.Send("GET", $"v1/navigations/{id}")).Status);
        }

        [Fact]
        public async Task GivesTheTreeByOrderWithTheRolesOnRequest()
        {
            using var api = new Api();
            var client = api.Client();
            // A gets order 2 and B gets order 1, so a root order of B then A shows the tree sorts
            // by order, not by creation.
            var parent = await CreateNavigation(client, "A", 2);
            await CreateNavigation(client, "B", 1);
            var child = await CreateNavigation(client, "C", 1, parent);
            var role = await api.Admin().Data("POST", "v1/roles", new { code = "R" }).Id();
            await client.Data("PUT", $"v1/navigations/{child}/map", new[] { role });
            var tree = await client.Data("GET", "v1/navigations/tree");
            Assert.Equal(new[] { "B", "A" }, tree.Select(x => (string)x["code"]));
            // tree[1] is A and its first child is C. Without isGetRoles, C's roles field is JSON
            // null rather than an empty array.
            Assert.Equal(JTokenType.Null, tree[1]["children"][0]["roles"].Type);
            var withRoles = await client.Data("GET", "v1/navigations/tree?isGetRoles=true");
            Assert.Equal(new[] { "R" }, withRoles[1]["children"][0]["roles"].Values("code"));
        }

        [Fact]
        public async Task MapReplacesTheRolesOfANavigation()
        {
            using var api = new Api();
            var client = api.Client();
            var id = await CreateNavigation(client, "Home");
            var (r, s) = (await api.Admin().Data("POST", "v1/roles", new { code = "R" }).Id(), await api.Admin().Data("POST", "v1/roles", new { code = "S" }).Id());
            await client.Data("PUT", $"v1/navigations/{id}/map", new[] { r, s });
            // The second map replaces R and S with S alone and returns the navigation's id.
            Assert.Equal(id, await client.Data("PUT", $"v1/navigations/{id}/map", new[] { s }).Id());
            // Home is the only navigation, so it is the first root.
            Assert.Equal(new[] { "S" }, (await client.Data("GET", "v1/navigations/tree?isGetRoles=true"))[0]["roles"].Values("code"));
        }

        [Fact]
        public async Task ListsTheNavigationsOfAUsersRoles()
        {
            using var api = new Api();
            var client = api.Client();
            var (shown, hidden) = (await CreateNavigation(client, "Shown"), await CreateNavigation(client, "Hidden"));
            var (role, other) = (await api.Admin().Data("POST", "v1/roles", new { code = "R" }).Id(), await api.Admin().Data("POST", "v1/roles", new { code = "S" }).Id());
            await client.Data("PUT", $"v1/navigations/{shown}/map", new[] { role });
            await client.Data("PUT", $"v1/navigations/{hidden}/map", new[] { other });
            // ann holds only R, so she sees Shown but not Hidden, which is mapped to S.
            var user = await api.CreateUserAsync("ann", role);
            Assert.Equal(new[] { "Shown" }, (await client.Data("GET", $"v1/navigations/user/{user}")).Values("code"));
        }
    }
}
