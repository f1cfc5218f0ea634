/*
 * Tests role endpoints: CRUD, paging and listing by application, lookup by code, detail, user and
 * right membership, token permission checks, and mapping with unknown ids. CreateRole targets the
 * caller's application unless a query names another one. CreateRight links each new right to
 * api.AppId. POST adds to a role's members, PUT replaces them, and DELETE removes the ids sent in
 * the body.
 */
namespace Security.Tests
{
    using System.Net;
    using GALREVAN.Framework.Common.Constants;

    public class RoleTests
    {
        /// <summary>
        /// The query is appended as-is to the route, so "?applicationId=..." puts the role in that
        /// application instead of the caller's.
        /// </summary>
        private static Task<Guid> CreateRole(HttpClient client, string code, string query = "")
            => client.Data("POST", "v1/roles" + query, new { code, name = code + " name" }).Id();

        private static Task<Guid> CreateRight(Api api, HttpClient client, string code)
            => client.Data("POST", $"v1/rights?applicationId={api.AppId}", new { code, name = code, groupCode = "G" }).Id();

        [Fact]
        public async Task CreatesUpdatesAndDeletesRoles()
        {
            using var api = new Api();
            var client = api.Admin();
            var id = await CreateRole(client, "A");
            await client.Data("PUT", $"v1/roles/{id}", new { code = "A", name = "Renamed" });
            Assert.Equal("Renamed", (string)(await client.Data("GET", $"v1/roles/{id}"))["name"]);
            Assert.Equal("Renamed", (string)(await client.Data("DELETE", $"v1/roles/{id}"))["name"]);
            // The ids to delete go in the body. Each result item wraps the deleted role under
            // "data", and the names are sorted before the check, so response order is not
            // asserted.
            var many = await client.Data("DELETE", "v1/roles", new[] { await CreateRole(client, "B"), await CreateRole(client, "C") });
            Assert.Equal(new[] { "B name", "C name" }, many.Select(x => (string)x["data"]["name"]).Order());
            Assert.Empty(await client.Data("GET", $"v1/roles/all?applicationId={api.AppId}"));
        }

        [Fact]
        public async Task GetsRolesByIdPageAllAndCode()
        {
            using var api = new Api();
            var client = api.Admin();
            var id = await CreateRole(client, "B");
            await CreateRole(client, "C");
            await CreateRole(client, "A");
            // "Other" lands in a random application, so per-application queries count 3 while the
            // unfiltered list counts 4.
            await CreateRole(client, "Other", $"?applicationId={Guid.NewGuid()}");
            Assert.Equal("B", (string)(await client.Data("GET", $"v1/roles/{id}"))["code"]);
            // Sorted by code ascending, page 1 with size 2 gives A and B out of A, B and C.
            var page = await client.Data("GET", $"v1/roles?page=1&size=2&sort=code&applicationId={api.AppId}");
            Assert.Equal(3, (int)page["totalRecords"]);
            Assert.Equal(new[] { "A", "B" }, page["content"].Select(x => (string)x["code"]));
            Assert.Equal(3, (await client.Data("GET", $"v1/roles/all?applicationId={api.AppId}")).Count());
            Assert.Equal(4, (await client.Data("GET", "v1/roles/all")).Count());
            Assert.Equal(id, await client.Data("GET", "v1/roles/bycode/B").Id());
        }

        [Fact]
        public async Task GivesTheDetailOfARoleByIdAndByCode()
        {
            using var api = new Api();
            var client = api.Admin();
            var id = await CreateRole(client, "R");
            await client.Data("POST", $"v1/roles/{id}/users", new[] { await api.CreateUserAsync("ann") });
            await client.Data("POST", $"v1/roles/{id}/rights", new[] { await CreateRight(api, client, "X") });
            // The detail by id and the detail by code must agree on id, users and rights.
            foreach (var url in new[] { $"v1/roles/{id}/detail", "v1/roles/bycode/R/detail" })
            {
                var detail = await client.Data("GET", url);
                Assert.Equal(id, (Guid)detail["id"]);
                Assert.Equal(new[] { "ann" }, detail["users"].Values("userName"));
                Assert.Equal(new[] { "X" }, detail["rights"].Values("code"));
            }
        }

        [Fact]
        public async Task AddsAssignsAndRemovesTheUsersOfARole()
        {
            using var api = new Api();
            var client = api.Admin();
            var id = await CreateRole(client, "R");
            var (ann, bob, cid) = (await api.CreateUserAsync("ann"), await api.CreateUserAsync("bob"), await api.CreateUserAsync("cid"));
            await client.Data("POST", $"v1/roles/{id}/users", new[] { ann, bob });
            // Posting bob again adds no duplicate, so the list still has ann and bob once each.
            await client.Data("POST", $"v1/roles/{id}/users", new[] { bob });
            Assert.Equal(new[] { "ann", "bob" }, (await client.Data("GET", $"v1/roles/{id}/users")).Values("userName"));
            // PUT replaces the whole membership: ann is dropped and cid is added.
            await client.Data("PUT", $"v1/roles/{id}/users", new[] { bob, cid });
            Assert.Equal(new[] { "bob", "cid" }, (await client.Data("GET", "v1/roles/bycode/R/users")).Values("userName"));
            await client.Data("DELETE", $"v1/roles/{id}/users", new[] { bob });
            Assert.Equal(new[] { "cid" }, (await client.Data("GET", $"v1/roles/{id}/users")).Values("userName"));
        }

        [Fact]
        public async Task AddsReplacesAndRemovesTheRightsOfARole()
        {
            using var api = new Api();
            var client = api.Admin();
            var id = await CreateRole(client, "R");
            var (x, y, z) = (await CreateRight(api, client, "X"), await CreateRight(api, client, "Y"), await CreateRight(api, client, "Z"));
            await client.Data("POST", $"v1/roles/{id}/rights", new[] { x, y });
            Assert.Equal(new[] { "X", "Y" }, (await client.Data("GET", $"v1/roles/{id}/rights")).Values("code"));
            // PUT replaces the rights with Y and Z, dropping X, and returns the role holding its
            // new rights.
            Assert.Equal(new[] { "Y", "Z" }, (await client.Data("PUT", $"v1/roles/{id}/rights", new[] { y, z }))["rights"].Values("code"));
            await client.Data("DELETE", $"v1/roles/{id}/rights", new[] { y });
            Assert.Equal(new[] { "Z" }, (await client.Data("GET", $"v1/roles/{id}/rights")).Values("code"));
        }

        [Fact]
        public async Task RefusesATokenWithoutTheRoutesCode()
        {
            using var api = new Api();
            // This token carries only the two role-view codes passed here.
            var viewer = api.Client(PermissionCode.Role_View, FunctionCode.NhomQuyen_Xem);
            Assert.Equal(HttpStatusCode.OK, (await viewer.Send("GET", "v1/roles/all")).Status);
            // Creating a role is refused with 403 both as the HTTP status and in the body's code
            // field.
            var (status, body) = await viewer.Send("POST", "v1/roles", new { code = "R" });
            Assert.Equal(HttpStatusCode.Forbidden, status);
            Assert.Equal(403, (int)body["code"]);
            // An unknown role id still gets 403, not 404, so the permission check runs first.
            Assert.Equal(HttpStatusCode.Forbidden, (await viewer.Send("PUT", $"v1/roles/{Guid.NewGuid()}/users", new Guid[0])).Status);
            Assert.Equal(HttpStatusCode.Forbidden, (await viewer.Send("POST", "v1/rights", new { code = "X" })).Status);
            // Client() with no codes cannot list rights, although the application tests list
            // applications with it.
            Assert.Equal(HttpStatusCode.Forbidden, (await api.Client().Send("GET", "v1/rights/all")).Status);
            // None of the refused posts created a role.
            Assert.Empty(await api.Admin().Data("GET", "v1/roles/all"));
        }

        [Fact]
        public async Task MappingAnIdThatDoesNotExistAddsNothing()
        {
            using var api = new Api();
            var client = api.Admin();
            var role = await CreateRole(client, "R");
            var right = await CreateRight(api, client, "X");
            // One unknown id makes the whole POST answer 400. The detail check below shows the
            // known right was not linked either.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.Send("POST", $"v1/roles/{role}/rights", new[] { right, Guid.NewGuid() })).Status);
            Assert.Equal(HttpStatusCode.BadRequest, (await client.Send("POST", $"v1/rights/{right}/user", new[] { Guid.NewGuid() })).Status);
            // PUT with only an unknown id answers 500 rather than 400.
            Assert.Equal(HttpStatusCode.InternalServerError, (await client.Send("PUT", $"v1/roles/{role}/rights", new[] { Guid.NewGuid() })).Status);
            var detail = await client.Data("GET", $"v1/rights/{right}/detail");
            Assert.Empty(detail["roles"]);
            Assert.Empty(detail["users"]);
        }
    }
}
