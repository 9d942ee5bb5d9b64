// Stand-in for the supervision server's GeoLocation and Tracking services.
using System.Text.Json.Nodes;

namespace Server;

public static partial class ServerHost
{
    /// <summary>A 1x1 PNG (format constant) served for every action image.</summary>
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

    /// <summary>The tags each user's phone last sent to Tracking (what the server knows of where its users are).</summary>
    public static IReadOnlyDictionary<string, JsonNode> Tracked { get; private set; }

    /// <summary>
    /// Serves the GeoLocation and Tracking routes from the shared state and publishes its tracking
    /// table as Tracked. A posted tag replaces any tag with the same physical ID or name. Tag
    /// registrations and action posts replace entries of the same name in their location.
    /// Performing an action either writes a variable or records a program event. Every action image
    /// request that carries an id gets the same fixed PNG.
    /// </summary>
    static void MapGeo(WebApplication app, State s)
    {
        Tracked = s.Track;
        const string g = "/GeoLocation/v2";
        app.MapGet(g + "/Configuration", () => J(s.GeoConf));
        app.MapGet(g + "/Tags", () => J(s.Tags));
        app.MapPost(g + "/Env", async (HttpContext c) => { var b = await Body(c); return J(s.Env(b?["tags"])); });
        app.MapGet(g + "/Actions/Images", (HttpContext c) => string.IsNullOrEmpty(Q(c, "id")) ? Results.NotFound() : Results.Bytes(Png, "image/png"));
        app.MapPost(g + "/Actions/Perform", async (HttpContext c) =>
        {
            var b = await Body(c);
            string loc = S(b?["locationFullName"]), name = S(b?["actionName"]);
            var act = s.Loc(loc)?["definedActions"]?.AsArray().FirstOrDefault(x => Eq(S(x?["name"]), name));
            if (act == null) return Err(9);
            // A SetVariableValue action writes its value to its variable; any other runs as a program.
            if (Eq(S(act["type"]), "SetVariableValue"))
                return s.Write(S(act["variables"]?[0]?["name"]), act["actionParameters"]?["value"], U(c)) is var r && r == 1 ? J(Res(1)) : Err(r);
            s.Events.Add(new Ev(DateTime.UtcNow, loc + "." + name, "UserActionSendProgram", 0, U(c), S(b["targetLocationName"])));
            return J(Res(1));
        });
        app.MapPost(g + "/Actions", async (HttpContext c) =>
        {
            var b = await Body(c);
            if (s.Loc(S(b?["locationFullName"]))?["definedActions"] is not JsonArray acts) return Err(9);
            foreach (var x in acts.Where(x => Eq(S(x?["name"]), S(b["name"]))).ToList()) acts.Remove(x);
            acts.Add(b);
            return J(Res(1));
        });
        app.MapPost(g + "/Tags", async (HttpContext c) =>
        {
            var b = await Body(c);
            if (b == null) return Err(9);
            var old = s.Tags.FirstOrDefault(t => Eq(S(t["physicalID"]), S(b["physicalID"])) || Eq(S(t["name"]), S(b["name"])));
            if (old != null) s.Tags[s.Tags.IndexOf(old)] = b; else s.Tags.Add(b);
            return J(Res(1));
        });
        app.MapPost(g + "/Tags/Register", async (HttpContext c) =>
        {
            var b = await Body(c);
            if (s.Loc(S(b?["locationFullName"])) is not { } l) return Err(9);
            if (l["locationTags"] is not JsonArray lts) l["locationTags"] = lts = new JsonArray();
            foreach (var x in lts.Where(x => Eq(S(x?["tagName"]), S(b["tagName"]))).ToList()) lts.Remove(x);
            lts.Add(b);
            return J(Res(1));
        });
        app.MapDelete(g + "/Tags/Detach", (HttpContext c) =>
        {
            var lts = s.Loc(Q(c, "locationFullName"))?["locationTags"]?.AsArray();
            var hit = lts?.Where(x => Eq(S(x?["tagName"]), Q(c, "tagName"))).ToList() ?? new();
            foreach (var x in hit) lts.Remove(x);
            return hit.Count > 0 ? J(Res(1)) : Err(9);
        });
        app.MapPut(g + "/Tags/Replace", (HttpContext c) =>
        {
            string tn = Q(c, "tagName");
            var hit = s.Tags.Where(t => Eq(S(t["physicalID"]), Q(c, "oldPID")) && (string.IsNullOrEmpty(tn) || Eq(S(t["name"]), tn))).ToList();
            foreach (var t in hit) t["physicalID"] = Q(c, "newPID");
            return hit.Count > 0 ? J(Res(1)) : Err(9);
        });

        const string t = "/Tracking/v2";
        app.MapPost(t + "/Env", async (HttpContext c) => { s.Track[U(c)] = (await Body(c))?["tags"]; return J(Res(1)); });
        app.MapPost(t + "/Env/Reset", (HttpContext c) => { s.Track.Remove(U(c)); return J(Res(1)); });
        app.MapGet(t + "/Tags", () => J(s.Tags));
        app.MapGet(t + "/Configuration", () => J(s.GeoConf));
    }
}
