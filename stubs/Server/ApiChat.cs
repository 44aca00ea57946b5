// Stands in for the app's backend chat: the per-task messages with their read marks, the chat
// functions (api/negotiate, api/group/..., api/sendMessage/...) and the SignalR hub they lead to.
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

namespace zenvevan.Server;

public static partial class Api
{
    record ChatIn(string? Message, string? Code, IdIn? Task, DocIn? Document, DateTimeOffset? CreationDate);

    public static void MapChat(WebApplication app)
    {
        app.MapGet("/chat/{taskId:int}/messages", (HttpContext c, Store db, int taskId, string? code) =>
        {
            lock (db)
            {
                var after = code == null ? 0 : db.Chat.FirstOrDefault(m => m.Code == code)?.Id ?? 0;
                return Json(db.Chat.Where(m => m.TaskId == db.Task(taskId).Id && m.Id > after).Select(db.ChatJ).ToList());
            }
        });
        app.MapPost("/chat", async (HttpContext c, Store db) =>
        {
            var b = await Body<ChatIn>(c);
            lock (db) return Json(db.ChatJ(db.AddChat(db.Task(b?.Task?.Value ?? 0), Me(c), b?.Code, b?.Message, b?.Document, b?.CreationDate)));
        });
        void Read(string path, Func<Store, HttpContext, string, IEnumerable<ChatMsg>> which) => app.MapPost(path, (HttpContext c, Store db, string key) =>
        {
            lock (db) { foreach (var m in which(db, c, key).ToList()) m.ReadBy.Add(Me(c).Id); return Results.Ok(); }
        });
        Read("/chat/{key:int}/readall", (db, c, key) => db.Chat.Where(m => m.TaskId == db.Task(int.Parse(key)).Id));
        Read("/chat/{key:int}/readlast", (db, c, key) => db.Chat.Where(m => m.TaskId == db.Task(int.Parse(key)).Id).TakeLast(1));
        Read("/chat/message/{key}/read", (db, c, key) => db.Chat.Where(m => m.Code == key));

        // The chat functions: no bearer token; the hub's access token comes from negotiate.
        app.MapGet("/api/negotiate", (HttpContext c, Store db) =>
        {
            var principal = c.Request.Headers["x-ms-client-principal-id"].FirstOrDefault();
            if (string.IsNullOrEmpty(principal)) throw new ApiError(400, "x-ms-client-principal-id is missing");
            var token = Guid.NewGuid().ToString("N");
            lock (db) db.HubTokens[token] = principal;
            return Json(new { url = $"{db.Base}hubs/tasks?hub=tasks", accessToken = token });
        });
        app.MapPost("/api/group/{group}/{op:regex(^(add|remove)$)}/{user}", async (Store db, IHubContext<TasksHub> hub, string group, string op, string user) =>
        {
            List<string> connections;
            lock (db)
            {
                var groups = db.UserGroups.TryGetValue(user, out var g) ? g : db.UserGroups[user] = [];
                if (op == "add") groups.Add(group); else groups.Remove(group);
                connections = db.Connections.Where(x => x.Value == user).Select(x => x.Key).ToList();
            }
            foreach (var id in connections)
                await (op == "add" ? hub.Groups.AddToGroupAsync(id, group) : hub.Groups.RemoveFromGroupAsync(id, group));
            return Results.Ok();
        });
        app.MapPost("/api/sendMessage/group/{group}", async (HttpContext c, IHubContext<TasksHub> hub, string group) =>
        {
            var message = await Body<JsonElement>(c);
            if (message.ValueKind == JsonValueKind.Undefined) throw new ApiError(400, "The message is missing");
            await hub.Clients.Group(group).SendAsync(TasksHub.GroupMessageName, message);
            return Results.Ok();
        });
    }
}

// The chat hub: the app invokes nothing on it; it receives GroupMessageName with a MessageSignalR.
public class TasksHub(Store db) : Hub
{
    public const string GroupMessageName = "newMessage";

    public override async Task OnConnectedAsync()
    {
        var http = Context.GetHttpContext();
        var token = http?.Request.Query["access_token"].FirstOrDefault() ?? http?.Request.Headers.Authorization.FirstOrDefault()?.Replace("Bearer ", "");
        List<string> groups;
        lock (db)
        {
            if (token == null || !db.HubTokens.TryGetValue(token, out var principal)) { Context.Abort(); return; }
            db.Connections[Context.ConnectionId] = principal;
            groups = db.UserGroups.TryGetValue(principal, out var g) ? [.. g] : [];
        }
        foreach (var g in groups) await Groups.AddToGroupAsync(Context.ConnectionId, g);
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        lock (db) db.Connections.Remove(Context.ConnectionId);
        return Task.CompletedTask;
    }
}
