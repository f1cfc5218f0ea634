/*
 * Tests the rights endpoints with the Admin client: CRUD, paging and listing filtered by
 * application, the tree grouped by groupCode, detail with linked roles and users, and adding or
 * removing those links. CreateRight places each right in api.AppId through the query string. One
 * right is posted without an application, so unfiltered lists and per-application lists give
 * different counts.
 */
namespace Security.Tests
{
    public class RightTests
    {
        /// <summary>
        /// The application comes from the query string, not the body, and groupCode defaults to
        /// "G".
        /// </summary>
        private static Task<Guid> CreateRight(Api api, HttpClient client, string code, string groupCode = "G")
            => client.Data("POST", $"v1/rights?applicationId={api.AppId}", new { code, name = code, groupCode }).Id();

        [Fact]
        public async Task CreatesUpdatesAndDeletesRights()
        {
            using var api = new Api();
            var client = api.Admin();
            var id = await CreateRight(api, client, "A");
            await client.Data("PUT", $"v1/rights/{id}", new { code = "A", name = "Renamed", groupCode = "G" });
            Assert.Equal("Renamed", (string)(await client.Data("GET", $"v1/rights/{id}"))["name"]);
            Assert.Equal("Renamed", (string)(await client.Data("DELETE", $"v1/rights/{id}"))["name"]);
            var (b, c) = (await CreateRight(api, client, "B"), await CreateRight(api, client, "C"));
            // Several ids go as repeated listId parameters on the base route, and one entry comes
            // back per removed right.
            Assert.Equal(2, (await client.Data("DELETE", $"v1/rights?listId={b}&listId={c}")).Count());
            Assert.Empty(await client.Data("GET", "v1/rights/all"));
        }

        [Fact]
        public async Task GetsRightsByIdPageAllAndTree()
        {
            using var api = new Api();
            var client = api.Admin();
            var id = await CreateRight(api, client, "B", "G1");
            await CreateRight(api, client, "A", "G1");
            await CreateRight(api, client, "C", "G2");
            // Global is posted without applicationId, so it is left out of the per-application
            // totals below (3) but counted in the unfiltered list (4).
            await client.Data("POST", "v1/rights", new { code = "Global", groupCode = "G2" });
            Assert.Equal("B", (string)(await client.Data("GET", $"v1/rights/{id}"))["code"]);
            // Sorted by code descending, the order is C, B, A. Page 1 with size 2 holds C and B,
            // so page 2 holds only A.
            var page = await client.Data("GET", $"v1/rights?page=2&size=2&sort=-code&applicationId={api.AppId}");
            Assert.Equal(3, (int)page["totalRecords"]);
            Assert.Equal(new[] { "A" }, page["content"].Values("code"));
            Assert.Equal(4, (await client.Data("GET", "v1/rights/all")).Count());
            // The JSON filter parameter and the plain applicationId query both restrict results to
            // the application, each giving 3.
            Assert.Equal(3, (await client.Data("GET", $"v1/rights/all?filter={{\"applicationId\":\"{api.AppId}\"}}")).Count());
            Assert.Equal(3, (await client.Data("GET", $"v1/rights/all?applicationId={api.AppId}")).Count());
            var tree = await client.Data("GET", "v1/rights/all-tree");
            Assert.Equal(new[] { "G1", "G2" }, tree.Values("groupCode"));
            // In G1, B was created before A, yet the rights come back sorted as A then B.
            Assert.Equal(new[] { "A", "B" }, tree.First(x => (string)x["groupCode"] == "G1")["rights"].Values("code"));
        }

        [Fact]
        public async Task GivesTheDetailOfARight()
        {
            using var api = new Api();
            var client = api.Admin();
            var id = await CreateRight(api, client, "X");
            var role = await client.Data("POST", "v1/roles", new { code = "R" }).Id();
            // Both role and user links are posted as arrays of ids to the right's sub-routes.
            await client.Data("POST", $"v1/rights/{id}/role", new[] { role });
            await client.Data("POST", $"v1/rights/{id}/user", new[] { await api.CreateUserAsync("ann") });
            var detail = await client.Data("GET", $"v1/rights/{id}/detail");
            Assert.Equal("X", (string)detail["code"]);
            Assert.Equal(new[] { "R" }, detail["roles"].Values("code"));
            Assert.Equal(new[] { "ann" }, detail["users"].Values("userName"));
            // Deleting the role also drops its link, so the right's detail then lists no roles.
            await client.Data("DELETE", $"v1/roles/{role}");
            Assert.Empty((await client.Data("GET", $"v1/rights/{id}/detail"))["roles"]);
        }

        [Fact]
        public async Task AddsAndRemovesTheRolesAndUsersOfARight()
        {
            using var api = new Api();
            var client = api.Admin();
            var id = await CreateRight(api, client, "X");
            var (r, s) = (await client.Data("POST", "v1/roles", new { code = "R" }).Id(), await client.Data("POST", "v1/roles", new { code = "S" }).Id());
            var (ann, bob) = (await api.CreateUserAsync("ann"), await api.CreateUserAsync("bob"));
            await client.Data("POST", $"v1/rights/{id}/role", new[] { r, s });
            await client.Data("POST", $"v1/rights/{id}/user", new[] { ann, bob });
            Assert.Equal(new[] { "R", "S" }, (await client.Data("GET", $"v1/rights/{id}/role")).Values("code"));
            Assert.Equal(new[] { "ann", "bob" }, (await client.Data("GET", $"v1/rights/{id}/user")).Values("userName"));
            // DELETE carries the ids to unlink in its body. Only R and bob are unlinked, and the
            // other links stay.
            await client.Data("DELETE", $"v1/rights/{id}/role", new[] { r });
            await client.Data("DELETE", $"v1/rights/{id}/user", new[] { bob });
            Assert.Equal(new[] { "S" }, (await client.Data("GET", $"v1/rights/{id}/role")).Values("code"));
            Assert.Equal(new[] { "ann" }, (await client.Data("GET", $"v1/rights/{id}/user")).Values("userName"));
        }
    }
}
