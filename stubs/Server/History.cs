// Stand-in for the supervision server's HistoricalData service: logs and trends from the recorded changes.
using System.Text.Json.Nodes;

namespace Server;

public static partial class ServerHost
{
    /// <summary>
    /// Answers the HistoricalData routes from the recorded events. Log and trend subscriptions are
    /// stored under new ids. Reading one filters the events by the query's start and end, which are
    /// unbounded when missing, and by the codes, levels and filters taken from the subscription or
    /// its log list. It then keeps the last elementMaxNumber matches and flags when more matched.
    /// </summary>
    static (DateTime, DateTime) Range(HttpContext c) => (T(Q(c, "start"), DateTime.MinValue), T(Q(c, "end"), DateTime.MaxValue));

    static void MapHistory(WebApplication app, State s)
    {
        const string h = "/HistoricalData/v2";
        app.MapGet(h + "/Configuration/LogLists", () => J(new { loglist = s.LogLists }));
        app.MapPost(h + "/Logs", async (HttpContext c) =>
        {
            var id = NewId();
            s.LSubs[id] = await Body(c) ?? new JsonObject();
            return J(id);
        });
        app.MapDelete(h + "/Logs/{id}", (HttpContext c) => J(Res(s.LSubs.Remove(Id(c)) ? 1 : 7)));
        app.MapGet(h + "/Logs/{id}/between", (HttpContext c) =>
        {
            if (!s.LSubs.TryGetValue(Id(c), out var f)) return Err(7);
            var (from, to) = Range(c);
            var list = s.LogLists.FirstOrDefault(l => Eq(S(l?["name"]), S(f["logListName"])));
            var codes = L(f["eventCodes"]);
            if (codes.Count == 0 && list != null)
                codes = new[] { "alarmEvents", "bitChanges", "userActions" }.SelectMany(k => L(list[k]?["eventCodes"]?["eventCode"])).ToList();
            int min = I(f["minLevel"]), max = I(f["maxLevel"]);
            if (max <= 0 && list != null) { min = I(list["minlevel"]); max = I(list["maxlevel"]); }
            var flt = State.Filters(f);
            var evs = s.Events.Where(e => e.Code != null && e.T >= from && e.T <= to && State.Pass(min, max, codes, flt, e.Code, e.Level, s.Find(e.Var))).ToList();
            var n = f["elementMaxNumber"] == null ? 100 : I(f["elementMaxNumber"]);
            var exceeded = n > 0 && evs.Count > n;
            if (exceeded) evs = evs.Skip(evs.Count - n).ToList();
            var props = L(f["properties"]);
            if (props.Count == 0) props = new() { "VariableName", "Description", "UserName" };
            return J(new
            {
                values = evs.Select(e => new
                {
                    timestamp = e.T, eventCode = e.Code, corrupted = false, eventValue = (long)e.Level,
                    properties = props.Select(p => p switch
                    {
                        "VariableName" => e.Var,
                        "UserName" => e.User,
                        "Value" => S(e.Value),
                        _ => s.Find(e.Var) is { } v ? S(s.Prop(v, p)) : null
                    } ?? "")
                }),
                maxNumberExceeded = exceeded
            });
        });
        app.MapPost(h + "/Trends", async (HttpContext c) =>
        {
            var f = await Body(c);
            if (s.Find(S(f?["variableName"])) == null) return Err(8);
            var id = NewId();
            s.TSubs[id] = f;
            return J(id);
        });
        app.MapDelete(h + "/Trends/{id}", (HttpContext c) => J(Res(s.TSubs.Remove(Id(c)) ? 1 : 7)));
        app.MapGet(h + "/Trends/{id}", (HttpContext c) =>
        {
            if (!s.TSubs.TryGetValue(Id(c), out var f)) return Err(7);
            var (from, to) = Range(c);
            var v = s.Find(S(f["variableName"]));
            bool inS = (bool?)f["includeStartBound"] ?? false, inE = (bool?)f["includeEndBound"] ?? false;
            var evs = s.Events.Where(e => Eq(e.Var, v.Name) && e.Value != null && (e.T > from || inS && e.T == from) && (e.T < to || inE && e.T == to)).ToList();
            var n = I(f["elementMaxNumber"]);
            var exceeded = n > 0 && evs.Count > n;
            if (exceeded) evs = evs.Skip(evs.Count - n).ToList();
            var props = L(f["properties"]).Select(p => Idx(p, VProps)).ToList();
            return J(new
            {
                queryTrendRequestResult = Res(1),
                values = evs.Select(e => new
                {
                    value = e.Value is bool b ? (object)(b ? 1 : 0) : e.Value, timestamp = e.T, quality = "Good",
                    properties = props.Select(i => i < 0 ? "" : VProps[i] is "Value" or "FormattedValue" ? S(e.Value) : S(s.Prop(v, VProps[i])) ?? "")
                }),
                maxNumberExceeded = exceeded
            });
        });
    }
}
