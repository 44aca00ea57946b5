// Stands in for the app's backend: notification templates, sending them, the sent history and
// every user's inbox (with its read marks and answers).
namespace zenvevan.Server;

public static partial class Api
{
    record NotificationIn(int? Id, string? Title, string? Message, bool? WithResponse, List<DocIn>? DocumentList);
    record SendIn(int? SendMethod, int? SendTo, List<IdIn>? UserList, List<IdIn>? GroupList);
    record ResponseIn(bool? Response);

    public static void MapNotify(WebApplication app)
    {
        app.MapGet("/client/{clientId:int}/notifications", (HttpContext c, Store db, int clientId) =>
        {
            lock (db) return Json(db.Notifications.Where(n => n.ClientId == clientId && n.ClientId == Me(c).ClientId).OrderByDescending(n => n.Created).Select(db.NotificationJ).ToList());
        });
        app.MapGet("/notification/{code}", (HttpContext c, Store db, string code) =>
        {
            lock (db) return Json(db.NotificationJ(Notification(c, db, code)));
        });
        app.MapPost("/notification", async (HttpContext c, Store db) =>
        {
            var b = await Body<NotificationIn>(c);
            lock (db)
            {
                var me = Me(c);
                Store.Supervisor(me);
                if (string.IsNullOrWhiteSpace(b?.Title)) throw new ApiError(500, "The title is required");
                var n = new Notification { Id = db.NewId(), ClientId = me.ClientId, CreatorId = me.Id, Code = Store.Code(), Title = b.Title, Message = b.Message ?? "", WithResponse = b.WithResponse ?? false, Created = db.Now };
                n.Docs = db.SaveDocs(b.DocumentList, []);
                db.Notifications.Add(n);
                return Json(db.NotificationJ(n));
            }
        });
        app.MapPut("/notification", async (HttpContext c, Store db, int? id) =>
        {
            var b = await Body<NotificationIn>(c);
            lock (db)
            {
                var me = Me(c);
                Store.Supervisor(me);
                var n = db.Notifications.FirstOrDefault(n => n.Id == (id ?? b?.Id) && n.ClientId == me.ClientId) ?? throw new ApiError(500, "The notification was not found");
                if (string.IsNullOrWhiteSpace(b?.Title)) throw new ApiError(500, "The title is required");
                (n.Title, n.Message, n.WithResponse) = (b.Title, b.Message ?? "", b.WithResponse ?? false);
                n.Docs = db.SaveDocs(b.DocumentList, n.Docs);
                return Json(db.NotificationJ(n));
            }
        });
        app.MapPost("/notifications/{code}/send", async (HttpContext c, Store db, string code) =>
        {
            var b = await Body<SendIn>(c);
            lock (db)
            {
                var s = db.SendNotification(Notification(c, db, code), Me(c), b?.SendMethod ?? 2, b?.SendTo ?? 2,
                    b?.UserList?.Select(u => u.Value) ?? [], b?.GroupList?.Select(g => g.Value) ?? []);
                return Json(db.SendJ(s));
            }
        });
        app.MapGet("/client/{clientId:int}/notificationssends", (HttpContext c, Store db, int clientId) =>
        {
            lock (db) return Json(db.Sends.Where(s => s.ClientId == clientId && s.ClientId == Me(c).ClientId).OrderByDescending(s => s.SentDate).Select(db.SendJ).ToList());
        });
        app.MapGet("/notificationssends/{code}/history", (HttpContext c, Store db, string code, string? dateFrom, string? dateTo, int? groupId) =>
        {
            lock (db)
            {
                var s = db.Sends.FirstOrDefault(s => s.Code == code && s.ClientId == Me(c).ClientId) ?? throw new ApiError(500, "The notification was not found");
                var (from, _) = Store.ParseDate(dateFrom); var (to, dateOnly) = Store.ParseDate(dateTo);
                if (dateOnly) to = to?.AddDays(1).AddTicks(-1);
                var group = groupId is int g ? db.GroupOrNull(g) : null;
                return Json(db.Inbox.Where(i => i.SendId == s.Id && (group == null || group.Users.Contains(i.UserId))).Where(i =>
                {
                    var d = i.ResponseDate ?? i.ReadDate ?? i.Date;
                    return (from == null || d >= from) && (to == null || d <= to);
                }).Select(db.SendUserJ).ToList());
            }
        });
        // The caller's inbox for the day that starts at ?date (UTC).
        app.MapGet("/user/notificationssends", (HttpContext c, Store db, string? date) =>
        {
            lock (db)
            {
                var me = Me(c);
                var (from, _) = Store.ParseDate(date);
                return Json(db.Inbox.Where(i => i.UserId == me.Id && (from == null || i.Date >= from && i.Date < from.Value.AddDays(1)))
                    .OrderByDescending(i => i.Date).Select(i => db.InboxJ(i, me)).ToList());
            }
        });
        app.MapPost("/notificationssends/{id:int}/response", async (HttpContext c, Store db, int id) =>
        {
            var b = await Body<ResponseIn>(c);
            lock (db)
            {
                var i = Item(c, db, id);
                if (!i.RequireResponse) throw new ApiError(500, "This notification does not ask for an answer");
                (i.Response, i.ResponseDate) = (b?.Response ?? false, db.Now);
                i.ReadDate ??= i.ResponseDate;
                return Json(db.InboxJ(i, Me(c)));
            }
        });
        app.MapPost("/notificationssends/{id:int}/read", (HttpContext c, Store db, int id) =>
        {
            lock (db) { var i = Item(c, db, id); i.ReadDate ??= db.Now; return Json(db.InboxJ(i, Me(c))); }
        });
    }

    static Notification Notification(HttpContext c, Store db, string code) =>
        db.Notifications.FirstOrDefault(n => n.Code == code && n.ClientId == Me(c).ClientId) ?? throw new ApiError(500, "The notification was not found");
    static Inbox Item(HttpContext c, Store db, int id) =>
        db.Inbox.FirstOrDefault(i => i.Id == id && i.UserId == Me(c).Id) ?? throw new ApiError(500, "The notification was not found");
}
