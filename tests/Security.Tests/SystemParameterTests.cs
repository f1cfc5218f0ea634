/*
 * Tests system parameter endpoints. Several operations have two routes each, and every route is
 * checked to work the same way. Parameters are created in the caller's application, and get,
 * update and delete use the id in the query string. Page and list checks count only the caller's
 * application, and the last test covers a call without a token and unknown ids.
 */
namespace Security.Tests
{
    using System.Net;
    using Newtonsoft.Json.Linq;

    public class SystemParameterTests
    {
        /// <summary>
        /// The value is the name plus "-value", so "Currency" stores "Currency-value". url defaults
        /// to the base route.
        /// </summary>
        private static Task<JToken> Create(HttpClient client, string name, string url = "v1/parameters")
            => client.Data("POST", url, new { name, value = name + "-value", groupCode = "G" });

        [Fact]
        public async Task CreatesInTheCallersApplicationOnBothRoutes()
        {
            using var api = new Api();
            var client = api.Client();
            foreach (var url in new[] { "v1/parameters", "v1/parameters/add" })
            {
                var created = await Create(client, url);
                Assert.Equal(api.AppId, (Guid)created["applicationId"]);
                Assert.Equal(url, (string)(await client.Data("GET", $"v1/parameters/get-by-id?id={created["id"]}"))["name"]);
            }
        }

        [Fact]
        public async Task UpdatesOnBothRoutes()
        {
            using var api = new Api();
            var client = api.Client();
            var id = (Guid)(await Create(client, "Currency"))["id"];
            foreach (var url in new[] { "v1/parameters", "v1/parameters/update" })
            {
                // PUT takes the id in the query and returns the record. The value is set to the
                // route string and then read back by name.
                Assert.Equal(id, (Guid)(await client.Data("PUT", $"{url}?id={id}", new { name = "Currency", value = url }))["id"]);
                Assert.Equal(url, (string)(await client.Data("GET", "v1/parameters/Currency"))["value"]);
            }
        }

        [Fact]
        public async Task DeletesOneOnBothRoutesAndSeveral()
        {
            using var api = new Api();
            var client = api.Client();
            var ids = new List<Guid>();
            foreach (var name in new[] { "A", "B", "C", "D" })
            {
                ids.Add((Guid)(await Create(client, name))["id"]);
            }

            Assert.Equal("A", (string)(await client.Data("DELETE", $"v1/parameters?id={ids[0]}"))["name"]);
            Assert.Equal("B", (string)(await client.Data("DELETE", $"v1/parameters/delete?id={ids[1]}"))["name"]);
            // Delete-many reads repeated listIds parameters, plural, unlike listId on the
            // application and right routes.
            var many = await client.Data("DELETE", $"v1/parameters/delete-many?listIds={ids[2]}&listIds={ids[3]}");
            Assert.Equal(2, many.Count());
            Assert.Empty(await client.Data("GET", "v1/parameters/all"));
        }

        [Fact]
        public async Task GetsOneByIdAndByName()
        {
            using var api = new Api();
            var client = api.Client();
            var id = (Guid)(await Create(client, "Currency"))["id"];
            Assert.Equal("Currency-value", (string)(await client.Data("GET", $"v1/parameters/get-by-id?id={id}"))["value"]);
            Assert.Equal(id, (Guid)(await client.Data("GET", "v1/parameters/Currency"))["id"]);
        }

        [Fact]
        public async Task ListsAPageAndAllOfTheApplication()
        {
            using var api = new Api();
            var client = api.Client();
            foreach (var name in new[] { "B", "C", "A" })
            {
                await Create(client, name);
            }

            // "Other" goes to a random application, so the page total and the full list both count
            // only 3.
            await Create(client, "Other", $"v1/parameters?applicationId={Guid.NewGuid()}");
            // Sorted by name descending, page 1 with size 2 gives C and B out of C, B, A. The
            // filter is an empty JSON object.
            var page = await client.Data("GET", "v1/parameters/filter?page=1&size=2&sort=-name&filter={}");
            Assert.Equal(3, (int)page["totalRecords"]);
            Assert.Equal(new[] { "C", "B" }, page["content"].Select(x => (string)x["name"]));
            Assert.Equal(3, (await client.Data("GET", "v1/parameters/all")).Count());
        }

        [Fact]
        public async Task RefusesARequestWithoutTokenAndAnswersNotFoundForAnUnknownId()
        {
            using var api = new Api();
            // Without a token this route answers 401, whereas the full application list answered
            // without one.
            Assert.Equal(HttpStatusCode.Unauthorized, (await api.CreateClient().Send("GET", "v1/parameters/all")).Status);
            var client = api.Client();
            foreach (var (method, url) in new[] { ("GET", "v1/parameters/get-by-id"), ("PUT", "v1/parameters"), ("DELETE", "v1/parameters") })
            {
                // Only the PUT sends a body. All three calls answer 404, with code 404 also in the
                // body.
                var (status, body) = await client.Send(method, $"{url}?id={Guid.NewGuid()}", method == "PUT" ? new { name = "X" } : null);
                Assert.Equal(HttpStatusCode.NotFound, status);
                Assert.Equal(404, (int)body["code"]);
            }
        }
    }
}
