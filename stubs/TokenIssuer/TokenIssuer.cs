// Stand-in for the identity server that signs users in; it is not part of the Security service.
// It prints an HS256 token signed with Jwt:Key of src/appsettings.json, as that server would issue it:
//   dotnet run --project stubs/TokenIssuer -- USER_ID APPLICATION_ID CODE...
namespace Security.Stubs
{
    using System.Security.Claims;
    using System.Text;
    using System.Text.Json;
    using Microsoft.IdentityModel.JsonWebTokens;
    using Microsoft.IdentityModel.Tokens;

    public static class TokenIssuer
    {
        public static string Issue(string key, Guid userId, Guid applicationId, params int[] codes)
        {
            var claims = new List<Claim> { new("userId", userId.ToString()), new("applicationId", applicationId.ToString()) };
            claims.AddRange(codes.Select(code => new Claim("permission", code.ToString())));
            return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                Expires = DateTime.UtcNow.AddHours(8),
                SigningCredentials = new SigningCredentials(
                    new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256)
            });
        }

        public static void Main(string[] args)
        {
            var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
            var key = settings.RootElement.GetProperty("Jwt").GetProperty("Key").GetString();
            Console.WriteLine(Issue(key, Guid.Parse(args[0]), Guid.Parse(args[1]), args.Skip(2).Select(int.Parse).ToArray()));
        }
    }
}
