// Stand-in for the vendor's service (REST API, routing service and devices), written for this
// project: a small server the porthole clients can use instead of the real service. Every answer
// is computed from data.json and the request; state changes (tokens, profile names, wormhole
// flags, reboots, registrations) live in memory until the server stops.
//
// Start, from the repository root:
//   dotnet run --project stubs/TelratoApi -- http://127.0.0.1:8765/
// The base URL is the first argument, else env TELRATO_API_URL, else http://127.0.0.1:8765/.
// Only loopback http addresses are accepted; a path in the base URL is served as a path base.
// Point the clients' TELRATO_API_URL at the same base URL. Data: data.json beside the program
// (copied there by the build), or the file named by env TELRATO_STUB_DATA. The fixed tokens of
// data.json (alice-token-0001, bob-token-0001, carol-token-0001) are valid from the start.
// REST routes are listed below; the routing service is ws://HOST:PORT/routing/?device=SERIAL
// (Routing.cs). Stop with Ctrl+C.
using System.Text.Json.Nodes;
using TelratoApi;

var baseUri = new Uri(args.FirstOrDefault(a => !a.StartsWith('-'))
    ?? Environment.GetEnvironmentVariable("TELRATO_API_URL") ?? "http://127.0.0.1:8765/");
if (baseUri.Scheme != Uri.UriSchemeHttp || !baseUri.IsLoopback)
{
    Console.Error.WriteLine($"Refusing {baseUri}: only loopback http addresses are served.");
    return 2;
}
var dataPath = Environment.GetEnvironmentVariable("TELRATO_STUB_DATA")
    ?? Path.Combine(AppContext.BaseDirectory, "data.json");
var store = Store.Load(dataPath);
var hub = new RouteHub(store);

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.UseUrls($"http://{baseUri.Authority}");
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var pathBase = baseUri.AbsolutePath.TrimEnd('/');
if (pathBase.Length > 0)
    app.UsePathBase(pathBase);
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.PathBase}{ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});
app.UseWebSockets();
app.UseRouting();

// Online probe of the clients: any GET of the base URL.
app.MapMethods("/", new[] { "GET", "HEAD" }, ctx => Handle(ctx, false, (_, _) => Results.Json(new
    { service = "Telrato API stand-in", accounts = store.Accounts.Count, time = DateTime.UtcNow })));

app.MapPost("/auth/", ctx => Handle(ctx, false, (_, body) =>
{
    var (email, password) = (Reply.Str(body["email"]), Reply.Str(body["password"]));
    if (string.IsNullOrEmpty(email)) return Reply.Error(400, "email", "This field is required.");
    if (string.IsNullOrEmpty(password)) return Reply.Error(400, "password", "This field is required.");
    var account = store.FindAccount(email);
    if (account == null) return Reply.Error(400, "email", "No account uses this email address.");
    if (account.Password == null || account.Password != password)
        return Reply.Error(400, "non_field_errors", "Unable to log in with provided credentials.");
    if (account.TwoFactorCode != null)
        return Results.Json(new Dictionary<string, string> { ["2fa"] = "authy" });
    return Results.Json(new { token = store.IssueToken(account) });
}));

app.MapPost("/verify-2fa-token/", ctx => Handle(ctx, false, (_, body) =>
{
    var account = store.FindAccount(Reply.Str(body["email"]));
    var code = Reply.Str(body["token"])?.Trim();
    if (account?.TwoFactorCode == null || code != account.TwoFactorCode)
        return Reply.Error(400, "non_field_errors", "Invalid token.");
    return Results.Json(new { token = store.IssueToken(account) });
}));

app.MapDelete("/auth/", ctx => Handle(ctx, true, (_, _) => Results.Json(new { ended = store.EndToken(ctx.Request) })));

app.MapGet("/profile/", ctx => Handle(ctx, true, (account, _) => Results.Json(Profile(account, BaseUrl(ctx)))));

app.MapPut("/profile/", ctx => Handle(ctx, true, (account, body) =>
{
    // Only the name is writable; the other profile fields are read-only and ignored.
    if (body.ContainsKey("name"))
    {
        var name = Reply.Str(body["name"]);
        if (name == null) return Reply.Error(400, "name", "Not a valid string.");
        if (name.Length > 150) return Reply.Error(400, "name", "Ensure this field has no more than 150 characters.");
        account.Name = name;
    }
    return Results.Json(Profile(account, BaseUrl(ctx)));
}));

app.MapPost("/register/", ctx => Handle(ctx, false, (_, body) =>
{
    var email = Reply.Str(body["email"])?.Trim();
    if (string.IsNullOrEmpty(email)) return Reply.Error(400, "email", "This field is required.");
    if (!email.Contains('@') || email.StartsWith('@') || email.EndsWith('@'))
        return Reply.Error(400, "email", "Enter a valid email address.");
    if (store.FindAccount(email) != null) return Reply.Error(400, "email", "A user with that email already exists.");
    store.Register(email);
    Console.WriteLine($"Registered {email}; a confirmation e-mail would go out now.");
    return Results.Json(new { }, statusCode: 201);
}));

app.MapPost("/reset-password/", ctx => Handle(ctx, false, (_, body) =>
{
    var email = Reply.Str(body["email"])?.Trim();
    if (string.IsNullOrEmpty(email)) return Reply.Error(400, "email", "This field is required.");
    if (store.FindAccount(email) == null) return Reply.Error(400, "email", "No account uses this email address.");
    Console.WriteLine($"Password reset requested for {email}; the e-mail would go out now.");
    return Results.Json(new { detail = "Password reset e-mail has been sent." });
}));

app.MapGet("/devices/", ctx => Handle(ctx, true, (account, _) =>
    Results.Json(account.Devices.Select(d => DeviceJson(d, BaseUrl(ctx))).ToList())));

app.MapGet("/devices/{serial}/", ctx => Handle(ctx, true, (account, _) =>
    WithDevice(ctx, account, d => Results.Json(DeviceJson(d, BaseUrl(ctx))))));

app.MapMethods("/devices/{serial}/", new[] { "PATCH" }, ctx => Handle(ctx, true, (account, body) =>
    WithDevice(ctx, account, d =>
    {
        if (body.ContainsKey("wormhole_enabled"))
        {
            if (body["wormhole_enabled"] is not JsonValue v || !v.TryGetValue(out bool enabled))
                return Reply.Error(400, "wormhole_enabled", "Must be a valid boolean.");
            d.WormholeEnabled = enabled;
        }
        return Results.Json(DeviceJson(d, BaseUrl(ctx)));
    })));

app.MapPost("/devices/{serial}/reboot/", ctx => Handle(ctx, true, (account, _) =>
    WithDevice(ctx, account, d =>
    {
        if (!d.IsOnline) return Reply.Error(400, "non_field_errors", "Device is offline.");
        d.RebootingUntil = DateTime.UtcNow.AddSeconds(5);
        hub.EndDevice(d.Serial, "Device is rebooting.");
        return Results.Json(new { });
    })));

app.MapPost("/devices/{serial}/ports/", ctx => Handle(ctx, true, (account, body) =>
    WithDevice(ctx, account, d => d.IsOnline
        ? hub.OpenRoute(ctx, account, d, body)
        : Reply.Error(400, "non_field_errors", "Device is offline."))));

app.MapGet("/releases/", ctx => Handle(ctx, false, (_, _) => Results.Json(store.Releases.Select(name =>
    new { name, zipball_url = $"{BaseUrl(ctx)}releases/{name}.zip", tarball_url = $"{BaseUrl(ctx)}releases/{name}.tar.gz" }).ToList())));

// Target of the profile's install_command: the stand-in has no device agent to install.
app.MapGet("/install/{token}/", ctx => Handle(ctx, false, (_, _) =>
{
    var account = store.Accounts.FirstOrDefault(a => a.InstallToken == (string)ctx.Request.RouteValues["token"]);
    if (account == null) return Reply.Error(404, "detail", "Not found.");
    return Results.Text($"#!/bin/sh\necho 'Install token of {account.Email} accepted; the stand-in has no device agent to install.'\nexit 1\n", "text/x-shellscript");
}));

app.Map("/routing/", hub.Serve);
app.MapFallback(ctx => Handle(ctx, false, (_, _) => Reply.Error(404, "detail", "Not found.")));

Console.WriteLine($"Stand-in API on {baseUri} with {store.Accounts.Count} accounts from {dataPath}");
try { app.Run(); }
catch (IOException e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
return 0;

// Authenticates when asked, reads the JSON body, then runs handler under the store lock.
async Task Handle(HttpContext ctx, bool needsToken, Func<Account, JsonObject, IResult> handler)
{
    var account = store.Authenticate(ctx.Request);
    var text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
    JsonObject body = null;
    try { body = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject; }
    catch (System.Text.Json.JsonException) { }

    IResult result;
    if (needsToken && account == null) result = Reply.Error(401, "detail", "Invalid token.");
    else if (body == null) result = Reply.Error(400, "non_field_errors", "The body is not a JSON object.");
    else lock (store.Sync) result = handler(account, body);
    await result.ExecuteAsync(ctx);
}

static IResult WithDevice(HttpContext ctx, Account account, Func<Device, IResult> handler)
{
    var device = Store.FindDevice(account, (string)ctx.Request.RouteValues["serial"]);
    return device == null ? Reply.Error(404, "detail", "Not found.") : handler(device);
}

static string BaseUrl(HttpContext ctx) => $"{ctx.Request.Scheme}://{ctx.Request.Host}{ctx.Request.PathBase}/";

static object Profile(Account a, string baseUrl) => new
{
    email = a.Email, name = a.Name, email_verified = a.EmailVerified, has_usable_password = a.Password != null,
    install_command = $"curl -sSL {baseUrl}install/{a.InstallToken}/ | sudo sh", install_token = a.InstallToken,
    device_limit = a.DeviceLimit, port_forwarding_ports = a.PortForwardingPorts,
};

static object DeviceJson(Device d, string baseUrl)
{
    var url = $"{baseUrl}devices/{Uri.EscapeDataString(d.Serial)}/";
    return new
    {
        serial = d.Serial, name = d.Name, description = d.Description, agent_version = d.AgentVersion,
        machine_type_display = d.MachineTypeDisplay, online = d.IsOnline, disk_capacity = d.DiskCapacity,
        url, ports_url = url + "ports/", reboot_url = url + "reboot/", wormhole_enabled = d.WormholeEnabled,
    };
}

/// <summary>Error bodies and request values in the service's shape.</summary>
static class Reply
{
    /// <summary>An error body maps a field name to a list of messages.</summary>
    public static IResult Error(int status, string field, string message) =>
        Results.Json(new Dictionary<string, string[]> { [field] = new[] { message } }, statusCode: status);

    /// <summary>A JSON string as is, a number or boolean as its JSON text, anything else null.</summary>
    public static string Str(JsonNode node) => node is JsonValue v
        ? (v.TryGetValue(out string s) ? s : v.ToJsonString())
        : null;
}
