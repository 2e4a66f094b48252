// Stands in for the cloud measurement service that the programs sign in to and download from:
// a token endpoint (password grant), the GraphQL API and the update site (no newer version), answering from a folder of data files.
// Start: dotnet run --project stubs/NoiseStudioCloud -- <port> <data folder>  (binds 127.0.0.1 only)
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using Newtonsoft.Json.Linq;

namespace NoiseStudioCloud;

public static class Program
{
    public static void Main(string[] args) => Build(int.Parse(args[0]), args[1]).Run();

    public static WebApplication Build(int port, string dataFolder)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton(new CloudData(dataFolder));
        builder.Services.AddGraphQLServer().AddQueryType<Query>().AddMutationType<Mutation>().DisableIntrospection(false);
        var app = builder.Build();
        var tokens = new ConcurrentDictionary<string, bool>();

        // Password grant: the users are in users.json of the data folder.
        app.MapPost("/token", (HttpRequest request, CloudData data) =>
        {
            var form = request.Form;
            var user = data.Users.FirstOrDefault(u => (string)u["username"] == form["username"] && (string)u["password"] == form["password"]);
            if (form["grant_type"] != "password" || user == null)
                return Results.BadRequest(new { error = "invalid_grant" });
            var payload = new JwtPayload { { "sub", (string)user["username"] }, { "displayName", (string)user["displayName"] } };
            string token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(new JwtHeader(), payload)) + Guid.NewGuid().ToString("N");
            tokens[token] = true;
            return Results.Json(new { access_token = token, token_type = "bearer", expires_in = "3600" });
        });
        app.MapPost("/license", LicenseServer.Answer);
        // The update site: no version newer than the one asked about.
        app.MapGet("/Update/Upgrade/versioni.php", () => Results.Json(new { versioni = Array.Empty<object>() }));
        // The GraphQL API answers only the tokens given above.
        app.Use(async (context, next) =>
        {
            string bearer = context.Request.Headers.Authorization.ToString();
            if (context.Request.Path.StartsWithSegments("/graphql") && !(bearer.StartsWith("Bearer ") && tokens.ContainsKey(bearer.Substring(7))))
                context.Response.StatusCode = 401;
            else
                await next();
        });
        app.MapGraphQL();
        return app;
    }
}
