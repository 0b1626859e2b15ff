// Stand-in for the vendor's service (REST API, routing service and devices), written for this
// project. The accounts, their devices and the releases come from data.json and live in memory
// with the tokens; nothing is written back to the file. Callers hold Sync while they read or
// change accounts and devices.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TelratoApi;

public sealed class Device
{
    public string Serial { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string AgentVersion { get; set; }
    public string MachineTypeDisplay { get; set; }
    public bool Online { get; set; }
    public double DiskCapacity { get; set; }
    public bool WormholeEnabled { get; set; }

    /// <summary>A rebooted device stays offline until this time (UTC).</summary>
    [JsonIgnore] public DateTime RebootingUntil { get; set; }

    [JsonIgnore] public bool IsOnline => Online && DateTime.UtcNow >= RebootingUntil;
}

public sealed class Account
{
    public string Email { get; set; }
    /// <summary>Null for an account that registered and has not set a password yet.</summary>
    public string Password { get; set; }
    public string Name { get; set; } = "";
    /// <summary>Null when the account logs in without the two-factor step.</summary>
    public string TwoFactorCode { get; set; }
    public bool EmailVerified { get; set; } = true;
    public int DeviceLimit { get; set; } = 5;
    public string InstallToken { get; set; }
    public List<long> PortForwardingPorts { get; set; } = new();
    /// <summary>Fixed tokens that are valid from the start, for scripted tests.</summary>
    public List<string> Tokens { get; set; } = new();
    public List<Device> Devices { get; set; } = new();
}

public sealed class StubData
{
    public List<Account> Accounts { get; set; } = new();
    public List<string> Releases { get; set; } = new();
}

public sealed class Store
{
    static readonly JsonSerializerOptions FileOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    public readonly object Sync = new();
    readonly StubData data;
    readonly ConcurrentDictionary<string, Account> tokens = new();

    Store(StubData data)
    {
        this.data = data;
        foreach (var account in data.Accounts)
        {
            account.InstallToken ??= NewSecret(16);
            foreach (var token in account.Tokens)
                tokens[token] = account;
        }
    }

    public static Store Load(string path) =>
        new(JsonSerializer.Deserialize<StubData>(File.ReadAllText(path), FileOptions));

    public IReadOnlyList<Account> Accounts => data.Accounts;
    public IReadOnlyList<string> Releases => data.Releases;

    public static string NewSecret(int bytes) => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(bytes));

    public Account FindAccount(string email) =>
        data.Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

    public Account Register(string email)
    {
        var account = new Account { Email = email, EmailVerified = false, InstallToken = NewSecret(16) };
        data.Accounts.Add(account);
        return account;
    }

    public static Device FindDevice(Account account, string serial) =>
        account?.Devices.FirstOrDefault(d => string.Equals(d.Serial, serial, StringComparison.OrdinalIgnoreCase));

    public string IssueToken(Account account)
    {
        var token = NewSecret(20);
        tokens[token] = account;
        return token;
    }

    /// <summary>The account of the request's "Authorization: Token &lt;token&gt;" header, or null.</summary>
    public Account Authenticate(HttpRequest request)
    {
        var token = TokenOf(request);
        return token != null && tokens.TryGetValue(token, out var account) ? account : null;
    }

    /// <summary>Ends the request's token, fixed or issued; later requests with it get 401.</summary>
    public bool EndToken(HttpRequest request)
    {
        var token = TokenOf(request);
        return token != null && tokens.TryRemove(token, out _);
    }

    static string TokenOf(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString().Trim();
        return header.StartsWith("Token ", StringComparison.OrdinalIgnoreCase) ? header[6..].Trim() : null;
    }
}
