// Stand-in for the supervision server's RealTimeData and RealTimeAlarm services.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Server;

public static partial class ServerHost
{
    const int PageSize = 3;

    /// <summary>A number as a decimal JSON number (20.0, not 20): the client takes register values and limits only as doubles.</summary>
    static object Dec(object o)
    {
        if (o is JsonValue j && j.GetValueKind() == JsonValueKind.Number) o = j.GetValue<double>();
        return o is double x ? JsonNode.Parse(x % 1 == 0 ? x.ToString("0.0", Inv) : x.ToString("R", Inv)) : o;
    }

    static object VV(State s, Var v, List<int> props)
    {
        var p = new object[VProps.Length];
        foreach (var i in props) if (i >= 0) p[i] = Dec(s.Prop(v, VProps[i]));
        return new
        {
            result = Res(1), timestamp = v.Time, quality = "Good", isReadOnly = v.ReadOnly, qualityValue = 192,
            alarm = v.Type == "Alarm" ? s.AJ(v, null, false) : null, value = Dec(v.Value), properties = p
        };
    }

    static object PV(State s, Var v, List<string> props) => new
    {
        result = Res(1), timestamp = v.Time, quality = "Good", isReadOnly = v.ReadOnly, qualityValue = 192,
        alarm = v.Type == "Alarm" ? s.AJ(v, null, false) : null, value = S(v.Value),
        properties = props.Select(p => S(s.Prop(v, p)) ?? "").ToArray()
    };

    static void MapRealTime(WebApplication app, State s)
    {
        const string d = "/RealTimeData/v2";
        app.MapGet(d + "/Values", (HttpContext c) =>
        {
            var props = c.Request.Query["Properties"].Select(p => Idx(p, VProps)).ToList();
            // An unknown variable fails the read: one E_UnknownVariable result per unknown name.
            var unknown = c.Request.Query["Variables"].Where(n => s.Find(n) == null).ToList();
            if (unknown.Count > 0) return J(unknown.Select(n => Res(8, n)));
            var r = new Dictionary<string, object>();
            foreach (var n in c.Request.Query["Variables"]) r[n] = VV(s, s.Find(n), props);
            return J(r);
        });
        app.MapPost(d + "/Values", async (HttpContext c) =>
        {
            var b = await Body(c);
            var vals = b?["values"] as JsonArray;
            return J(L(b?["variables"]).Select((n, i) => Res(s.Write(n, i < vals?.Count ? vals[i] : null, U(c)))).ToArray());
        });
        app.MapGet(d + "/Variables/{**branch}", (HttpContext c) =>
        {
            var parts = (c.Request.RouteValues["branch"] as string ?? "").Split('/', '.', StringSplitOptions.RemoveEmptyEntries);
            var types = c.Request.Query["type[]"].Select(t => Name(t, VTypes)).ToList();
            var items = new List<(string name, string type, Var v)>();
            foreach (var v in s.Vars)
            {
                var p = v.Name.Split('.');
                if (p.Length <= parts.Length || !parts.SequenceEqual(p.Take(parts.Length), StringComparer.OrdinalIgnoreCase)) continue;
                if (p.Length == parts.Length + 1) items.Add((p[^1], v.Type, v));
                else if (!items.Any(x => x.v == null && x.name == p[parts.Length])) items.Add((p[parts.Length], "Branch", null));
            }
            items = items.Where(x => types.Count == 0 || types.Contains(x.type)).ToList();
            // The continuation point is "<offset>#<last name>"; the client sends it back as the iterator's variableName.
            var off = int.TryParse(Q(c, "continuationPoint")?.Split('#')[0], out var o) ? o : 0;
            var page = items.Skip(off).Take(PageSize).ToList();
            var next = page.Count > 0 ? $"{off + page.Count}#{page[^1].name}" : "";
            return J(new
            {
                variableCollectionIterator = new { id = string.Join("/", parts), type = types, depth = parts.Length, size = PageSize, offset = off, continuationPoint = next, variableName = next },
                variableCollections = page.Select(x => new
                {
                    branches = parts, variableType = x.type, variableName = x.name, isReadOnly = x.v?.ReadOnly ?? true, isLeaf = x.v != null,
                    label = x.v == null ? null : S(x.v.Props["Description"]), collectionRecordSize = 0, depthLevel = parts.Length
                })
            });
        });
        app.MapPost(d + "/Subscriptions", async (HttpContext c) =>
        {
            var sp = (await Body(c))?["subscriptionParameters"];
            var names = L(sp?["variableNames"]).ToArray();
            var id = NewId();
            s.RSubs[id] = new RSub { Names = names, Props = L(sp?["variableProperties"]).Select(p => Name(p, VProps)).ToList() };
            return J(new { subscriptionId = id, result = Res(1), subscriptionResults = names.Select(n => Res(s.Find(n) == null ? 8 : 1)) });
        });
        app.MapGet(d + "/Subscriptions/{id}", (HttpContext c) =>
        {
            if (!s.RSubs.TryGetValue(Id(c), out var sub)) return Err(7);
            var r = new List<object>();
            for (var i = 0; i < sub.Names.Length; i++)
            {
                var v = s.Find(sub.Names[i]);
                if (v == null || sub.Sent.TryGetValue(i, out var ver) && ver == v.Ver) continue;
                sub.Sent[i] = v.Ver;
                r.Add(new { result = Res(1), index = i, values = new[] { PV(s, v, sub.Props) } });
            }
            return J(r);
        });
        app.MapDelete(d + "/Subscriptions/{id}", (HttpContext c) => J(Res(s.RSubs.Remove(Id(c)) ? 1 : 7)));
        app.MapGet(d + "/Configuration/Variables", () => J(s.VarConf));

        const string a = "/RealTimeAlarm/v2";
        // Ids are long on purpose (96 characters), so the client addresses them with "/Subscriptions/?id=".
        string LongId() => NewId() + NewId() + NewId();
        app.MapPost(a + "/Subscriptions", async (HttpContext c) =>
        {
            var id = LongId();
            s.ASubs[id] = new ASub { F = (await Body(c))?["filter"] };
            return J(id);
        });
        app.MapPut(a + "/Subscriptions/{id?}", async (HttpContext c) =>
        {
            if (!s.ASubs.Remove(Id(c))) return Err(7);
            var id = LongId();
            s.ASubs[id] = new ASub { F = (await Body(c))?["filter"] };
            return J(id);
        });
        app.MapDelete(a + "/Subscriptions/{id?}", (HttpContext c) => J(Res(s.ASubs.Remove(Id(c)) ? 1 : 7)));
        app.MapGet(a + "/Subscriptions/{id?}", (HttpContext c) =>
        {
            if (!s.ASubs.TryGetValue(Id(c), out var sub)) return Err(7);
            var f = sub.F;
            var codes = L(f?["eventCodes"]).Select(x => Name(x, ACodes)).ToList();
            var flt = State.Filters(f);
            var inList = s.Vars.Where(v => v.Type == "Alarm" && State.ACode(v) != "AlarmOffAck"
                && State.Pass(I(f?["minLevel"]), I(f?["maxLevel"]), codes, flt, State.ACode(v), v.Level, v)).OrderByDescending(v => v.Level).ToList();
            var max = I(f?["elementMaxNumber"]);
            var exceeded = max > 0 && inList.Count > max;
            if (exceeded) inList = inList.Take(max).ToList();
            var props = L(f?["properties"]);
            var vals = new List<object>();
            foreach (var v in s.Vars.Where(v => v.Type == "Alarm"))
                if (inList.Contains(v))
                {
                    if (sub.Sent.TryGetValue(v.Name, out var ver) && ver == v.Ver) continue;
                    sub.Sent[v.Name] = v.Ver;
                    vals.Add(s.AJ(v, props, false));
                }
                else if (sub.Sent.Remove(v.Name)) vals.Add(s.AJ(v, props, true));
            return J(new { values = vals, maxNumberExceeded = exceeded });
        });
        foreach (var act in new[] { "Ack", "Mask", "Unmask", "SetTakenIntoAccount", "ResetTakenIntoAccount" })
            app.MapPost(a + "/Actions/" + act, async (HttpContext c) =>
            {
                var names = L((await Body(c))?["alarms"]);
                return J(names.Count == 0 ? new[] { Res(9) } : names.Select(n => Res(s.Act(n, act, U(c)))).ToArray());
            });
        app.MapGet(a + "/Configuration/Alarms", () => J(s.AlarmConf));
    }
}
