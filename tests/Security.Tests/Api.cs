/*
 * Test fixture that runs the program against a fresh SQLite file and talks to it over HTTP. Each
 * Api instance has its own file, user id and application id. Clients carry tokens signed with the
 * key the program itself reads. The extension methods send requests, assert success and pick
 * values out of JSON answers.
 */
namespace Security.Tests
{
    using System.Net;
    using System.Net.Http.Headers;
    using System.Net.Http.Json;
    using GALREVAN.Framework.Common.Constants;
    using GALREVAN.Framework.Common.Responses;
    using GALREVAN.Identity.Business;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Mvc.Testing;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Newtonsoft.Json.Linq;
    using Security.Stubs;

    /// <summary>The real program on its own temporary SQLite file, called over HTTP with tokens from the sign-in stand-in.</summary>
    public class Api : WebApplicationFactory<Program>
    {
        /// <summary>
        /// A new Guid per instance keeps fixtures from sharing a database file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), $"security-{Guid.NewGuid()}.db");
        public readonly Guid UserId = Guid.NewGuid();
        public readonly Guid AppId = Guid.NewGuid();

        protected override void ConfigureWebHost(IWebHostBuilder builder)
            => builder.UseSetting("ConnectionStrings:Default", $"Data Source={_file};Pooling=False");

        /// <summary>A client whose token carries these permission codes.</summary>
        public HttpClient Client(params int[] codes)
        {
            var client = CreateClient();
            // The key is read from the running program's configuration, so the token and the
            // program use the same key.
            var key = Services.GetRequiredService<IConfiguration>()["Jwt:Key"];
            client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", TokenIssuer.Issue(key, UserId, AppId, codes));
            return client;
        }

        /// <summary>A client whose token carries every permission code.</summary>
        public HttpClient Admin()
            => Client(typeof(PermissionCode).GetFields().Concat(typeof(FunctionCode).GetFields()).Select(x => (int)x.GetValue(null)).Append(1).ToArray());

        /// <summary>A user of the caller's application, made through the program's own handler.</summary>
        public async Task<Guid> CreateUserAsync(string userName, params Guid[] roleIds)
        {
            // The scope makes scoped services such as the data context resolvable here and
            // disposes them afterwards.
            using var scope = Services.CreateScope();
            var response = await scope.ServiceProvider.GetRequiredService<IUserHandler>().CreateAsync(
                new UserCreateModel { UserName = userName, Password = "secret", ListAddRoleId = roleIds.ToList() }, AppId);
            // The cast assumes a successful create; any other response type throws
            // InvalidCastException.
            return ((ResponseObject<BaseUserModel>)response).Data.Id;
        }

        protected override void Dispose(bool disposing)
        {
            // The host is disposed first so that no connection still holds the file when it is
            // deleted.
            base.Dispose(disposing);
            File.Delete(_file);
        }
    }

    public static class HttpClientExtensions
    {
        public static async Task<(HttpStatusCode Status, JToken Body)> Send(this HttpClient client, string method, string url, object body = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), url);
            if (body != null)
            {
                request.Content = JsonContent.Create(body);
            }

            var response = await client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            // An empty body gives a null token, since JToken.Parse fails on empty text.
            return (response.StatusCode, text.Length == 0 ? null : JToken.Parse(text));
        }

        /// <summary>Sends the request, checks that it succeeds and gives the answer's data.</summary>
        public static async Task<JToken> Data(this HttpClient client, string method, string url, object body = null)
        {
            var (status, json) = await client.Send(method, url, body);
            // The failure message carries the method, url, status and body.
            Assert.True(status == HttpStatusCode.OK, $"{method} {url}: {status} {json}");
            return json["data"];
        }

        public static async Task<Guid> Id(this Task<JToken> data) => (Guid)(await data)["id"];

        /// <summary>
        /// Values are sorted so tests can compare them whatever order the server returns.
        /// </summary>
        public static IEnumerable<string> Values(this JToken list, string name) => list.Select(x => (string)x[name]).Order();
    }
}
