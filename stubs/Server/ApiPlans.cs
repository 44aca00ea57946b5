// Stands in for the app's backend: plan templates, activated plans, their tasks and template tasks,
// and the history pages' entries.
namespace zenvevan.Server;

public static partial class Api
{
    record CancelIn(string? Reason);
    record LocationIn(string? Location, string? Coordinates);
    record DescriptionIn(string? Description);

    static IResult History(HttpContext c, Store db, string key) =>
        Json(db.History(key, c.Request.Query["dateFrom"], c.Request.Query["dateTo"], c.Request.Query["GroupId"]).Select(db.LogJ).ToList());

    public static void MapPlans(WebApplication app)
    {
        app.MapGet("/clients/{clientId:int}/plans/inactive", (HttpContext c, Store db, int clientId) =>
        {
            lock (db) return Json(db.Plans.Where(p => p.ClientId == clientId && p.ClientId == Me(c).ClientId
                && !db.APlans.Any(a => a.PlanId == p.Id && a.Status == 1)).OrderBy(p => p.Order).Select(db.PlanJ).ToList());
        });
        app.MapGet("/plans/{id:int}", (Store db, int id) => { lock (db) return Json(db.PlanJ(db.Plan(id))); });
        app.MapGet("/plans/{id:int}/tasks/automated", (Store db, int id) =>
        {
            lock (db) return Json(db.PlannedTasks.Where(t => t.PlanId == db.Plan(id).Id && t.AutoActivate).Select(db.PlannedJ).ToList());
        });
        app.MapGet("/plans/{id:int}/tasks/nonAutomated", (Store db, int id) =>
        {
            lock (db) return Json(db.PlannedTasks.Where(t => t.PlanId == db.Plan(id).Id && !t.AutoActivate).Select(db.PlannedJ).ToList());
        });
        app.MapPost("/plans/{id:int}/activate", (HttpContext c, Store db, int id) =>
        {
            lock (db) return Json(db.APlanJ(db.ActivatePlan(db.Plan(id), Me(c), null)));
        });
        app.MapPost("/plans/{id:int}/activateWithTasks", async (HttpContext c, Store db, int id) =>
        {
            var tasks = await Body<List<IdIn>>(c) ?? [];
            lock (db) return Json(db.APlanJ(db.ActivatePlan(db.Plan(id), Me(c), tasks.Select(t => t.Value).ToHashSet())));
        });
        app.MapGet("/plans/{id:int}/history", (HttpContext c, Store db, int id) => { lock (db) return History(c, db, $"plan:{id}"); });
        app.MapGet("/plans/{id:int}/groups", (Store db, int id) =>
        {
            lock (db) return Json(db.PlannedTasks.Where(t => t.PlanId == id).SelectMany(t => t.Groups).Distinct()
                .Select(db.GroupOrNull).Where(g => g != null).Select(g => db.GroupJ(g!)).ToList());
        });

        foreach (var (suffix, status) in new[] { ("", 1), ("/completed", 2), ("/cancelled", 3) })
            app.MapGet($"/clients/{{clientId:int}}/plans/activated{suffix}", (HttpContext c, Store db, int clientId) =>
            {
                lock (db) return Json(db.APlans.Where(a => a.ClientId == clientId && a.ClientId == Me(c).ClientId && a.Status == status).Select(db.APlanJ).ToList());
            });
        app.MapGet("/plans/activated/GetByUser/{userId:int}", (HttpContext c, Store db, int userId) =>
        {
            lock (db) return Json(db.APlans.Where(a => a.Status == 1 && a.ClientId == Me(c).ClientId
                && db.Tasks.Any(t => t.APlanId == a.Id && t.Status >= 2 && db.Members(t).Contains(userId))).Select(db.APlanJ).ToList());
        });
        app.MapGet("/plans/activated/{id:int}", (Store db, int id) => { lock (db) return Json(db.APlanJ(db.APlan(id))); });
        // tasks/active: for a user (role 3) only the tasks assigned to them.
        app.MapGet("/plans/activated/{id:int}/tasks/active", (HttpContext c, Store db, int id) =>
            PlanTasks(c, db, id, t => t.Status >= 2 && (Me(c).Role == 4 || db.Members(t).Contains(Me(c).Id))));
        app.MapGet("/plans/activated/{id:int}/tasks/inactive", (HttpContext c, Store db, int id) => PlanTasks(c, db, id, t => t.Status == 1));
        app.MapGet("/plans/activated/{id:int}/tasks/resume", (HttpContext c, Store db, int id) => PlanTasks(c, db, id, t => true));
        app.MapPost("/plans/activated/{id:int}/complete", (HttpContext c, Store db, int id) =>
        {
            lock (db) { var ap = db.APlan(id); db.ClosePlan(ap, Me(c), null); return Json(db.APlanJ(ap)); }
        });
        app.MapPost("/plans/activated/{id:int}/cancel", async (HttpContext c, Store db, int id) =>
        {
            var b = await Body<CancelIn>(c);
            lock (db) { var ap = db.APlan(id); db.ClosePlan(ap, Me(c), b?.Reason ?? ""); return Json(db.APlanJ(ap)); }
        });
        app.MapGet("/plans/activated/{id:int}/history", (HttpContext c, Store db, int id) => { lock (db) return History(c, db, $"aplan:{id}"); });
        app.MapGet("/plans/activated/{id:int}/groups", (Store db, int id) =>
        {
            lock (db) return Json(db.Tasks.Where(t => t.APlanId == id).SelectMany(t => t.Groups).Distinct()
                .Select(db.GroupOrNull).Where(g => g != null).Select(g => db.GroupJ(g!)).ToList());
        });
    }

    static IResult PlanTasks(HttpContext c, Store db, int id, Func<TaskItem, bool> filter)
    {
        lock (db)
        {
            var ap = db.APlan(id);
            return Json(db.Tasks.Where(t => t.APlanId == ap.Id).Where(filter).Select(t => db.TaskJ(t, Me(c))).ToList());
        }
    }

    public static void MapTasks(WebApplication app)
    {
        app.MapGet("/tasks/{id:int}", (HttpContext c, Store db, int id) => { lock (db) return Json(db.TaskJ(db.Task(id), Me(c))); });
        app.MapGet("/tasks/{id:int}/history", (HttpContext c, Store db, int id) => { lock (db) return History(c, db, $"task:{id}"); });

        void Act(string action, Action<Store, TaskItem, User> f) => app.MapPost($"/tasks/{{id:int}}/{action}", (HttpContext c, Store db, int id) =>
        {
            lock (db) { var t = db.Task(id); f(db, t, Me(c)); return Json(db.TaskJ(t, Me(c))); }
        });
        Act("activate", (db, t, me) => db.ManualActivate(t, me));
        Act("start", (db, t, me) => db.Start(t, me));
        Act("complete", (db, t, me) => db.Complete(t, me));
        Act("requireAssistance", (db, t, me) => db.Assistance(t, me, true));
        Act("notrequireAssistance", (db, t, me) => db.Assistance(t, me, false));
        Act("repeat", (db, t, me) => db.Repeat(t, me, true));
        Act("notRepeat", (db, t, me) => db.Repeat(t, me, false));
        Act("notification/read", (db, t, me) => db.MarkTaskNotificationsRead(t, me));
        app.MapPost("/tasks/{id:int}/schedule/activate", (HttpContext c, Store db, int id, string? startDate) =>
        {
            lock (db) { var t = db.Task(id); db.ScheduleTask(t, Me(c), startDate); return Json(db.TaskJ(t, Me(c))); }
        });

        // Edits that tasks and template tasks share.
        foreach (var (kind, planned) in new[] { ("tasks", false), ("plannedTasks", true) })
        {
            TaskBase Find(Store db, int id) => planned ? db.PlannedTask(id) : db.Task(id);
            IResult Edit(HttpContext c, Store db, int id, Action<TaskBase, User> f)
            {
                lock (db)
                {
                    var t = Find(db, id);
                    f(t, Me(c));
                    return Json(t is TaskItem ti ? db.TaskJ(ti, Me(c)) : db.PlannedJ((PlannedTask)t));
                }
            }
            app.MapPut($"/{kind}/{{id:int}}/location", async (HttpContext c, Store db, int id) =>
            {
                var b = await Body<LocationIn>(c);
                return Edit(c, db, id, (t, me) => db.SetLocation(t, me, b?.Location, b?.Coordinates));
            });
            app.MapPut($"/{kind}/{{id:int}}/description", async (HttpContext c, Store db, int id) =>
            {
                var b = await Body<DescriptionIn>(c);
                return Edit(c, db, id, (t, me) => db.SetDescription(t, me, b?.Description));
            });
            app.MapPut($"/{kind}/{{id:int}}/users", async (HttpContext c, Store db, int id) =>
            {
                var b = await Body<List<IdIn>>(c) ?? [];
                return Edit(c, db, id, (t, me) => db.Assign(t, me, b.Select(x => x.Value), true));
            });
            app.MapPost($"/{kind}/{{id:int}}/users/remove", async (HttpContext c, Store db, int id) =>
            {
                var b = await Body<List<IdIn>>(c) ?? [];
                return Edit(c, db, id, (t, me) => db.Assign(t, me, b.Select(x => x.Value), false));
            });
            app.MapMethods($"/{kind}/{{id:int}}/groups", [planned ? "PUT" : "POST"], async (HttpContext c, Store db, int id) =>
            {
                var b = await Body<List<IdIn>>(c) ?? [];
                return Edit(c, db, id, (t, me) => db.AssignGroups(t, me, b.Select(x => x.Value), true));
            });
            app.MapPost($"/{kind}/{{id:int}}/groups/remove", async (HttpContext c, Store db, int id) =>
            {
                var b = await Body<List<IdIn>>(c) ?? [];
                return Edit(c, db, id, (t, me) => db.AssignGroups(t, me, b.Select(x => x.Value), false));
            });
        }
        app.MapGet("/plannedTasks/{id:int}", (Store db, int id) => { lock (db) return Json(db.PlannedJ(db.PlannedTask(id))); });
        app.MapGet("/plannedTasks/{id:int}/history", (HttpContext c, Store db, int id) => { lock (db) return History(c, db, $"ptask:{id}"); });
    }
}
