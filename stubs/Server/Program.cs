// Stands in for the app's backend: one ASP.NET Core server for its REST API, its chat functions and
// SignalR hub, and the Notification Hubs registrations. Run: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System.Text.Json;
using System.Text.RegularExpressions;

namespace zenvevan.Server;

public static class Program
{
    public static void Main(string[] args) => Build(args).Run();

    // Option: --urls (default http://127.0.0.1:5080).
    public static WebApplication Build(string[] args)
    {
        var b = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(b.Configuration["urls"])) b.WebHost.UseUrls("http://127.0.0.1:5080");
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        b.Services.AddSingleton(new Store(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        b.Services.AddSignalR();
        b.Services.AddHostedService<Ticker>();
        var app = b.Build();
        var db = app.Services.GetRequiredService<Store>();
        app.Use(async (c, next) =>
        {
            // Paths as the app joins them: any case, duplicate slashes, optional trailing slash.
            var p = Regex.Replace(c.Request.Path.Value ?? "/", "/{2,}", "/");
            c.Request.Path = p.Length > 1 ? p.TrimEnd('/') : p;
            db.Base = $"{c.Request.Scheme}://{c.Request.Host}/";
            try { await next(); }
            catch (ApiError e) when (!c.Response.HasStarted)
            {
                c.Response.StatusCode = e.Code;
                c.Response.ContentType = "text/plain; charset=utf-8";
                await c.Response.WriteAsync(e.Message);
            }
        });
        app.UseRouting();
        app.Use(async (c, next) =>
        {
            // The hub checks its own access token (TasksHub.OnConnectedAsync).
            if (!Open.Any(c.Request.Path.Value!.ToLowerInvariant().StartsWith))
                lock (db) c.Items["me"] = db.UserByToken(c.Request.Headers.Authorization.FirstOrDefault()) ?? throw new ApiError(401, "Session expired");
            await next();
        });
        Api.MapSecurity(app);
        Api.MapPlans(app);
        Api.MapTasks(app);
        Api.MapNotify(app);
        Api.MapChat(app);
        app.MapHub<TasksHub>("/hubs/tasks");
        return app;
    }

    static readonly string[] Open = ["/login", "/users/passwordreset", "/nh/", "/api/", "/files/", "/hubs/"];
}

// Runs what is due: scheduled activations and repetitions.
public class Ticker(Store db) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stop)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        while (await timer.WaitForNextTickAsync(stop))
            try { lock (db) db.Tick(); }
            catch (Exception e) { Console.Error.WriteLine($"schedule tick failed: {e}"); }
    }
}

public static partial class Api
{
    static readonly JsonSerializerOptions In = new(JsonSerializerDefaults.Web);
    static readonly JsonSerializerOptions Out = new() { PropertyNamingPolicy = null, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public record IdIn(int? Id, int? ItemId) { public int Value => Id ?? ItemId ?? 0; }
    public record FileIn(string? MimeType, string? Extension, string? Data);
    public record DocIn(int? Id, string? Name, FileIn? File);

    public static User Me(HttpContext c) => (User)c.Items["me"]!;
    public static IResult Json(object? o) => Results.Json(o, Out);
    public static IResult Text(string s) => Results.Text(s, "text/plain");

    // Bodies are read leniently: empty, "null" or unreadable JSON gives default.
    public static async Task<T?> Body<T>(HttpContext c)
    {
        var s = await new StreamReader(c.Request.Body).ReadToEndAsync();
        try { return string.IsNullOrWhiteSpace(s) ? default : JsonSerializer.Deserialize<T>(s, In); }
        catch (JsonException) { return default; }
    }
}
