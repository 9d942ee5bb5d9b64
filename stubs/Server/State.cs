// Stand-in for the supervision server's data: in-memory state seeded from data.json, and the rules that change it.
using System.Globalization;
using System.Text.Json.Nodes;
using static Server.ServerHost;

namespace Server;

public class Var
{
    public string Name, Type, Domain, Nature;
    public object Value;                       // bool (Bit, Alarm), double (Register), string (Text)
    public bool ReadOnly, Active, Acked, Masked, Taken;
    public int Level;
    public JsonObject Props;                   // property name -> value, as in data.json
    public DateTime Time;
    public long Ver;                           // bumped on every change; subscriptions compare it
}

/// <summary>One recorded change. Code null = a trend sample only (not a log event).</summary>
public record Ev(DateTime T, string Var, string Code, int Level, string User, object Value);

public record User(string Name, string Password, string Display);

public class Msg { public JsonObject M; public byte[] Data; public DateTime Date; public string Chat, Sender; }

public class MSub { public string Id, User, Token; public DateTime Last; }

public class RSub { public string[] Names; public List<string> Props; public Dictionary<int, long> Sent = new(); }

public class ASub { public JsonNode F; public Dictionary<string, long> Sent = new(StringComparer.OrdinalIgnoreCase); }

public class State
{
    public string Origin;
    public readonly List<Var> Vars = new();
    public readonly List<Ev> Events = new();
    public readonly List<User> Users = new();
    /// <summary>Access token → user, refresh token → user, access token → the refresh token of its session.</summary>
    public readonly Dictionary<string, string> Tokens = new(), Refresh = new(), Sessions = new();
    public readonly Dictionary<string, RSub> RSubs = new();
    public readonly Dictionary<string, ASub> ASubs = new();
    public readonly Dictionary<string, JsonNode> LSubs = new(), TSubs = new(), Track = new();
    public readonly JsonNode VarConf, AlarmConf, GeoConf;
    public readonly JsonArray LogLists, Tags, Locations;
    public readonly List<JsonObject> Chats = new();
    public readonly List<Msg> Msgs = new();
    public readonly List<MSub> MSubs = new();
    public readonly Dictionary<(string, string), DateTime> Cleared = new();

    public State(string file)
    {
        var d = JsonNode.Parse(File.ReadAllText(file), CI);
        var now = DateTime.UtcNow;
        foreach (var o in d["variables"].AsArray())
        {
            var v = new Var
            {
                Name = S(o["name"]), Type = Name(S(o["type"]), VTypes), ReadOnly = (bool?)o["readOnly"] ?? false, Level = I(o["level"]),
                Active = (bool?)o["active"] ?? false, Acked = (bool?)o["acked"] ?? false, Masked = (bool?)o["masked"] ?? false,
                Taken = (bool?)o["taken"] ?? false, Domain = S(o["domain"]), Nature = S(o["nature"]),
                Props = o["props"] as JsonObject ?? new JsonObject(), Time = now
            };
            v.Value = v.Type switch { "Bit" => (bool?)o["value"] ?? false, "Register" => D(o["value"]), "Alarm" => v.Active, _ => S(o["value"]) ?? "" };
            Vars.Add(v);
        }
        foreach (var h in d["history"]?.AsArray() ?? new JsonArray())
            if (Find(S(h["var"])) is { } v)
            {
                object val = h["value"] == null ? (v.Type == "Alarm" ? !S(h["code"]).Contains("Off") : null) : v.Type == "Register" ? D(h["value"]) : v.Type == "Bit" ? (bool)h["value"] : S(h["value"]);
                Events.Add(new Ev(now.AddMinutes(-D(h["ago"])), v.Name, S(h["code"]), v.Level, S(h["user"]), val));
            }
        Events.Sort((a, b) => a.T.CompareTo(b.T));
        foreach (var u in d["users"].AsArray()) Users.Add(new User(S(u["name"]), S(u["password"]), S(u["displayName"])));
        VarConf = d["variableConfiguration"]; AlarmConf = d["alarmLists"]; GeoConf = d["geoConfiguration"];
        LogLists = d["logLists"].AsArray(); Tags = d["tags"].AsArray(); Locations = d["locations"].AsArray();
        foreach (var c in d["chats"].AsArray()) Chats.Add(c.AsObject());
        foreach (var m in d["messages"]?.AsArray() ?? new JsonArray())
        {
            var date = now.AddMinutes(-D(m["ago"]));
            var j = m.DeepClone().AsObject();
            j.Remove("ago"); j["messageID"] = Guid.NewGuid().ToString(); j["dateOffset"] = new DateTimeOffset(date);
            Msgs.Add(new Msg { M = j, Date = date, Chat = S(m["chatID"]), Sender = S(m["sender"]) });
        }
    }

    public Var Find(string n) => Vars.Find(v => Eq(v.Name, n));

    // ---- variables and alarms ----
    public static string ACode(Var v) => v.Masked ? "AlarmUserMasked" : v.Taken && v.Active ? "AlarmTakenIntoAccount"
        : v.Active ? (v.Acked ? "AlarmOnAck" : "AlarmOnNotAck") : (v.Acked ? "AlarmOffAck" : "AlarmOffNotAck");

    public string Fmt(Var v) => v.Value switch
    {
        bool b when v.Type == "Bit" => S(v.Props[b ? "State1AssocLabel" : "State0AssocLabel"]) ?? S(b),
        bool when v.Type == "Alarm" => S(v.Props["AssocLabel"]) ?? ACode(v),
        double x => (x.ToString(S(v.Props["Format"]) ?? "G", Inv) + " " + S(v.Props["Unit"])).Trim(),
        _ => S(v.Value)
    };

    /// <summary>A property by name: computed ones first, then the variable's props from data.json.</summary>
    public object Prop(Var v, string p) => p switch
    {
        "VariableName" => v.Name,
        "Value" => v.Value,
        "FormattedValue" => Fmt(v),
        "VariableType" => v.Type,
        "Maintenance" => v.Taken ? "1" : S(v.Props["Maintenance"]) ?? "0",
        "AlarmActiveCategory" when v.Type == "Alarm" => ACode(v),
        "AlarmLevel" => v.Level,
        _ => v.Props[p]
    };

    public void Changed(Var v, string code, string user)
    {
        v.Time = DateTime.UtcNow; v.Ver++;
        if (v.Type == "Alarm") v.Value = v.Active;
        Events.Add(new Ev(v.Time, v.Name, code, v.Level, user, v.Value));
    }

    /// <summary>Writes one value; returns the ResultCode number.</summary>
    public int Write(string n, JsonNode x, string user)
    {
        var v = Find(n);
        if (v == null) return 8;
        if (v.ReadOnly) return 4;
        var t = S(x);
        object nv;
        if (v.Type is "Bit" or "Alarm")
        {
            if (t == "1" || Eq(t, "true")) nv = true; else if (t == "0" || Eq(t, "false")) nv = false; else return 9;
        }
        else if (v.Type == "Register") { if (!double.TryParse(t, NumberStyles.Float, Inv, out var r)) return 9; nv = r; }
        else if (v.Type == "Text") nv = t ?? "";
        else return 9;
        if (v.Type == "Alarm")
        {
            if (v.Active != (bool)nv) { v.Active = (bool)nv; v.Acked = false; Changed(v, ACode(v), user); }
            return 1;
        }
        v.Value = nv;
        Changed(v, v.Type == "Bit" ? ((bool)nv ? "BitChangeTo1" : "BitChangeTo0") : "UserActionSendCommand", user);
        return 1;
    }

    /// <summary>Ack, Mask, Unmask, SetTakenIntoAccount, ResetTakenIntoAccount on one alarm; returns the ResultCode number.</summary>
    public int Act(string n, string act, string user)
    {
        var v = Find(n);
        if (v?.Type != "Alarm") return 8;
        var before = (v.Acked, v.Masked, v.Taken);
        switch (act)
        {
            case "Ack": v.Acked = true; break;
            case "Mask": v.Masked = true; break;
            case "Unmask": v.Masked = false; break;
            case "SetTakenIntoAccount": v.Taken = true; break;
            default: v.Taken = false; break;
        }
        if (before != (v.Acked, v.Masked, v.Taken))
        {
            Changed(v, ACode(v), user);
            if (act is "Ack" or "Mask" or "Unmask")
                Events.Add(new Ev(v.Time, v.Name, act == "Ack" ? "UserActionAlarmAcknowledgement" : "UserActionAlarmMaskUnmask", v.Level, user, v.Value));
        }
        return 1;
    }

    /// <summary>The filter shared by alarm lists and logs: levels, event codes, domain/nature filters.</summary>
    public static bool Pass(int min, int max, List<string> codes, List<string> flt, string code, int level, Var v) =>
        level >= min && (max <= 0 || level <= max) && (codes.Count == 0 || codes.Contains(code))
        && (flt.Count == 0 || flt.Contains(v?.Domain) || flt.Contains(v?.Nature));

    public static List<string> Filters(JsonNode f) =>
        L(f?["filters"]).Append(S(f?["domain"])).Append(S(f?["nature"])).Where(x => !string.IsNullOrEmpty(x)).ToList();

    public object AJ(Var v, List<string> props, bool removed)
    {
        if (props == null || props.Count == 0) props = new() { "VariableName", "Description", "AssocLabel" };
        var p = props.Select(x => S(Prop(v, x)) ?? "").ToArray();
        return new
        {
            id = v.Name + ":" + v.Ver, timestamp = v.Time, eventValue = (long)v.Level, eventCode = ACode(v), removedFromList = removed,
            properties = p, propertiesString = string.Join("|", p), unread = !v.Acked, sourceId = (string)null
        };
    }

    // ---- geolocation ----
    public static string FullName(JsonNode l) => string.IsNullOrEmpty(S(l["parentName"])) ? S(l["name"]) : S(l["parentName"]) + "." + S(l["name"]);
    public JsonNode Loc(string n) => Locations.FirstOrDefault(l => Eq(FullName(l), n));

    /// <summary>Locations one of whose tags is among the tags sent (by name or physical id, within maxDistance), best score first.
    /// The score is the nearest such tag's distance: the client shows the lowest score first.</summary>
    public List<JsonNode> Env(JsonNode sent)
    {
        var r = new List<JsonNode>();
        foreach (var l in Locations)
        {
            double? score = null;
            foreach (var lt in l["locationTags"]?.AsArray() ?? new JsonArray())
                foreach (var t in sent as JsonArray ?? new JsonArray())
                {
                    string tn = S(lt["tagName"]), pid = S(t?["physicalID"]);
                    var hit = Eq(tn, S(t?["name"])) || Eq(tn, pid) || Tags.Any(k => Eq(S(k["name"]), tn) && Eq(S(k["physicalID"]), pid));
                    double dist = D(t?["distance"]), md = D(lt["maxDistance"]);
                    if (hit && !(md > 0 && dist > md)) score = Math.Min(score ?? double.MaxValue, Math.Max(0, dist));
                }
            if (score == null) continue;
            var o = l.DeepClone();
            o["score"] = score;
            r.Add(o);
        }
        return r.OrderBy(o => D(o["score"])).ToList();
    }

    // ---- messaging ----
    public JsonObject Chat(string id) => Chats.FirstOrDefault(c => Eq(S(c["chatId"]), id));

    /// <summary>The user's access level in the chat, -1 when not a member.</summary>
    public int Access(JsonNode chat, string user) =>
        chat?["chatAccess"]?.AsArray().FirstOrDefault(a => Eq(S(a?["userId"]), user)) is { } a ? I(a["access"]) : -1;

    public IEnumerable<Msg> Visible(string chatId, string user) =>
        Msgs.Where(m => Eq(m.Chat, chatId) && m.Date > Cleared.GetValueOrDefault((user.ToLowerInvariant(), chatId.ToLowerInvariant())));

    public JsonNode ChatView(JsonObject c, string user)
    {
        var o = c.DeepClone();
        o["userAccessLevel"] = Access(c, user);
        o["lastMessage"] = Visible(S(c["chatId"]), user).MaxBy(m => m.Date)?.M.DeepClone();
        return o;
    }

    /// <summary>Stores a message (server date assigned); returns the ResultCode number.</summary>
    public int Send(JsonObject j, byte[] data, string user)
    {
        var ch = Chat(S(j?["chatID"]));
        if (ch == null) return 9;
        var a = Access(ch, user);
        if (a < 0 || (a & 1) == 0) return 4;
        var id = S(j["messageID"]);
        if (!Guid.TryParse(id, out _)) j["messageID"] = id = Guid.NewGuid().ToString();
        var now = DateTime.UtcNow;
        j["dateOffset"] = new DateTimeOffset(now);
        if (string.IsNullOrEmpty(S(j["sender"]))) j["sender"] = user;
        if (data != null) j["totalBytes"] = data.Length;
        Msgs.RemoveAll(m => Eq(S(m.M["messageID"]), id));
        Msgs.Add(new Msg { M = j, Data = data, Date = now, Chat = S(ch["chatId"]), Sender = user });
        return 1;
    }
}
