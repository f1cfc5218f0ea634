/*
 * Tests the application endpoints over HTTP. Each test builds its own Api instance and disposes it
 * at the end, so records from one test never reach another. Applications are seeded through
 * CreateApplication, and later calls read back or act on the ids it returns. The tests cover
 * create, rename and delete, lookups by id, children, page and full list, per-user assignment,
 * code counting, one-time setup, and 404 answers.
 */
namespace Security.Tests
{
    using System.Net;
    using GALREVAN.Framework.Common;

    public class ApplicationTests
    {
        /// <summary>
        /// The stored name is the code plus " name", so code "A" is saved as "A name". parentId is
        /// sent as null when omitted, which creates a root application.
        /// </summary>
        private static Task<Guid> CreateApplication(HttpClient client, string code, Guid? parentId = null)
            => client.Data("POST", "v1/applications", new { code, name = code + " name", parentId }).Id();

        [Fact]
        public async Task CreatesUpdatesAndDeletesApplications()
        {
            using var api = new Api();
            var client = api.Client();
            var id = await CreateApplication(client, "A");
            await client.Data("PUT", $"v1/applications/{id}", new { code = "A", name = "Renamed" });
            Assert.Equal("Renamed", (string)(await client.Data("GET", $"v1/applications/{id}"))["name"]);
            // Delete by query id returns the removed record, so its name still reads "Renamed"
            // from the PUT above.
            Assert.Equal("Renamed", (string)(await client.Data("DELETE", $"v1/applications?id={id}"))["name"]);
            var (b, c) = (await CreateApplication(client, "B"), await CreateApplication(client, "C"));
            // The ids go as repeated listId parameters, and one entry comes back per removed
            // record: 2 for B and C.
            Assert.Equal(2, (await client.Data("DELETE", $"v1/applications/delete-many?listId={b}&listId={c}")).Count());
            // A, B and C have all been deleted by this point, so the full list must be empty.
            Assert.Empty(await client.Data("GET", "v1/applications"));
        }

        [Fact]
        public async Task GetsApplicationsByIdChildrenPageAndAllWithoutToken()
        {
            using var api = new Api();
            var client = api.Client();
            var parent = await CreateApplication(client, "P");
            // B is created before A so that the sorted children check below proves ordering by
            // code rather than by insertion.
            await CreateApplication(client, "B", parent);
            await CreateApplication(client, "A", parent);
            Assert.Equal("P", (string)(await client.Data("GET", $"v1/applications/{parent}"))["code"]);
            Assert.Equal(new[] { "A", "B" }, (await client.Data("GET", $"v1/applications/{parent}/children?sort=code"))["content"].Select(x => (string)x["code"]));
            // Sorted by code descending, the order is P, B, A. Page 1 with size 1 holds only P, so
            // page numbers start at 1, while totalRecords still counts all 3.
            var page = await client.Data("GET", "v1/applications/filter?page=1&size=1&sort=-code");
            Assert.Equal(3, (int)page["totalRecords"]);
            Assert.Equal("P", (string)page["content"][0]["code"]);
            // CreateClient is used here without the token setup of Client(), yet the full list
            // still answers with all three applications.
            Assert.Equal(3, (await api.CreateClient().Data("GET", "v1/applications")).Count());
        }

        [Fact]
        public async Task ListsTheApplicationsAssignedToTheCallerAndToAUser()
        {
            using var api = new Api();
            var client = api.Client();
            var (a, b) = (await CreateApplication(client, "A"), await CreateApplication(client, "B"));
            await CreateApplication(client, "C");
            // A and B are assigned to the Api's own user, and C stays unassigned, so C must not
            // appear in either list below.
            await client.Data("PUT", $"v1/user-manage-app/{api.UserId}", new[] { a, b });
            Assert.Equal(new[] { "A", "B" }, (await client.Data("GET", "v1/applications/owner")).Values("code"));
            Assert.Equal(new[] { "A", "B" }, (await client.Data("GET", $"v1/applications/user/all?userId={api.UserId}")).Values("code"));
            // A random user with no assignments gets an empty list rather than an error.
            Assert.Empty(await client.Data("GET", $"v1/applications/user/all?userId={Guid.NewGuid()}"));
        }

        [Fact]
        public async Task CountsTheOtherApplicationsHoldingACode()
        {
            using var api = new Api();
            var client = api.Client();
            var id = await CreateApplication(client, "X");
            await CreateApplication(client, "X");
            // Counting by code alone includes every application holding X, which gives 2.
            Assert.Equal(2, (int)await client.Data("GET", "v1/applications/X/verify-code"));
            // Passing an id leaves that application out of the count, so X gives 1 and an unused
            // code gives 0.
            Assert.Equal(1, (int)await client.Data("GET", $"v1/applications/{id}/verify?code=X"));
            Assert.Equal(0, (int)await client.Data("GET", $"v1/applications/{id}/verify?code=Y"));
        }

        [Fact]
        public async Task SetsUpAnApplicationOnce()
        {
            using var api = new Api();
            var client = api.Admin();
            var id = await client.Data("POST", "v1/applications/setup", new { code = "shop", name = "Shop" }).Id();
            // The id is not random. It equals what Utils.GenerateGuidFromString returns for a
            // fixed prefix followed by the code, so the same code always maps to the same id.
            Assert.Equal(Utils.GenerateGuidFromString("S-ERP-SollaTixshop"), id);
            // Setup does more than create the record: it adds 6 right groups, an Administrator
            // role holding 24 rights with user admin in it, and a menu whose only root is System.
            Assert.Equal(6, (await client.Data("GET", $"v1/rights/all-tree?applicationId={id}")).Count());
            Assert.Equal(24, (await client.Data("GET", $"v1/roles/bycode/Administrator/detail?applicationId={id}"))["rights"].Count());
            Assert.Equal(new[] { "admin" }, (await client.Data("GET", $"v1/roles/bycode/Administrator/users?applicationId={id}")).Values("userName"));
            Assert.Equal(new[] { "System" }, (await client.Data("GET", $"v1/navigations/tree?applicationId={id}")).Values("code"));
            // A second setup with the same code fails with status 500 and message CodeExists, even
            // though the name differs.
            var (status, body) = await client.Send("POST", "v1/applications/setup", new { code = "shop", name = "Again" });
            Assert.Equal(HttpStatusCode.InternalServerError, status);
            Assert.Equal("CodeExists", (string)body["message"]);
        }

        [Fact]
        public async Task SetsGetsAndRemovesTheApplicationsThatAUserManages()
        {
            using var api = new Api();
            var client = api.Client();
            var (a, b) = (await CreateApplication(client, "A"), await CreateApplication(client, "B"));
            var user = Guid.NewGuid();
            Assert.Equal(2, (await client.Data("PUT", $"v1/user-manage-app/{user}", new[] { a, b })).Count());
            Assert.Equal(new[] { "B" }, (await client.Data("PUT", $"v1/user-manage-app/{user}", new[] { b })).Values("code"));
            Assert.Equal(new[] { "B" }, (await client.Data("GET", $"v1/user-manage-app/{user}")).Values("code"));
            Assert.Equal(b, (Guid)(await client.Data("DELETE", $"v1/user-manage-app/{user}")).Single());
            Assert.Empty(await client.Data("GET", $"v1/user-manage-app/{user}"));
        }

        [Fact]
        public async Task AnswersNotFoundForAnUnknownApplication()
        {
            using var api = new Api();
            var client = api.Client();
            var id = Guid.NewGuid();
            // An unknown id answers 404 on get, update and delete alike.
            Assert.Equal(HttpStatusCode.NotFound, (await client.Send("GET", $"v1/applications/{id}")).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await client.Send("PUT", $"v1/applications/{id}", new { code = "X" })).Status);
            Assert.Equal(HttpStatusCode.NotFound, (await client.Send("DELETE", $"v1/applications?id={id}")).Status);
        }
    }
}
