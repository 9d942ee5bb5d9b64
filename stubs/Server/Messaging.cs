// Stand-in for the supervision server's Messaging service: chats, users, messages, files, push subscriptions.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;

namespace Server;

public static partial class ServerHost
{
    /// <summary>
    /// Serves the Messaging routes from the shared state. Chats are listed and changed only for
    /// users with access. A new chat gets an id and grants its creator access 15, and updating a
    /// chat needs access bit 2. Clearing a chat records a per-user time. Message reads merge the
    /// visible messages of one chat or of every chat and return the last count of them, 100 by
    /// default. A subscription poll reports whether any visible message is newer than the previous
    /// poll.
    /// </summary>
    static void MapMessaging(WebApplication app, State s)
    {
        const string m = "/Messaging/v2";
        app.MapGet(m + "/Chats", (HttpContext c) => J(s.Chats.Where(ch => s.Access(ch, U(c)) >= 0).Select(ch => s.ChatView(ch, U(c)))));
        app.MapPost(m + "/Chats", async (HttpContext c) =>
        {
            if (await Body(c) is not JsonObject b) return Err(9);
            var u = U(c);
            var ch = s.Chat(S(b["chatId"]));
            if (ch == null)
            {
                var id = S(b["chatId"]) is { Length: > 0 } x ? x : NewId();
                b["chatId"] = id;
                if (b["chatAccess"] is not JsonArray acc) b["chatAccess"] = acc = new JsonArray();
                if (!acc.Any(a => Eq(S(a?["userId"]), u))) acc.Add(new JsonObject { ["userId"] = u, ["access"] = 15 });
                foreach (var a in acc) { a["chatId"] = id; a["creationDate"] ??= DateTime.UtcNow; }
                s.Chats.Add(ch = b);
            }
            else
            {
                var a = s.Access(ch, u);
                if (a < 0 || (a & 2) == 0) return Err(4);
                foreach (var k in new[] { "chatName", "description", "colorString", "zoneId", "storageTimeOfMessages", "chatAccess" })
                    if (b[k] != null) ch[k] = b[k].DeepClone();
            }
            return J(s.ChatView(ch, u));
        });
        app.MapPost(m + "/Chats/Quit", (HttpContext c) =>
        {
            var acc = s.Chat(Q(c, "chatid"))?["chatAccess"]?.AsArray();
            var hit = acc?.Where(a => Eq(S(a?["userId"]), U(c))).ToList() ?? new();
            foreach (var a in hit) acc.Remove(a);
            return hit.Count > 0 ? J(Res(1)) : Err(9);
        });
        app.MapPost(m + "/Chats/Clear", (HttpContext c) =>
        {
            if (s.Chat(Q(c, "chatid")) is not { } ch || s.Access(ch, U(c)) < 0) return Err(9);
            s.Cleared[(U(c).ToLowerInvariant(), S(ch["chatId"]).ToLowerInvariant())] = DateTime.UtcNow;
            return J(Res(1));
        });
        app.MapGet(m + "/Users", (HttpContext c) =>
        {
            var ch = s.Chat(Q(c, "chatid"));
            return J(s.Users.Where(x => ch == null || s.Access(ch, x.Name) >= 0)
                .Select(x => new { userName = x.Name, userId = x.Name, displayName = x.Display, chatId = S(ch?["chatId"]), access = s.Access(ch, x.Name) }));
        });
        IResult Messages(HttpContext c)
        {
            // An empty chat id (the client's sync) asks for the messages of every chat the user is in.
            var id = Q(c, "chatid");
            var chats = s.Chats.Where(ch => s.Access(ch, U(c)) >= 0 && (string.IsNullOrEmpty(id) || Eq(S(ch["chatId"]), id)));
            // sync is the client's own "now" on every call, so it does not narrow the result.
            DateTime from = T(Q(c, "from"), DateTime.MinValue), to = T(Q(c, "to"), DateTime.MaxValue);
            var r = chats.SelectMany(ch => s.Visible(S(ch["chatId"]), U(c))).Where(x => x.Date >= from && x.Date <= to).OrderBy(x => x.Date).ToList();
            var n = int.TryParse(Q(c, "count"), out var k) && k > 0 ? k : 100;
            return J(r.Skip(Math.Max(0, r.Count - n)).Select(x => x.M));
        }
        app.MapGet(m + "/Messages", Messages);
        app.MapGet(m + "/Messages/Long", Messages);
        app.MapGet(m + "/Messages/Data", (HttpContext c) =>
        {
            var x = s.Msgs.FirstOrDefault(x => Eq(S(x.M["messageID"]), Q(c, "id")));
            if (x?.Data == null || s.Access(s.Chat(x.Chat), U(c)) < 0) return Results.NotFound();
            return Results.Bytes(x.Data, new FileExtensionContentTypeProvider().TryGetContentType("f" + S(x.M["type"]), out var ct) ? ct : "application/octet-stream");
        });
        app.MapPost(m + "/Messages/Send", async (HttpContext c) =>
        {
            var r = s.Send(await Body(c) as JsonObject, null, U(c));
            return r == 1 ? J(Res(1)) : J(Res(r), 400);
        });
        app.MapPost(m + "/Messages/Upload", async (HttpContext c) =>
        {
            if (!c.Request.HasFormContentType) return J(Res(9), 400);
            var f = await c.Request.ReadFormAsync();
            JsonObject j = null;
            try { j = JsonNode.Parse(f["json"].ToString(), CI) as JsonObject; } catch { }
            using var ms = new MemoryStream();
            if (f.Files["file"] is { } file) await file.CopyToAsync(ms);
            var r = s.Send(j, ms.ToArray(), U(c));
            return r == 1 ? J(Res(1)) : J(Res(r), 400);
        });
        app.MapPost(m + "/Subscriptions", async (HttpContext c) =>
        {
            var tok = S((await Body(c))?["pushToken"]);
            s.MSubs.RemoveAll(x => x.User == U(c) && x.Token == tok);
            var id = NewId();
            s.MSubs.Add(new MSub { Id = id, User = U(c), Token = tok, Last = DateTime.UtcNow });
            return J(id);
        });
        // A subscription is found by its id or by its push token.
        MSub Sub(HttpContext c) => s.MSubs.Find(x => x.Id == Id(c) || x.Token != null && x.Token == Id(c));
        app.MapDelete(m + "/Subscriptions/{id}", (HttpContext c) => J(Res(s.MSubs.Remove(Sub(c)) ? 1 : 7)));
        app.MapGet(m + "/Subscriptions/{id}", (HttpContext c) =>
        {
            if (Sub(c) is not { } x) return J(false);
            var last = x.Last;
            x.Last = DateTime.UtcNow;
            return J(s.Chats.Where(ch => s.Access(ch, x.User) >= 0).Any(ch => s.Visible(S(ch["chatId"]), x.User).Any(k => k.Date > last)));
        });
    }
}
