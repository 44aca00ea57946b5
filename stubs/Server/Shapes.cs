// Stands in for the app's backend: the JSON shapes of its answers, with the names the app's models read.
using System.Globalization;

namespace zenvevan.Server;

public partial class Store
{
    static string Elapsed(TimeSpan t) => $"{(int)t.TotalHours:00}:{t.Minutes:00}:{t.Seconds:00}";
    object ClientJ(int id) => new { id, name = Clients.FirstOrDefault(c => c.Id == id)?.Name };

    public object? UserJ(User? u, bool groups = true) => u == null ? null : new
    {
        id = u.Id, name = u.Name, surname = u.Surname, fullName = u.FullName, email = u.Email, phone = u.Phone, address = u.Address,
        active = u.Active, role = new { id = u.Role, name = u.Role == 4 ? "Supervisor" : u.Role == 3 ? "User" : "Administrator" },
        mustChangePassword = u.MustChangePassword, profilePhotoUrl = FileUrl(u.PhotoDocId) ?? "", clientId = u.ClientId, client = ClientJ(u.ClientId),
        department = new { id = 0, name = u.Department }, creationDate = u.Created, lastLogin = u.LastLogin,
        groupList = groups ? GroupsOf(u.Id).Select(g => GroupJ(g, false)).ToList() : [],
    };
    public object UserToken(User u, string token) => new { token, user = UserJ(u) };

    public object GroupJ(Group g, bool users = true) => new
    {
        id = g.Id, name = g.Name, client = ClientJ(g.ClientId),
        userList = users ? g.Users.Select(id => UserOrNull(id)).Where(u => u != null).Select(u => UserJ(u, false)).ToList() : [],
    };

    public object DocJ(Doc d, string? data = null) =>
        new { id = d.Id, name = d.Name, fileUrl = FileUrl(d.Id), creationDate = d.Created, file = new { id = d.Id, mimeType = d.MimeType, extension = Path.GetExtension(d.Name), data } };
    List<object> DocsJ(IEnumerable<int> ids) => ids.Select(id => DocOrNull(id)).Where(d => d != null).Select(d => DocJ(d!)).ToList();

    public object PlanJ(Plan p) => new
    {
        id = p.Id, name = p.Name, description = p.Description, type = p.Type, creationDate = p.Created, client = ClientJ(p.ClientId),
        creator = new { id = p.CreatorId, name = UserOrNull(p.CreatorId)?.FullName }, documentList = DocsJ(p.Docs),
        taskCount = PlannedTasks.Count(t => t.PlanId == p.Id), order = p.Order,
    };

    Dictionary<string, object?> TaskBaseJ(TaskBase t) => new()
    {
        ["id"] = t.Id, ["title"] = t.Title, ["description"] = t.Description, ["completionTime"] = t.CompletionTime, ["autoActivate"] = t.AutoActivate,
        ["location"] = t.Location, ["latitude"] = t.Latitude, ["longitude"] = t.Longitude,
        ["coordinates"] = t.Latitude == null ? null : string.Create(CultureInfo.InvariantCulture, $"{t.Latitude},{t.Longitude}"),
        ["userList"] = t.Users.Select(id => UserOrNull(id)).Where(u => u != null).Select(u => UserJ(u)).ToList(),
        ["groupList"] = t.Groups.Select(GroupOrNull).Where(g => g != null).Select(g => GroupJ(g!)).ToList(),
        ["documentList"] = DocsJ(t.Docs), ["tags"] = string.Join(",", t.Tags), ["tagList"] = t.Tags, ["schedule"] = t.Schedule,
        ["repetitive"] = t.Repetitive, ["periodicity"] = t.Periodicity, ["repeatEnabled"] = t.RepeatEnabled,
        // The hour of the repetition, as the UTC date-time of its next occurrence.
        ["repeatAt"] = t.Repetitive && t.RepeatAt != null ? NextOccurrence(t, Now) : null,
        ["totalUsers"] = Members(t).Count(),
    };

    public Dictionary<string, object?> PlannedJ(PlannedTask t)
    {
        var j = TaskBaseJ(t);
        j["plan"] = new { id = t.PlanId, name = Plans.FirstOrDefault(p => p.Id == t.PlanId)?.Name };
        (j["plannedTaskId"], j["isPlanned"], j["status"]) = (t.Id, true, 1);
        return j;
    }

    bool IsOverdue(TaskItem t) => t.CompletionTime > 0 && t.InProgressDate != null && ((t.CompletionDate ?? Now) - t.InProgressDate.Value).TotalMinutes > t.CompletionTime;

    public Dictionary<string, object?> TaskJ(TaskItem t, User me, bool withPlan = false)
    {
        var j = TaskBaseJ(t);
        var members = Members(t).ToList();
        var confirmed = members.Count(t.Confirmed.Contains);
        var chat = Chat.Where(m => m.TaskId == t.Id).ToList();
        j["plannedTaskId"] = t.PlannedTaskId; j["isPlanned"] = false; j["status"] = t.Status;
        j["activatedByUser"] = UserJ(UserOrNull(t.ActivatedBy)); j["activationDate"] = t.ActivationDate;
        j["inProgressByUser"] = UserJ(UserOrNull(t.InProgressBy)); j["inProgressDate"] = t.InProgressDate;
        j["completedByUser"] = UserJ(UserOrNull(t.CompletedBy)); j["completionDate"] = t.CompletionDate;
        j["completeTime"] = t.CompletionDate != null && t.InProgressDate != null ? Elapsed(t.CompletionDate.Value - t.InProgressDate.Value) : null;
        j["assistanceRequired"] = t.Assistance; j["repetitiveInstance"] = t.RepetitiveInstance; j["isOverdue"] = IsOverdue(t);
        j["userConfirmation"] = confirmed == 0 ? 0 : confirmed == members.Count ? 2 : 1;
        j["totalChatMessages"] = chat.Count; j["totalUnreadChatMessages"] = chat.Count(m => !m.ReadBy.Contains(me.Id));
        if (withPlan) j["activatedPlan"] = APlanJ(APlan(t.APlanId));
        return j;
    }

    public Dictionary<string, object?> APlanJ(APlan ap)
    {
        var ts = Tasks.Where(t => t.APlanId == ap.Id).ToList();
        int Count(Func<TaskItem, bool> f) => ts.Count(f);
        var end = ap.CompletionDate ?? ap.CancellationDate ?? Now;
        var o = new
        {
            id = ap.Id, name = ap.Name, description = ap.Description, type = ap.Type,
            plan = Plans.FirstOrDefault(p => p.Id == ap.PlanId) is { } p ? PlanJ(p) : null, client = ClientJ(ap.ClientId), status = ap.Status,
            activatedBy = UserJ(UserOrNull(ap.ActivatedBy)), activationDate = ap.ActivationDate,
            cancelledBy = UserJ(UserOrNull(ap.CancelledBy)), cancellationDate = ap.CancellationDate,
            completedBy = UserJ(UserOrNull(ap.CompletedBy)), completionDate = ap.CompletionDate, cancellationReason = ap.Reason,
            documentList = DocsJ(ap.Docs),
            TasksCount = ts.Count,
            activeTasksCount = Count(t => t.Status >= 2), completedTasksCount = Count(t => t.Status == 4),
            inProgressTasksCount = Count(t => t.Status == 3), inactiveTasksCount = Count(t => t.Status == 1),
            assistanceRequiredTasksCount = Count(t => t.Assistance), assistanceRequiredInProgressTasksCount = Count(t => t.Assistance && t.Status == 3),
            assistanceRequiredCompletedTasksCount = Count(t => t.Assistance && t.Status == 4),
            overdueTasksCount = Count(IsOverdue), overdueInProgressTasksCount = Count(t => IsOverdue(t) && t.Status == 3),
            overdueCompletedTasksCount = Count(t => IsOverdue(t) && t.Status == 4),
            completionTime = ts.Where(t => !t.RepetitiveInstance).Sum(t => t.CompletionTime),
            completionElapsedTime = ap.CompletionDate != null ? Elapsed(ap.CompletionDate.Value - ap.ActivationDate) : null,
            cancellationElapsedTime = ap.CancellationDate != null ? Elapsed(ap.CancellationDate.Value - ap.ActivationDate) : null,
            activeTime = (int)(end - ap.ActivationDate).TotalMinutes,
            repetitive = ts.Any(t => t.Repetitive),
            repeatEnabled = ts.Any(t => t.Repetitive && !t.RepetitiveInstance && t.RepeatEnabled),
        };
        // The app reads both "TasksCount" and "tasksCount", which one anonymous type can't serialize.
        var j = o.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(o));
        j["tasksCount"] = ts.Count;
        return j;
    }

    public object LogJ(LogEntry l) => new
    {
        id = l.Id, user = UserJ(UserOrNull(l.UserId)), Action = l.Action, date = l.Date, keyResource = l.Text,
        groupList = l.UserId is int u ? GroupsOf(u).Select(g => GroupJ(g, false)).ToList() : [],
    };

    public object NotificationJ(Notification n) => new
    {
        id = n.Id, code = n.Code, title = n.Title, message = n.Message, withResponse = n.WithResponse, creationDate = n.Created,
        sentDate = n.SentDate, clientId = n.ClientId, userId = n.CreatorId, documentList = DocsJ(n.Docs),
    };

    public object SendJ(Send s) => new
    {
        id = s.Id, notificationId = s.NotificationId, title = s.Title, message = s.Message, sentDate = s.SentDate, code = s.Code,
        notification = NotificationJ(Notifications.First(n => n.Id == s.NotificationId)), sendMethod = s.Method, sendTo = s.To,
        documentList = DocsJ(s.Docs), groupList = s.Groups.Select(GroupOrNull).Where(g => g != null).Select(g => GroupJ(g!)).ToList(),
        userList = s.Users.Select(id => UserOrNull(id)).Where(u => u != null).Select(u => UserJ(u)).ToList(),
        notificationSendUserList = Inbox.Where(i => i.SendId == s.Id).Select(SendUserJ).ToList(),
    };

    // One recipient of a send; its date and message are those of the recipient's last step (sent, read,
    // answered): the sent history shows the message as the entry's text.
    public object SendUserJ(Inbox i) => new
    {
        id = i.Id, notificationSendId = i.SendId, userId = i.UserId, date = i.ResponseDate ?? i.ReadDate ?? i.Date, response = i.Response,
        user = UserJ(UserOrNull(i.UserId)), requireResponse = i.RequireResponse, readDate = i.ReadDate,
        message = Who(UserOrNull(i.UserId)) + (i.Response is bool r ? $" answered {(r ? "yes" : "no")}" : i.ReadDate != null ? " read the notification" : " received the notification"),
    };

    public object InboxJ(Inbox i, User me) => new
    {
        id = i.Id, title = i.Title, message = i.Message, image = FileUrl(i.ImageDocId), sendDate = i.Date, response = i.Response,
        requireResponse = i.RequireResponse, readDate = i.ReadDate,
        activatedPlan = i.TaskId == null && APlans.FirstOrDefault(a => a.Id == i.APlanId) is { } ap ? APlanJ(ap) : null,
        task = Tasks.FirstOrDefault(t => t.Id == i.TaskId) is { } t ? TaskJ(t, me, true) : null,
    };

    public object ChatJ(ChatMsg m) => new
    {
        id = m.Id, message = m.Message, code = m.Code, user = UserJ(UserOrNull(m.UserId), false),
        document = DocOrNull(m.DocId) is { } d ? DocJ(d, m.DocData) : null,
        task = new { id = m.TaskId, title = Tasks.FirstOrDefault(t => t.Id == m.TaskId)?.Title }, creationDate = m.Created,
    };
}
