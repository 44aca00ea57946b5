// Stands in for the app's backend: sign-in, profile, client users and groups, served files, and the
// Notification Hubs registrations (nh/...) with the app's registration/{tag} look-up.
namespace zenvevan.Server;

public static partial class Api
{
    record LoginIn(string? Email, string? Password);
    record PasswordIn(string? OldPassword, string? NewPassword);
    record ProfileIn(string? Name, string? Surname, bool? UpdateProfilePhoto, string? ProfilePhoto);
    record RegistrationIn(List<string>? Tags);

    public static void MapSecurity(WebApplication app)
    {
        app.MapPost("/login", async (HttpContext c, Store db) =>
        {
            var b = await Body<LoginIn>(c);
            lock (db)
            {
                var u = db.Users.FirstOrDefault(u => string.Equals(u.Email, b?.Email?.Trim(), StringComparison.OrdinalIgnoreCase) && u.Password == b?.Password)
                    ?? throw new ApiError(500, "The e-mail or the password is not correct");
                if (!u.Active) throw new ApiError(500, "This user is not active");
                u.LastLogin = db.Now;
                return Json(db.UserToken(u, db.NewToken(u)));
            }
        });

        app.MapPost("/users/passwordReset", (Store db, string? email) =>
        {
            lock (db)
            {
                var u = db.Users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase))
                    ?? throw new ApiError(500, "There is no user with this e-mail");
                (u.Password, u.MustChangePassword) = (Guid.NewGuid().ToString("N")[..8], true);
                db.Mails.Add((u.Email, $"Your temporary password is {u.Password}"));
                Console.WriteLine($"[mail to {u.Email}] Your temporary password is {u.Password}");
                return Text("A temporary password was sent to your e-mail");
            }
        });

        app.MapPost("/users/changePassword", async (HttpContext c, Store db) =>
        {
            var b = await Body<PasswordIn>(c);
            lock (db)
            {
                var u = Me(c);
                if (b?.OldPassword != u.Password) throw new ApiError(500, "The current password is not correct");
                if (string.IsNullOrWhiteSpace(b.NewPassword)) throw new ApiError(500, "The new password can't be empty");
                (u.Password, u.MustChangePassword) = (b.NewPassword, false);
                return Json(db.UserToken(u, c.Request.Headers.Authorization.ToString().Replace("Bearer ", "")));
            }
        });

        app.MapGet("/profile", (HttpContext c, Store db) =>
        {
            lock (db)
            {
                var u = Me(c);
                return Json(new
                {
                    id = u.Id, name = u.Name, surname = u.Surname, email = u.Email, phone = u.Phone,
                    client = new { id = u.ClientId, name = db.Clients.FirstOrDefault(x => x.Id == u.ClientId)?.Name },
                    department = new { id = 0, name = u.Department }, profilePhotoUrl = db.FileUrl(u.PhotoDocId) ?? "",
                });
            }
        });

        app.MapPost("/profile", async (HttpContext c, Store db) =>
        {
            var b = await Body<ProfileIn>(c);
            lock (db)
            {
                var u = Me(c);
                if (!string.IsNullOrWhiteSpace(b?.Name)) u.Name = b.Name.Trim();
                if (!string.IsNullOrWhiteSpace(b?.Surname)) u.Surname = b.Surname.Trim();
                if (b?.UpdateProfilePhoto == true)
                    u.PhotoDocId = string.IsNullOrEmpty(b.ProfilePhoto) ? null : db.AddDoc($"profile-{u.Id}.jpg", "image/jpeg", b.ProfilePhoto).Id;
                return Json(db.UserToken(u, c.Request.Headers.Authorization.ToString().Replace("Bearer ", "")));
            }
        });

        app.MapGet("/registration/{tag}", (Store db, string tag) =>
        {
            lock (db)
                return db.Registrations.Where(r => r.Tags.Contains(tag)).MaxBy(r => r.Updated) is { } r ? Json(r.Id) : Results.NotFound();
        });

        // Registrations here come from a JSON body that holds only tags, and the answer is JSON
        // with registrationId and tags. The Azure Notification Hubs registration REST API takes
        // and returns Atom XML entries that carry a platform device handle, and this stub keeps no
        // handle.
        app.MapPost("/nh/{hub}/registrations", async (HttpContext c, Store db, string hub) =>
        {
            var b = await Body<RegistrationIn>(c);
            lock (db)
            {
                var r = new Registration { Id = Guid.NewGuid().ToString("N"), Hub = hub, Tags = b?.Tags ?? [], Updated = db.Now };
                db.Registrations.Add(r);
                return RegistrationJ(r);
            }
        });
        app.MapGet("/nh/{hub}/registrations/{id}", (Store db, string hub, string id) =>
        {
            lock (db)
                return db.Registrations.FirstOrDefault(r => r.Hub == hub && r.Id == id) is { } r ? RegistrationJ(r) : Results.NotFound();
        });
        // An unknown id gives 404 here. The Notification Hubs PUT on registrations/{id} instead
        // creates the registration when it does not exist yet.
        app.MapPut("/nh/{hub}/registrations/{id}", async (HttpContext c, Store db, string hub, string id) =>
        {
            var b = await Body<RegistrationIn>(c);
            lock (db)
            {
                if (db.Registrations.FirstOrDefault(r => r.Hub == hub && r.Id == id) is not { } r) return Results.NotFound();
                (r.Tags, r.Updated) = (b?.Tags ?? [], db.Now);
                return RegistrationJ(r);
            }
        });

        app.MapGet("/files/{id:int}/{name}", (Store db, int id) =>
        {
            lock (db) return db.DocOrNull(id) is { Url: null } d ? Results.Bytes(d.Data, d.MimeType) : Results.NotFound();
        });

        app.MapGet("/clients/{clientId:int}/users", (HttpContext c, Store db, int clientId, int? roleId) =>
        {
            lock (db) return Json(db.Users.Where(u => u.ClientId == clientId && u.ClientId == Me(c).ClientId && (roleId == null || u.Role == roleId)).Select(u => db.UserJ(u)).ToList());
        });
        app.MapGet("/clients/{clientId:int}/groups", (HttpContext c, Store db, int clientId) =>
        {
            lock (db) return Json(db.Groups.Where(g => g.ClientId == clientId && g.ClientId == Me(c).ClientId).Select(g => db.GroupJ(g)).ToList());
        });
    }

    static IResult RegistrationJ(Registration r) => Json(new { registrationId = r.Id, tags = r.Tags });
}
