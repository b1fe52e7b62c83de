// Stand-in for the ValneTra web service, which can't be had here: serves exactly the calls of the app's
// ServerAccess from data.json, kept in memory. The app reaches it as its HTTP proxy, so a request for any
// other host is answered 200, standing in for the internet that Reachability checks.
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;

namespace ValneTraServer
{
    public static class Program
    {
        public const string ApiHost = "api.live-service.example";

        public static void Main(string[] args)
        {
            Build(args, Load()).Run();
        }

        public static JsonObject Load()
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"))).AsObject();
        }

        public static WebApplication Build(string[] args, JsonObject data)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var gate = new SemaphoreSlim(1);

            // only the web service's host is served by its API; any other host is "the internet"
            app.Use(async (context, next) =>
            {
                if (!string.Equals(context.Request.Host.Host, ApiHost, StringComparison.OrdinalIgnoreCase))
                {
                    await context.Response.WriteAsync("OK");
                    return;
                }
                var user = FindCaller(data, context.Request.Headers.Authorization);
                if (user == null)
                {
                    context.Response.StatusCode = 401;
                    return;
                }
                context.Items["user"] = user;
                await gate.WaitAsync();
                try
                {
                    await next(context);
                }
                finally
                {
                    gate.Release();
                }
            });

            app.MapGet("/users", (HttpContext context, string mail, string pass) =>
            {
                var user = (JsonObject)context.Items["user"];
                return (string)user["mail"] == mail && (string)user["pass"] == pass ? Results.Json(user) : Results.NotFound();
            });

            app.MapGet("/users/{id:int}/trackers", (HttpContext context, int id) =>
                id == UserId(context) ? Results.Json(Trackers(data, id)) : Results.NotFound());

            app.MapGet("/trackers/{id:int}", (HttpContext context, int id) =>
            {
                var tracker = Trackers(data, UserId(context)).FirstOrDefault(t => (int)t["id"] == id);
                return tracker != null ? Results.Json(tracker) : Results.NotFound();
            });

            app.MapGet("/trackers/{id:int}/positions", (HttpContext context, int id, string minDateTime) =>
            {
                if (!Trackers(data, UserId(context)).Any(t => (int)t["id"] == id))
                    return Results.NotFound();
                var min = DateTime.ParseExact(minDateTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                return Results.Json(data["positions"].AsArray()
                    .Where(p => (int)p["trackerId"] == id && ((DateTime)p["timestamp"]).ToUniversalTime() >= min)
                    .ToList());
            });

            app.MapPut("/trackers/{id:int}", async (HttpContext context, int id) =>
            {
                var tracker = Trackers(data, UserId(context)).FirstOrDefault(t => (int)t["id"] == id);
                if (tracker == null)
                    return Results.NotFound();
                var body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()).AsObject();
                foreach (var name in new[] { "mode", "geofenceLatitude", "geofenceLongitude", "geofenceRadius" })
                    if (body[name] != null)
                        tracker[name] = body[name].DeepClone();
                return Results.NoContent();
            });

            app.MapPost("/pushTokens", async (HttpContext context) =>
            {
                var body = JsonNode.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync()).AsObject();
                if ((int)body["userId"] != UserId(context) || string.IsNullOrEmpty((string)body["value"]))
                    return Results.BadRequest();
                var tokens = (data["pushTokens"] ??= new JsonArray()).AsArray();
                var id = tokens.Count + 1;
                tokens.Add(new JsonObject { ["id"] = id, ["userId"] = UserId(context), ["deviceType"] = (string)body["deviceType"], ["value"] = (string)body["value"] });
                return Results.Created("http://" + ApiHost + "/pushTokens/" + id, null);
            });

            app.MapGet("/pushTokens/{id:int}/pushNotifications", (HttpContext context, int id) =>
            {
                var token = data["pushTokens"]?.AsArray().FirstOrDefault(t => (int)t["id"] == id);
                if (token == null || (int)token["userId"] != UserId(context))
                    return Results.NotFound();
                var trackerIds = Trackers(data, UserId(context)).Select(t => (int)t["id"]).ToList();
                var pending = data["pushNotifications"].AsArray();
                var handedOut = pending.Where(n => trackerIds.Contains((int)n["trackerId"])).ToList();
                foreach (var notification in handedOut)
                    pending.Remove(notification);
                return Results.Json(handedOut);
            });

            return app;
        }

        private static JsonObject FindCaller(JsonObject data, string authorization)
        {
            if (!AuthenticationHeaderValue.TryParse(authorization, out var header) || header.Scheme != "Basic" || header.Parameter == null)
                return null;
            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Parameter)).Split(':', 2);
            return data["users"].AsArray().Select(u => u.AsObject())
                .FirstOrDefault(u => credentials.Length == 2 && (string)u["mail"] == credentials[0] && (string)u["pass"] == credentials[1]);
        }

        private static int UserId(HttpContext context)
        {
            return (int)((JsonObject)context.Items["user"])["id"];
        }

        private static List<JsonObject> Trackers(JsonObject data, int userId)
        {
            return data["trackers"].AsArray().Select(t => t.AsObject()).Where(t => (int)t["userId"] == userId).ToList();
        }
    }
}
