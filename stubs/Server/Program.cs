// Stub server on loopback: a working replacement for the catch-log server, and stand-ins for the
// weather service, the fishing-times service and the action camera, answering from the data file given.
// Run: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 stubs/Server/data.json
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

string url = "http://127.0.0.1:5080", file = null;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
    else if (args[i].StartsWith("--urls=")) url = args[i][7..];
    else file = args[i];
}
StubServer.Build(url, file ?? Path.Combine(AppContext.BaseDirectory, "data.json")).Run();

public static class StubServer
{
    // A valid 1x1 PNG, served for every known image name.
    static readonly byte[] Png = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
    static readonly string[] Fields =
        { "description", "type", "weight", "city", "state", "conditions", "lure_bait", "notes", "image_name" };

    static IResult J(object o, int code = 200) =>
        Results.Text(JsonSerializer.Serialize(o), "application/json", Encoding.UTF8, code);

    static IResult Error(int code, string message) => J(new { error = new { code, message } }, code);

    static readonly IResult NoPlace = J(new { response = new { error = new {
        type = "querynotfound", description = "No cities match your search query" } } });

    static bool Same(JsonNode a, string b) => string.Equals((string)a, b, StringComparison.OrdinalIgnoreCase);

    static async Task<Dictionary<string, string>> Form(HttpRequest r)
    {
        if (r.HasFormContentType)
            return (await r.ReadFormAsync()).ToDictionary(k => k.Key, k => k.Value.ToString());
        string body = await new StreamReader(r.Body).ReadToEndAsync();
        return QueryHelpers.ParseQuery(body).ToDictionary(k => k.Key, k => k.Value.ToString());
    }

    public static WebApplication Build(string url, string dataFile)
    {
        var data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
        var users = data["users"].AsArray();
        var places = data["places"].AsArray().Select(p => p.AsObject()).ToList();
        string cameraPassword = (string)data["camera"]?["password"] ?? "";
        var camera = new Dictionary<string, int> { ["PW"] = 0, ["SH"] = 0 }; // power off, not recording, mode unknown

        var builder = WebApplication.CreateBuilder(new[] { "--hostBuilder:reloadConfigOnChange=false" });
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        app.Lifetime.ApplicationStarted.Register(() =>
            Console.WriteLine("stub server listening on " + string.Join(", ", app.Urls)));

        // ---- Catch log: Basic auth against the users; changes kept in memory ----
        IEnumerable<JsonObject> AllCatches() => users.SelectMany(u => u["catches"].AsArray()).Select(c => c.AsObject());

        JsonObject Auth(HttpRequest r)
        {
            string h = r.Headers.Authorization;
            if (h == null || !h.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return null;
            string s;
            try { s = Encoding.UTF8.GetString(Convert.FromBase64String(h[6..].Trim())); }
            catch (FormatException) { return null; }
            int c = s.IndexOf(':');
            if (c < 0) return null;
            return users.Select(u => u.AsObject()).FirstOrDefault(u =>
                (string)u["username"] == s[..c] && (string)u["password"] == s[(c + 1)..]);
        }

        IResult WithUser(HttpRequest r, Func<JsonObject, IResult> f)
        {
            lock (data)
            {
                var u = Auth(r);
                return u == null ? Error(401, "Incorrect username or password.") : f(u);
            }
        }

        JsonObject FindCatch(JsonObject u, int id) =>
            u["catches"].AsArray().Select(c => c.AsObject()).FirstOrDefault(c => (int)c["id"] == id);

        IResult NoCatch(int id) => Error(404, "No catch with id " + id + ".");

        app.MapGet("/user", (HttpRequest r) => WithUser(r, u =>
            J(new { data = new { username = (string)u["username"], email = (string)u["email"] } })));

        app.MapGet("/profile", (HttpRequest r) => WithUser(r, u => J(new { data = new {
            first_name = (string)u["first_name"], last_name = (string)u["last_name"],
            city = (string)u["city"], state = (string)u["state"], image_name = (string)u["image_name"] } })));

        app.MapGet("/catches", (HttpRequest r) => WithUser(r, u => J(new { data = u["catches"] })));

        app.MapPost("/catches/{id:int?}", async (HttpRequest r, int? id) =>
        {
            var form = await Form(r);
            return WithUser(r, u =>
            {
                JsonObject c;
                if (id == null)
                {
                    c = new JsonObject { ["id"] = AllCatches().Select(x => (int)x["id"]).DefaultIfEmpty(0).Max() + 1 };
                    foreach (var f in Fields) c[f] = "";
                    u["catches"].AsArray().Add(c);
                }
                else if ((c = FindCatch(u, id.Value)) == null) return NoCatch(id.Value);
                foreach (var f in Fields)
                    if (form.TryGetValue(f, out var v)) c[f] = v;
                return J(new { data = new { id = (int)c["id"] } });
            });
        });

        app.MapDelete("/catches/{id:int}", (HttpRequest r, int id) => WithUser(r, u =>
        {
            var c = FindCatch(u, id);
            if (c == null) return NoCatch(id);
            u["catches"].AsArray().Remove(c);
            return J(new { data = new { id } });
        }));

        app.MapGet("/assets/img/users/{name}", (string name) =>
        {
            lock (data) return users.Any(u => (string)u["image_name"] == name) ? Results.Bytes(Png, "image/png") : Results.NotFound();
        });
        app.MapGet("/assets/img/catches/{name}", (string name) =>
        {
            lock (data) return AllCatches().Any(c => (string)c["image_name"] == name) ? Results.Bytes(Png, "image/png") : Results.NotFound();
        });

        // ---- Weather service stand-in (places are read-only) ----
        JsonObject ByCity(string state, string city) =>
            places.FirstOrDefault(p => Same(p["state"], state) && Same(p["city"], city.Replace('_', ' ')));
        JsonObject ByZip(string zip) => places.FirstOrDefault(p => (string)p["zip"] == zip);

        app.MapGet("/api/{key}/astronomy/q/{state}/{city}.json", (string state, string city) =>
            ByCity(state, city) is { } p ? J(new { sun_phase = new { sunrise = p["sunrise"], sunset = p["sunset"] } }) : NoPlace);

        app.MapGet("/api/{key}/conditions/hourly/q/{state}/{city}.json", (string state, string city) =>
            ByCity(state, city) is { } p ? J(new
            {
                current_observation = new { temp_f = p["temp_f"], weather = p["weather"],
                    display_location = new { full = (string)p["city"] + ", " + (string)p["state"] } },
                hourly_forecast = p["hourly"].AsArray().Select(h => new {
                    FCTTIME = new { hour = (string)h["hour"] }, temp = new { english = (string)h["temp"] },
                    condition = (string)h["condition"] })
            }) : NoPlace);

        app.MapGet("/api/{key}/tide_{date}/q/{zip}.json", (string zip) =>
            ByZip(zip) is { } p ? J(new { tide = new { tideSummary = p["tides"].AsArray().Select(t => new {
                date = new { mday = (string)t["mday"], hour = (string)t["hour"], min = (string)t["min"] },
                data = new { type = (string)t["type"] } }) } }) : NoPlace);

        app.MapGet("/api/{key}/geolookup/q/{query}.json", (string query) =>
        {
            var ci = CultureInfo.InvariantCulture;
            var parts = query.Split(',');
            JsonObject p;
            if (parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, ci, out var lat)
                                  && double.TryParse(parts[1], NumberStyles.Float, ci, out var lon))
                p = places.MinBy(x =>
                {
                    double dy = (double)x["lat"] - lat, dx = ((double)x["lon"] - lon) * Math.Cos(lat * Math.PI / 180);
                    return dx * dx + dy * dy;
                });
            else p = ByZip(query);
            return p == null ? NoPlace : J(new { location = new {
                city = (string)p["city"], state = (string)p["state"], zip = (string)p["zip"],
                lat = ((double)p["lat"]).ToString(ci), lon = ((double)p["lon"]).ToString(ci) } });
        });

        // ---- Fishing-times stand-in ----
        app.MapGet("/cgi-bin/drs", (HttpRequest r) =>
            ByZip(r.Query["zip"]) is { } p ? J(new[] { p["fishing"] }) : J(Array.Empty<object>()));

        // ---- Action camera stand-in: t is the password, p one raw byte (%00/%01) ----
        IResult Camera(HttpRequest r, string cmd)
        {
            if (r.Query["t"] != cameraPassword) return Results.StatusCode(403);
            string s = r.Query["p"].ToString();
            int v = s.Length == 0 ? 0 : char.IsAsciiDigit(s[0]) ? int.Parse(s, CultureInfo.InvariantCulture) : s[0];
            lock (camera)
            {
                if (camera.TryGetValue(cmd, out int old) && old == v) return Results.Ok();
                camera[cmd] = v;
                Console.WriteLine("camera: " + cmd switch
                {
                    "PW" => v != 0 ? "power on" : "power off",
                    "CM" => "mode " + v,
                    _ => v != 0 ? "recording started" : "recording stopped"
                });
            }
            return Results.Ok();
        }
        app.MapGet("/bacpac/PW", (HttpRequest r) => Camera(r, "PW"));
        app.MapGet("/camera/CM", (HttpRequest r) => Camera(r, "CM"));
        app.MapGet("/bacpac/SH", (HttpRequest r) => Camera(r, "SH"));

        return app;
    }
}
