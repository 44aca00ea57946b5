// Stands in for the app's backend: the data it keeps (in memory, seeded from seed.json) and what
// its actions do to that data (plans, tasks, history, notifications, chat, push registrations).
using System.Globalization;
using System.Text.Json;

namespace zenvevan.Server;

public class ApiError(int code, string message) : Exception(message) { public int Code = code; }

public class Client { public int Id; public string Name = ""; }
public class User
{
    public int Id, ClientId, Role;
    public string Name = "", Surname = "", Email = "", Password = "", Phone = "", Address = "", Department = "";
    public bool Active = true, MustChangePassword;
    public int? PhotoDocId;
    public DateTimeOffset Created = DateTimeOffset.UtcNow;
    public DateTimeOffset? LastLogin;
    public string FullName => $"{Name} {Surname}";
}
public class Group { public int Id, ClientId; public string Name = ""; public List<int> Users = []; }
public class Doc
{
    public int Id; public string Name = "", MimeType = "application/octet-stream";
    public string? Text, Base64, Url; public byte[] Data = [];
    public DateTimeOffset Created = DateTimeOffset.UtcNow;
}
public class TaskBase
{
    public int Id; public string Title = "", Description = "";
    public int CompletionTime; public bool AutoActivate;
    public string? Location; public double? Latitude, Longitude;
    public List<int> Users = [], Groups = [], Docs = []; public List<string> Tags = [];
    public DateTimeOffset? Schedule;
    public bool Repetitive, RepeatEnabled; public string? Periodicity, RepeatAt;
}
public class PlannedTask : TaskBase { public int PlanId; }
public class TaskItem : TaskBase
{
    public int APlanId, PlannedTaskId, Status = 1; public int? MasterId;
    public int? ActivatedBy, InProgressBy, CompletedBy; public DateTimeOffset? ActivationDate, InProgressDate, CompletionDate;
    public bool Assistance, RepetitiveInstance; public HashSet<int> Confirmed = [];
}
public class Plan
{
    public int Id, ClientId, CreatorId, Order; public int? Type; public string Name = "", Description = "";
    public List<int> Docs = []; public DateTimeOffset Created = DateTimeOffset.UtcNow;
    public List<PlannedTask> Tasks = [];
}
public class APlan
{
    public int Id, PlanId, ClientId, Status = 1, ActivatedBy; public int? Type, CompletedBy, CancelledBy;
    public string Name = "", Description = ""; public string? Reason; public List<int> Docs = [];
    public DateTimeOffset ActivationDate; public DateTimeOffset? CompletionDate, CancellationDate;
}
public class LogEntry { public int Id; public List<string> Keys = []; public int? UserId; public int Action; public DateTimeOffset Date; public string Text = ""; }
public class Notification
{
    public int Id, ClientId, CreatorId; public string Code = "", Title = "", Message = ""; public bool WithResponse;
    public List<int> Docs = []; public DateTimeOffset Created = DateTimeOffset.UtcNow; public DateTimeOffset? SentDate;
}
public class Send
{
    public int Id, ClientId, NotificationId, Method, To; public string Code = "", Title = "", Message = "";
    public List<int> Docs = [], Users = [], Groups = []; public DateTimeOffset SentDate;
}
public class Inbox
{
    public int Id, UserId; public int? SendId, ImageDocId, APlanId, TaskId; public string Title = "", Message = "";
    public DateTimeOffset Date; public bool RequireResponse; public bool? Response; public DateTimeOffset? ResponseDate, ReadDate;
}
public class ChatMsg { public int Id, TaskId, UserId; public int? DocId; public string Code = ""; public string? Message, DocData; public DateTimeOffset Created; public HashSet<int> ReadBy = []; }
public class Seed { public List<Client> Clients = []; public List<User> Users = []; public List<Group> Groups = []; public List<Doc> Documents = []; public List<Plan> Plans = []; public List<Notification> Notifications = []; }
/// <summary>
/// Only the id, hub, tags and update time are kept here. A Notification Hubs registration also
/// holds the device's platform handle and an expiration time.
/// </summary>
public class Registration { public string Id = ""; public string Hub = ""; public List<string> Tags = []; public DateTimeOffset Updated; }

public partial class Store
{
    public List<Client> Clients = []; public List<User> Users = []; public List<Group> Groups = []; public List<Doc> Documents = [];
    public List<Plan> Plans = []; public List<PlannedTask> PlannedTasks = []; public List<APlan> APlans = []; public List<TaskItem> Tasks = [];
    public List<LogEntry> Logs = []; public List<Notification> Notifications = []; public List<Send> Sends = []; public List<Inbox> Inbox = [];
    public List<ChatMsg> Chat = []; public List<Registration> Registrations = [];
    public Dictionary<string, int> Tokens = [];
    // Chat hub: access token -> principal id, connection id -> principal id, principal id -> its groups.
    public Dictionary<string, string> HubTokens = [], Connections = [];
    public Dictionary<string, HashSet<string>> UserGroups = [];
    // What the real backend would e-mail (the temporary password of a reset): (to, text).
    public List<(string To, string Text)> Mails = [];
    public string Base = "http://127.0.0.1:5080/";
    // Where the app uploads chat files: the Azurite "chat" container.
    const string BlobBase = "http://127.0.0.1:10000/devstoreaccount1/chat";
    int nextId = 1000;

    public Store(string seedPath)
    {
        var o = new JsonSerializerOptions(JsonSerializerDefaults.Web) { IncludeFields = true };
        var s = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), o)!;
        (Clients, Users, Groups, Documents, Plans, Notifications) = (s.Clients, s.Users, s.Groups, s.Documents, s.Plans, s.Notifications);
        foreach (var d in Documents) d.Data = d.Base64 != null ? Convert.FromBase64String(d.Base64) : System.Text.Encoding.UTF8.GetBytes(d.Text ?? "");
        foreach (var p in Plans) foreach (var t in p.Tasks) { t.PlanId = p.Id; PlannedTasks.Add(t); }
    }

    public DateTimeOffset Now => DateTimeOffset.UtcNow;
    public int NewId() => nextId++;
    public static string Code() => Guid.NewGuid().ToString("N")[..10];

    // ---- look-ups ----
    static T Find<T>(T? x, string what) => x ?? throw new ApiError(404, $"{what} not found");
    public User User(int id) => Find(Users.FirstOrDefault(u => u.Id == id), "User");
    public User? UserOrNull(int? id) => Users.FirstOrDefault(u => u.Id == id);
    public User? UserByToken(string? header)
    {
        var t = header?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true ? header[7..].Trim() : header?.Trim();
        return t != null && Tokens.TryGetValue(t, out var id) ? UserOrNull(id) : null;
    }
    public string NewToken(User u) { var t = Guid.NewGuid().ToString("N"); Tokens[t] = u.Id; return t; }
    public Plan Plan(int id) => Find(Plans.FirstOrDefault(p => p.Id == id), "Plan");
    public APlan APlan(int id) => Find(APlans.FirstOrDefault(p => p.Id == id), "Plan");
    public TaskItem Task(int id) => Find(Tasks.FirstOrDefault(t => t.Id == id), "Task");
    public PlannedTask PlannedTask(int id) => Find(PlannedTasks.FirstOrDefault(t => t.Id == id), "Task");
    public Group? GroupOrNull(int id) => Groups.FirstOrDefault(g => g.Id == id);
    public Doc? DocOrNull(int? id) => Documents.FirstOrDefault(d => d.Id == id);
    // Who a task is for: a template task's users and its groups' members; an activated task's users
    // (its groups' active members join them when the plan is activated, as the app reads userList).
    public IEnumerable<int> Members(TaskBase t) => t is TaskItem ? t.Users : t.Users.Concat(t.Groups.SelectMany(g => GroupOrNull(g)?.Users ?? [])).Distinct();
    public IEnumerable<Group> GroupsOf(int userId) => Groups.Where(g => g.Users.Contains(userId));
    public static void Supervisor(User me, int code = 500)
    {
        if (me.Role != 4) throw new ApiError(code, "Only a supervisor can do this");
    }

    public Doc AddDoc(string name, string? mime, string? base64, string? url = null)
    {
        var d = new Doc { Id = NewId(), Name = name, MimeType = mime ?? "application/octet-stream", Url = url, Created = Now };
        if (base64 != null)
        {
            var b = base64.Contains(',') ? base64[(base64.IndexOf(',') + 1)..] : base64;
            try { d.Data = Convert.FromBase64String(string.Concat(b.Where(c => !char.IsWhiteSpace(c)))); }
            catch (FormatException) { throw new ApiError(500, $"The file {name} is not valid base64"); }
        }
        Documents.Add(d);
        return d;
    }
    public string? FileUrl(int? docId) => DocOrNull(docId) is { } d ? d.Url ?? $"{Base}files/{d.Id}/{Uri.EscapeDataString(d.Name)}" : null;

    // ---- history ----
    public void Log(int? userId, int action, string text, params string[] keys) =>
        Logs.Add(new LogEntry { Id = NewId(), Keys = [.. keys], UserId = userId, Action = action, Date = Now, Text = text });
    public static string Who(User? u) => u?.FullName ?? "The system";
    void TaskLog(TaskItem t, User? me, int action, string text) => Log(me?.Id, action, text, $"task:{t.Id}", $"aplan:{t.APlanId}");
    void PlannedLog(PlannedTask t, User me, int action, string text) => Log(me.Id, action, text, $"ptask:{t.Id}", $"plan:{t.PlanId}");

    public IEnumerable<LogEntry> History(string key, string? from, string? to, string? groupId)
    {
        var (f, _) = ParseDate(from); var (t, dateOnly) = ParseDate(to);
        if (dateOnly && t != null) t = t.Value.AddDays(1).AddTicks(-1);
        int.TryParse(groupId, out var g);
        return Logs.Where(l => l.Keys.Contains(key) && (f == null || l.Date >= f) && (t == null || l.Date <= t)
            && (g <= 0 || GroupOrNull(g)?.Users.Contains(l.UserId ?? 0) == true)).OrderByDescending(l => l.Date);
    }
    static readonly string[] DateFormats = ["yyyy-MM-dd", "dd/MM/yyyy", "MM/dd/yyyy", "dd-MM-yyyy", "yyyy/MM/dd", "yyyyMMdd"];
    public static (DateTimeOffset?, bool dateOnly) ParseDate(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return (null, false);
        var st = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
        if (DateTimeOffset.TryParseExact(s, DateFormats, CultureInfo.InvariantCulture, st, out var d)) return (d, true);
        if (DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, st, out d)) return (d, false);
        return (null, false);
    }

    // ---- plans ----
    public APlan ActivatePlan(Plan p, User me, HashSet<int>? selected)
    {
        Supervisor(me);
        if (APlans.Any(a => a.PlanId == p.Id && a.Status == 1)) throw new ApiError(500, $"The plan {p.Name} is already active");
        var ap = new APlan { Id = NewId(), PlanId = p.Id, ClientId = p.ClientId, Name = p.Name, Description = p.Description, Type = p.Type, ActivatedBy = me.Id, ActivationDate = Now, Docs = [.. p.Docs] };
        APlans.Add(ap);
        Log(me.Id, 1, $"{me.FullName} activated the plan {p.Name}", $"plan:{p.Id}", $"aplan:{ap.Id}");
        foreach (var pt in PlannedTasks.Where(t => t.PlanId == p.Id).ToList())
        {
            var t = Copy(pt, new TaskItem { Id = NewId(), APlanId = ap.Id, PlannedTaskId = pt.Id });
            t.Users = Members(pt).Where(id => UserOrNull(id)?.Active == true).ToList();
            Tasks.Add(t);
            if (selected?.Contains(pt.Id) ?? pt.AutoActivate) ActivateTask(t, me);
            else if (t.Schedule != null && !t.Repetitive) TaskLog(t, me, 2, $"The task {t.Title} will be activated on {t.Schedule:yyyy-MM-dd HH:mm} UTC");
            if (t.Repetitive) NextInstance(t);
        }
        return ap;
    }
    static T Copy<T>(TaskBase s, T t) where T : TaskBase
    {
        (t.Title, t.Description, t.CompletionTime, t.AutoActivate, t.Location, t.Latitude, t.Longitude) = (s.Title, s.Description, s.CompletionTime, s.AutoActivate, s.Location, s.Latitude, s.Longitude);
        (t.Users, t.Groups, t.Docs, t.Tags, t.Schedule) = ([.. s.Users], [.. s.Groups], [.. s.Docs], [.. s.Tags], s.Schedule);
        (t.Repetitive, t.RepeatEnabled, t.Periodicity, t.RepeatAt) = (s.Repetitive, s.RepeatEnabled, s.Periodicity, s.RepeatAt);
        return t;
    }
    public void ClosePlan(APlan ap, User me, string? reason)
    {
        Supervisor(me);
        if (ap.Status != 1) throw new ApiError(500, "The plan is not active");
        if (reason == null) (ap.Status, ap.CompletedBy, ap.CompletionDate) = (2, me.Id, Now);
        else (ap.Status, ap.CancelledBy, ap.CancellationDate, ap.Reason) = (3, me.Id, Now, reason);
        Tasks.RemoveAll(t => t.APlanId == ap.Id && t.RepetitiveInstance && t.Status == 1);
        foreach (var t in Tasks.Where(t => t.APlanId == ap.Id && t.Repetitive && !t.RepetitiveInstance)) t.Schedule = null;
        var text = reason == null ? $"{me.FullName} completed the plan {ap.Name}" : $"{me.FullName} cancelled the plan {ap.Name}: {reason}";
        Log(me.Id, reason == null ? 2 : 3, text, $"plan:{ap.PlanId}", $"aplan:{ap.Id}");
        foreach (var u in Tasks.Where(t => t.APlanId == ap.Id).SelectMany(Members).Distinct().ToList())
            Inbox.Add(new Inbox { Id = NewId(), UserId = u, Date = Now, Title = ap.Name, Message = reason == null ? "The plan was completed" : $"The plan was cancelled: {reason}", APlanId = ap.Id });
    }

    // ---- tasks ----
    public bool Open(TaskItem t) => APlans.FirstOrDefault(a => a.Id == t.APlanId)?.Status == 1;
    public void ActivateTask(TaskItem t, User? by)
    {
        (t.Status, t.ActivationDate, t.ActivatedBy) = (2, Now, by?.Id);
        if (!t.Repetitive) t.Schedule = null;
        TaskLog(t, by, 1, by != null ? $"{by.FullName} activated the task {t.Title}" : $"The task {t.Title} was activated as scheduled");
        var ap = APlan(t.APlanId);
        foreach (var u in Members(t).ToList())
            Inbox.Add(new Inbox { Id = NewId(), UserId = u, Date = Now, Title = t.Title, Message = $"New task in {ap.Name}", APlanId = ap.Id, TaskId = t.Id });
    }
    public void ManualActivate(TaskItem t, User me)
    {
        Supervisor(me);
        if (!Open(t)) throw new ApiError(500, "The plan is not active");
        if (t.Status != 1) throw new ApiError(500, $"The task {t.Title} is already active");
        ActivateTask(t, me);
    }
    public void ScheduleTask(TaskItem t, User me, string? startDate)
    {
        Supervisor(me, 400);
        var (d, _) = ParseDate(startDate);
        if (d == null) throw new ApiError(400, "The date is not valid");
        if (d <= Now) throw new ApiError(400, "The date must be in the future");
        if (t.Status != 1 || !Open(t)) throw new ApiError(400, $"The task {t.Title} can't be scheduled");
        t.Schedule = d;
        TaskLog(t, me, 2, $"{me.FullName} scheduled the task {t.Title} for {d:yyyy-MM-dd HH:mm} UTC");
    }
    void Worker(TaskItem t, User me)
    {
        if (me.Role != 4 && !Members(t).Contains(me.Id)) throw new ApiError(403, "You are not assigned to this task");
        if (!Open(t)) throw new ApiError(403, "The plan is not active");
    }
    public void Start(TaskItem t, User me)
    {
        Worker(t, me);
        if (t.Status != 2) throw new ApiError(403, $"The task {t.Title} can't be started now");
        (t.Status, t.InProgressDate, t.InProgressBy) = (3, Now, me.Id);
        TaskLog(t, me, 2, $"{me.FullName} started the task {t.Title}");
    }
    public void Complete(TaskItem t, User me)
    {
        Worker(t, me);
        if (t.Status is not (2 or 3)) throw new ApiError(403, $"The task {t.Title} can't be completed now");
        if (t.Status == 2) (t.InProgressDate, t.InProgressBy) = (Now, me.Id);
        (t.Status, t.CompletionDate, t.CompletedBy) = (4, Now, me.Id);
        TaskLog(t, me, 2, $"{me.FullName} completed the task {t.Title}");
    }
    public void Assistance(TaskItem t, User me, bool on)
    {
        Worker(t, me);
        if (t.Status is not (2 or 3)) throw new ApiError(403, $"The task {t.Title} is not open");
        t.Assistance = on;
        TaskLog(t, me, on ? 6 : 2, on ? $"{me.FullName} asked for assistance on the task {t.Title}" : $"{me.FullName} no longer needs assistance on the task {t.Title}");
        if (on)
            foreach (var s in Users.Where(u => u.ClientId == me.ClientId && u.Role == 4 && u.Id != me.Id).ToList())
                Inbox.Add(new Inbox { Id = NewId(), UserId = s.Id, Date = Now, Title = t.Title, Message = $"{me.FullName} needs assistance", APlanId = t.APlanId, TaskId = t.Id });
    }
    public void Repeat(TaskItem t, User me, bool on)
    {
        Supervisor(me, 403);
        if (!t.Repetitive || t.RepetitiveInstance) throw new ApiError(500, $"The task {t.Title} is not repetitive");
        if (!Open(t)) throw new ApiError(403, "The plan is not active");
        t.RepeatEnabled = on;
        NextInstance(t);
        TaskLog(t, me, 2, $"{me.FullName} {(on ? "enabled" : "disabled")} the repetition of the task {t.Title}");
    }
    public void MarkTaskNotificationsRead(TaskItem t, User me)
    {
        if (Members(t).Contains(me.Id)) t.Confirmed.Add(me.Id);
        foreach (var i in Inbox.Where(i => i.TaskId == t.Id && i.UserId == me.Id && i.ReadDate == null)) i.ReadDate = Now;
    }

    // Repetition: a repetitive task keeps one pending instance (inactive, scheduled at the next
    // occurrence of its days and hour); the timer activates it and makes the next one.
    void NextInstance(TaskItem master)
    {
        Tasks.RemoveAll(t => t.MasterId == master.Id && t.Status == 1);
        master.Schedule = null;
        if (!master.RepeatEnabled || !Open(master)) return;
        var when = NextOccurrence(master, Now);
        var i = Copy(master, new TaskItem { Id = NewId(), APlanId = master.APlanId, PlannedTaskId = master.PlannedTaskId, MasterId = master.Id, RepetitiveInstance = true });
        (i.Schedule, master.Schedule) = (when, when);
        Tasks.Add(i);
    }
    public static DateTimeOffset NextOccurrence(TaskBase t, DateTimeOffset now)
    {
        var days = (t.Periodicity ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(d => int.TryParse(d, out var n) ? n : -1).ToHashSet();
        var at = TimeSpan.TryParse(t.RepeatAt, CultureInfo.InvariantCulture, out var a) ? a : TimeSpan.Zero;
        for (var d = 0; ; d++)
        {
            var c = new DateTimeOffset(now.UtcDateTime.Date.AddDays(d) + at, TimeSpan.Zero);
            if (c > now && (days.Count == 0 || days.Contains((int)c.DayOfWeek))) return c;
        }
    }
    public void Tick()
    {
        foreach (var t in Tasks.Where(t => t.Status == 1 && t.Schedule <= Now && !(t.Repetitive && !t.RepetitiveInstance) && Open(t)).ToList())
        {
            ActivateTask(t, null);
            if (Tasks.FirstOrDefault(m => m.Id == t.MasterId) is { } master) NextInstance(master);
        }
    }

    // ---- edits shared by tasks and template tasks ----
    public void SetLocation(TaskBase t, User me, string? location, string? coordinates)
    {
        Supervisor(me, 403);
        var parts = (coordinates ?? "").Split(',');
        if (string.IsNullOrWhiteSpace(coordinates) && string.IsNullOrWhiteSpace(location)) (t.Location, t.Latitude, t.Longitude) = (null, null, null);
        else if (parts.Length == 2 && double.TryParse(parts[0], CultureInfo.InvariantCulture, out var lat) && double.TryParse(parts[1], CultureInfo.InvariantCulture, out var lng))
            (t.Location, t.Latitude, t.Longitude) = (location, lat, lng);
        else throw new ApiError(500, "The coordinates are not valid");
        EditLog(t, me, t.Latitude == null ? $"{me.FullName} removed the location of the task {t.Title}" : $"{me.FullName} set the location of the task {t.Title} to {location}");
    }
    public void SetDescription(TaskBase t, User me, string? description)
    {
        Supervisor(me, 403);
        t.Description = description ?? "";
        EditLog(t, me, $"{me.FullName} changed the description of the task {t.Title}");
    }
    public void Assign(TaskBase t, User me, IEnumerable<int> users, bool add)
    {
        Supervisor(me, 403);
        var ids = users.Where(id => Users.Any(u => u.Id == id && u.ClientId == me.ClientId)).Distinct().ToList();
        var changed = add ? ids.Where(id => !t.Users.Contains(id)).ToList() : ids.Where(t.Users.Contains).ToList();
        if (add) t.Users.AddRange(changed); else t.Users.RemoveAll(changed.Contains);
        if (changed.Count == 0) return;
        var names = string.Join(", ", changed.Select(id => User(id).FullName));
        EditLog(t, me, add ? $"{me.FullName} assigned {names} to the task {t.Title}" : $"{me.FullName} removed {names} from the task {t.Title}", add ? 1 : 3);
        if (add && t is TaskItem ti && ti.Status >= 2)
            foreach (var u in changed) Inbox.Add(new Inbox { Id = NewId(), UserId = u, Date = Now, Title = ti.Title, Message = "You were assigned to this task", APlanId = ti.APlanId, TaskId = ti.Id });
    }
    public void AssignGroups(TaskBase t, User me, IEnumerable<int> groups, bool add)
    {
        Supervisor(me, 403);
        foreach (var g in groups.Select(GroupOrNull).Where(g => g != null && g.ClientId == me.ClientId).Distinct().ToList())
        {
            if (add == t.Groups.Contains(g!.Id)) continue;
            if (add) t.Groups.Add(g.Id); else t.Groups.Remove(g.Id);
            EditLog(t, me, add ? $"{me.FullName} added the group {g.Name} to the task {t.Title}" : $"{me.FullName} removed the group {g.Name} from the task {t.Title}", add ? 1 : 3);
        }
    }
    void EditLog(TaskBase t, User me, string text, int action = 2)
    {
        if (t is TaskItem ti) TaskLog(ti, me, action, text); else PlannedLog((PlannedTask)t, me, action, text);
    }

    // ---- notifications ----
    public List<int> SaveDocs(List<Api.DocIn>? docs, List<int> keep)
    {
        var result = new List<int>();
        foreach (var d in docs ?? [])
            if (!string.IsNullOrEmpty(d.File?.Data)) result.Add(AddDoc(d.Name ?? $"file{d.File.Extension}", d.File.MimeType, d.File.Data).Id);
            else if (d.Id is int id && keep.Contains(id)) result.Add(id);
        return result;
    }
    public Send SendNotification(Notification n, User me, int method, int to, IEnumerable<int> users, IEnumerable<int> groups)
    {
        Supervisor(me);
        var gs = groups.Select(GroupOrNull).Where(g => g?.ClientId == me.ClientId).Select(g => g!).Distinct().ToList();
        var us = users.Where(id => Users.Any(u => u.Id == id && u.ClientId == me.ClientId)).Distinct().ToList();
        var recipients = us.Concat(gs.SelectMany(g => g.Users)).Distinct().Where(id => UserOrNull(id)?.Active == true).ToList();
        if (recipients.Count == 0) throw new ApiError(500, "Choose at least one user or group");
        var s = new Send { Id = NewId(), ClientId = n.ClientId, NotificationId = n.Id, Code = Code(), Title = n.Title, Message = n.Message, Docs = [.. n.Docs], Users = us, Groups = gs.Select(g => g.Id).ToList(), SentDate = Now, Method = method, To = to };
        Sends.Add(s);
        n.SentDate = s.SentDate;
        foreach (var u in recipients)
            Inbox.Add(new Inbox { Id = NewId(), UserId = u, SendId = s.Id, Date = s.SentDate, Title = s.Title, Message = s.Message, RequireResponse = n.WithResponse, ImageDocId = s.Docs.Count > 0 ? s.Docs[0] : null });
        return s;
    }

    // ---- chat ----
    public ChatMsg AddChat(TaskItem t, User me, string? code, string? message, Api.DocIn? doc, DateTimeOffset? date)
    {
        if (me.Role != 4 && !Members(t).Contains(me.Id)) throw new ApiError(403, "You are not assigned to this task");
        if (!Open(t)) throw new ApiError(403, "The plan is not active");
        if (string.IsNullOrWhiteSpace(message) && doc == null) throw new ApiError(500, "The message is empty");
        var m = new ChatMsg { Id = NewId(), TaskId = t.Id, UserId = me.Id, Code = string.IsNullOrEmpty(code) ? Guid.NewGuid().ToString() : code, Message = message, Created = date?.ToUniversalTime() ?? Now, ReadBy = [me.Id] };
        if (doc != null)
        {
            var name = doc.Name ?? doc.File?.Data ?? "file";
            m.DocId = AddDoc(name, doc.File?.MimeType, null, $"{BlobBase}/{Uri.EscapeDataString(name)}").Id;
            m.DocData = doc.File?.Data ?? name;
        }
        Chat.Add(m);
        return m;
    }
}
