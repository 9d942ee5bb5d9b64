// Stand-in for the supervision server's web services: host, shared helpers, registry, OAuth, Status pings, graphics.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server;

public static partial class ServerHost
{
    /// <summary>VariableProperty numbers (ElvaTo.Core.Const.VariableProperty): the position here is the number.</summary>
    public static readonly string[] VProps = { "VariableName", "Description", "Value", "FormattedValue", "Unit", "Format", "AssocLabel",
        "Anim0AssocLabel", "Anim1AssocLabel", "Cmd0AssocLabel", "Cmd1AssocLabel", "State0AssocLabel", "State1AssocLabel", "Maintenance",
        "VariableType", "MinValue", "MaxValue", "MinControlValue", "MaxControlValue", "AlarmActiveCategory" };
    /// <summary>VariableTypes numbers as the client sends them in browse (type[]=1..5).</summary>
    public static readonly string[] VTypes = { "Any", "Bit", "Register", "Text", "Alarm", "Branch" };
    /// <summary>AlarmSupportedEventCode in declaration order.</summary>
    public static readonly string[] ACodes = { "AlarmOnNotAck", "AlarmOffNotAck", "AlarmOnAck", "AlarmOffAck", "AlarmUnavailable",
        "AlarmNotAccessible", "AlarmInhibited", "AlarmProgramMasked", "AlarmVariableMasked", "AlarmUserMasked", "AlarmExpressionMasked",
        "AlarmTakenIntoAccount", "AlarmOn", "AlarmOff" };
    /// <summary>ResultCode in declaration order.</summary>
    static readonly string[] Codes = { "E_Fail", "S_Ok", "E_UnknownUser", "E_TooManyUsers", "E_AccessDenied", "E_InsufficientRights",
        "E_InvalidSessionId", "E_InvalidId", "E_UnknownVariable", "E_WrongParameter", "E_IncompleteOperation", "E_MaxExceeded",
        "E_SvNotAccessible", "E_MobilityServerNotAccessible", "E_PasswordExpired", "E_VirtualDirectoryNotConfigured", "E_LicenseError" };
    static readonly string[] Services = { "GeoLocation", "Tracking", "Messaging", "GraphicalData", "HistoricalData", "OAuth", "RealtimeAlarm", "RealtimeData" };
    internal static readonly JsonNodeOptions CI = new() { PropertyNameCaseInsensitive = true };
    static readonly JsonSerializerOptions Jo = new(JsonSerializerDefaults.Web);
    internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Starts the server on 127.0.0.1:port (0 = any free port) with state seeded from dataFile (default: data.json beside the program).</summary>
    public static async Task<(WebApplication app, int port)> StartAsync(int port = 0, string dataFile = null)
    {
        var b = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        b.Logging.ClearProviders();
        var cert = MakeCert();
        b.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(cert)));
        var app = b.Build();
        var s = new State(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
        var gate = new SemaphoreSlim(1);
        app.Use(async (c, next) =>
        {
            var p = c.Request.Path.Value ?? "";
            if (!(p == "/" || p.StartsWith("/Registry", StringComparison.OrdinalIgnoreCase) || p.Equals("/OAuth/token", StringComparison.OrdinalIgnoreCase)))
            {
                var h = c.Request.Headers.Authorization.ToString();
                string user = null;
                lock (s.Tokens) if (h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) s.Tokens.TryGetValue(h[7..].Trim(), out user);
                if (user == null) { c.Response.StatusCode = 401; return; }
                c.Items["u"] = user;
            }
            await gate.WaitAsync();
            try { await next(); } finally { gate.Release(); }
        });
        MapCore(app, s); MapRealTime(app, s); MapHistory(app, s); MapGeo(app, s); MapMessaging(app, s);
        await app.StartAsync();
        var bound = new Uri(app.Urls.First()).Port;
        s.Origin = "https://127.0.0.1:" + bound;
        return (app, bound);
    }

    static X509Certificate2 MakeCert()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var req = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback); san.AddDnsName("localhost");
        req.CertificateExtensions.Add(san.Build());
        using var c = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(c.Export(X509ContentType.Pfx), null);
    }

    // ---- helpers ----
    internal static object RC(int n) => new { value = n, label = Codes[n] };
    internal static object Res(int n, string d = null) => new { code = RC(n), description = d ?? Codes[n] };
    internal static IResult J(object o, int status = 200) => Results.Json(o, Jo, statusCode: status);
    internal static IResult Err(int n) => J(new { code = RC(n) });
    internal static string U(HttpContext c) => (string)c.Items["u"];
    internal static string Q(HttpContext c, string k) => c.Request.Query[k].FirstOrDefault();
    internal static string Id(HttpContext c) => c.Request.RouteValues["id"] as string ?? Q(c, "id") ?? "";
    internal static string NewId() => Guid.NewGuid().ToString("N");
    internal static bool Eq(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    internal static async Task<JsonNode> Body(HttpContext c)
    {
        var t = await new StreamReader(c.Request.Body).ReadToEndAsync();
        try { return JsonNode.Parse(t, CI); } catch { return null; }
    }

    /// <summary>Text of a value: bools as 1/0, numbers invariant, JSON strings unquoted.</summary>
    internal static string S(object o) => o switch
    {
        null => null,
        string x => x,
        bool x => x ? "1" : "0",
        double x => x.ToString(Inv),
        JsonValue v when v.GetValueKind() == JsonValueKind.String => v.GetValue<string>(),
        JsonNode n => n.ToJsonString(),
        _ => Convert.ToString(o, Inv)
    };
    internal static int I(JsonNode n) => double.TryParse(S(n), NumberStyles.Float, Inv, out var d) ? (int)d : 0;
    internal static double D(JsonNode n) => double.TryParse(S(n), NumberStyles.Float, Inv, out var d) ? d : 0;
    internal static List<string> L(JsonNode n) => n is JsonArray a ? a.Select(x => S(x)).ToList() : new();
    /// <summary>Enum index from a number or a name (any case); -1 if neither.</summary>
    internal static int Idx(string x, string[] names) =>
        int.TryParse(x, out var i) ? (i >= 0 && i < names.Length ? i : -1) : Array.FindIndex(names, n => Eq(n, x));
    internal static string Name(string x, string[] names) => Idx(x, names) is var i and >= 0 ? names[i] : x;
    internal static DateTime T(string x, DateTime d) =>
        DateTime.TryParse(x, Inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var t) ? t : d;

    static void MapCore(WebApplication app, State s)
    {
        app.MapGet("/", () => "Supervision server stand-in");
        app.MapGet("/Registry", (HttpContext c) =>
        {
            var names = Services.ToList();
            try { if (Q(c, "services") is string q) names = JsonNode.Parse(q, CI).AsArray().Select(x => Name(S(x?["name"]), Services)).Where(Services.Contains).ToList(); }
            catch { return Results.BadRequest(); }
            // GeoLocation is at 2.0.1: the client reads it as a 2.0 service, and its tag-commissioning calls need more than 2.0.0.
            return J(names.Select(n => new { name = n, endpoints = new[] { new { url = s.Origin, version = n == "GeoLocation" ? "2.0.1" : "2.0", area = "Public" } } }));
        });
        app.MapPost("/OAuth/token", async (HttpContext c) =>
        {
            var f = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
            string user = null, grant = f?["grant_type"].ToString(), refresh = null;
            lock (s.Tokens)
            {
                if (grant == "password" && s.Users.FirstOrDefault(x => Eq(x.Name, f["username"])) is { } u && u.Password == f["password"]) user = u.Name;
                if (grant == "refresh_token" && s.Refresh.TryGetValue(refresh = f["refresh_token"], out var r)) user = r;
                if (user == null) return J(new { error = "invalid_grant", error_description = "The user name, password or refresh token is incorrect." }, 400);
                var access = NewId() + NewId();
                s.Tokens[access] = user;
                if (grant == "password") s.Refresh[refresh = NewId() + NewId()] = user;
                s.Sessions[access] = refresh;
                // The reply gives expires_in as 3600 seconds, but this stub never expires a token:
                // it stays valid until logout. Under OAuth 2, an access token stops being valid
                // once that lifetime has passed.
                return J(new { access_token = access, token_type = "bearer", expires_in = 3600, refresh_token = refresh });
            }
        });
        app.MapPost("/OAuth/Account/Logout", (HttpContext c) =>
        {
            // The whole session ends: its refresh token and every access token given with it.
            lock (s.Tokens)
            {
                var refresh = s.Sessions[c.Request.Headers.Authorization.ToString()[7..].Trim()];
                s.Refresh.Remove(refresh);
                foreach (var access in s.Sessions.Where(x => x.Value == refresh).Select(x => x.Key).ToList()) { s.Tokens.Remove(access); s.Sessions.Remove(access); }
            }
            return Results.Text("Logged out " + U(c));
        });
        foreach (var n in new[] { "RealTimeData", "RealTimeAlarm", "HistoricalData", "GraphicalData" })
            app.MapGet($"/{n}/v2/Status", () => J(Res(1, n + " running")));
        foreach (var n in new[] { "GeoLocation", "Tracking", "Messaging" })
            app.MapGet($"/{n}/v2/Status", () => J(new { code = RC(1) }));

        // Graphics: plain HTML naming what was asked, with the current values below the branch asked.
        IResult Html(string title, string branch, string style = "") => Results.Content(
            $"<html><body{style}><h1>{WebUtility.HtmlEncode(title)}</h1><p>Branch: {WebUtility.HtmlEncode(branch)}</p><ul>" +
            string.Concat(s.Vars.Where(v => string.IsNullOrEmpty(branch) || v.Name.StartsWith(branch.Replace('/', '.') + ".", StringComparison.OrdinalIgnoreCase))
                .Select(v => $"<li>{WebUtility.HtmlEncode(v.Name)} = {WebUtility.HtmlEncode(s.Fmt(v))}</li>")) + "</ul></body></html>", "text/html");
        const string g = "/GraphicalData";
        app.MapGet(g + "/Main/Index", () => Html("Main", ""));
        app.MapGet(g + "/Mimic", (HttpContext c) => Html("Mimic " + Q(c, "name"), Q(c, "branch")));
        app.MapGet(g + "/Branches", (HttpContext c) => Html("Branch " + Q(c, "name"), Q(c, "name")));
        app.MapGet(g + "/Symbol", (HttpContext c) => Html("Symbol " + Q(c, "name"), Q(c, "branch"),
            uint.TryParse(Q(c, "windowBackgroundColor"), out var bg) ? $" style=\"background:#{bg & 0xFFFFFF:X6}\"" : ""));
    }
}
