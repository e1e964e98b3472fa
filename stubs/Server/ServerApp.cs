// Stands in for the app's REST server: the endpoints under /api/v1 that ServiceWS, Ferramentas and the
// pages' uploads call, and the uploaded files served back under /uploads.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BrileRen.Server;

public static class ServerApp
{
    static readonly JsonSerializerOptions Json = new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    // args as for the command line (e.g. --urls http://127.0.0.1:0); dataDir holds the uploads
    // (null: --data from args, else a new temp folder); seedPath null: seed.json beside the assembly.
    public static WebApplication Build(string[] args, string dataDir = null, string seedPath = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        }
        dataDir ??= builder.Configuration["data"] ?? Path.Combine(Path.GetTempPath(), "brileren-server-" + Guid.NewGuid().ToString("N"));
        seedPath ??= Path.Combine(AppContext.BaseDirectory, "seed.json");
        var store = new Store(seedPath, dataDir, Json);
        builder.Services.AddSingleton(store);

        var app = builder.Build();
        Map(app, store);
        return app;
    }

    static void Map(WebApplication app, Store store)
    {
        var api = app.MapGroup("/api/v1");

        api.MapPost("/auth/sign_in", async (HttpContext context) =>
        {
            string login = null;
            string password = null;
            if (context.Request.HasFormContentType)
            {
                var form = await context.Request.ReadFormAsync();
                login = form["login"];
                password = form["password"];
            }
            lock (store.Lock)
            {
                var session = store.SignIn(login, password);
                if (session == null)
                {
                    return Error(401, "Invalid login credentials. Please try again.");
                }
                context.Response.Headers["client"] = session.Client;
                context.Response.Headers["access-token"] = session.Token;
                context.Response.Headers["uid"] = session.Uid;
                context.Response.Headers["expiry"] = session.Expiry.ToString();
                return Send(session.Account.ToView());
            }
        });

        api.MapGet("/configuration/bases.json", () => Send(store.Seed.Bases));
        api.MapGet("/configuration/aircrafts.json", () => Send(store.Seed.Aircrafts));
        api.MapGet("/configuration/operators.json", () => Send(store.Seed.Operators));
        api.MapGet("/configuration/contractors.json", () => Send(store.Seed.Contractors));
        api.MapGet("/configuration/units", () => Send(store.Seed.Units));

        api.MapGet("/configuration/testimonies.json", () =>
        {
            lock (store.Lock)
            {
                return Send(store.Testimonies);
            }
        });

        api.MapPost("/configuration/testimonies.json", async (HttpRequest request) =>
        {
            var input = await ReadAsync(request);
            if (input == null)
            {
                return Error(400, "Unreadable body.");
            }
            var file = input.Files.FirstOrDefault(f => f.Name == "file") ?? input.Files.FirstOrDefault();
            if (file == null)
            {
                return Error(422, "file is required.");
            }
            var saved = await store.SaveAsync(file, request);
            lock (store.Lock)
            {
                var testimony = new Testimony
                {
                    Id = store.Testimonies.Count + 1,
                    Description = input.Get("description"),
                    Subtitle = input.Get("subtitle"),
                    Name = input.Get("name"),
                    Publish = false,
                    VideoOriginal = new Video { Url = saved.Url, Thumb = saved.Url },
                    CreatedAt = DateTime.Now,
                    VideoType = saved.VideoType,
                    ImageType = saved.ImageType,
                    AudioType = saved.AudioType
                };
                store.Testimonies.Add(testimony);
                return Send(testimony, 201);
            }
        });

        api.MapGet("/relprevs.json", (HttpRequest request) =>
        {
            lock (store.Lock)
            {
                var user = Identify(store, request);
                if (user == null)
                {
                    return Unauthorized();
                }
                var words = ((string)request.Query["keyword"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string code = ((string)request.Query["cod_uniq"] ?? "").Trim();
                var list = store.Relprevs
                    .Where(r => r.UserId == user.Id)
                    .Where(r => words.All(w => Contains(r.Subject, w) || Contains(r.Report, w) || Contains(r.Place, w)))
                    .Where(r => code == "" || Contains(r.CodUniq, code))
                    .OrderByDescending(r => r.Id)
                    .ToList();
                return Send(list);
            }
        });

        api.MapPost("/relprevs.json", (HttpRequest request) => CreateRelprevAsync(store, request, true, false));
        api.MapPost("/relprevs/create_anonymous.json", (HttpRequest request) => CreateRelprevAsync(store, request, false, false));
        api.MapPost("/relprevs/simplified.json", (HttpRequest request) => CreateRelprevAsync(store, request, true, true));
        api.MapPost("/relprevs/simplified_anonymous.json", (HttpRequest request) => CreateRelprevAsync(store, request, false, true));

        api.MapPost("/relprevs/anonymous_index.json", async (HttpRequest request) =>
        {
            var input = await ReadAsync(request);
            var hashIds = (input?.Json?["hash_ids"] as JsonArray)?
                .Select(n => n?.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : null)
                .Where(h => h != null)
                .ToList() ?? new List<string>();
            lock (store.Lock)
            {
                var list = hashIds.Select(store.FindRelprev).Where(r => r != null).Distinct().ToList();
                return Send(list);
            }
        });

        api.MapPost("/relprevs/search.json", async (HttpRequest request) =>
        {
            var input = await ReadAsync(request);
            lock (store.Lock)
            {
                var relprev = store.FindRelprev(input?.Get("hash_id"));
                return relprev == null ? Send(new { }) : Send(relprev);
            }
        });

        api.MapPost("/comments.json", async (HttpRequest request) =>
        {
            var input = await ReadAsync(request);
            lock (store.Lock)
            {
                var relprev = store.FindRelprev(input?.Get("hash_id"));
                if (relprev == null)
                {
                    return Send(new { }, 404);
                }
                var user = Identify(store, request);
                relprev.Comments.Add(new Comment
                {
                    HashId = relprev.HashId,
                    Description = input.Get("description"),
                    User = user?.ToView(),
                    CreatedAt = DateTime.Now
                });
                relprev.UpdatedAt = DateTime.Now;
                return Send(relprev);
            }
        });

        api.MapPost("/sms_cards", async (HttpRequest request) =>
        {
            var input = await ReadAsync(request);
            if (input == null)
            {
                return Error(400, "Unreadable body.");
            }
            var attachment = await SaveCardFileAsync(store, input, request);
            lock (store.Lock)
            {
                var now = DateTime.Now;
                var card = new SmsCard
                {
                    Id = store.SmsCards.Count + 1,
                    HashId = store.NewHashId(),
                    Status = "Aberto",
                    Deviation = Store.DeviationKeys.ToDictionary(k => k, k => (string)null),
                    AttchmentsUrl = attachment,
                    CreatedAt = now,
                    UpdatedAt = now
                };
                ApplyCard(store, card, input, true);
                store.SmsCards.Add(card);
                return Send(card, 201);
            }
        });

        api.MapGet("/sms_cards/{hashId}", (string hashId, HttpRequest request) =>
        {
            lock (store.Lock)
            {
                var card = store.FindCard(hashId);
                if (card == null)
                {
                    return Send(new { });
                }
                int.TryParse(request.Query["user_id"], out int userId);
                bool manager = store.Seed.Users.Any(u => u.Id == userId && u.Manager);
                return Send(new { sms_card = card, sms_manager = manager });
            }
        });

        api.MapPost("/sms_cards/{id:int}", async (int id, HttpRequest request) =>
        {
            lock (store.Lock)
            {
                if (Identify(store, request) == null)
                {
                    return Unauthorized();
                }
            }
            var input = await ReadAsync(request);
            if (input == null)
            {
                return Error(400, "Unreadable body.");
            }
            var attachment = await SaveCardFileAsync(store, input, request);
            lock (store.Lock)
            {
                var card = store.SmsCards.FirstOrDefault(c => c.Id == id);
                if (card == null)
                {
                    return Send(new { }, 404);
                }
                ApplyCard(store, card, input, false);
                if (attachment != null)
                {
                    card.AttchmentsUrl = attachment;
                }
                card.UpdatedAt = DateTime.Now;
                return Send(card);
            }
        });

        app.MapGet("/uploads/{name}", (string name) =>
        {
            string path = Path.Combine(store.UploadsDir, Path.GetFileName(name));
            if (!File.Exists(path))
            {
                return Results.NotFound();
            }
            return Results.File(path, store.ContentType(path), enableRangeProcessing: true);
        });
    }

    static async Task<IResult> CreateRelprevAsync(Store store, HttpRequest request, bool identified, bool simplified)
    {
        Account user = null;
        if (identified)
        {
            lock (store.Lock)
            {
                user = Identify(store, request);
            }
            if (user == null)
            {
                return Unauthorized();
            }
        }
        var input = await ReadAsync(request);
        if (input == null)
        {
            return Error(400, "Unreadable body.");
        }
        var attachments = new List<Attachment>();
        foreach (var file in input.Files)
        {
            attachments.Add(await store.SaveAsync(file, request));
        }
        lock (store.Lock)
        {
            var now = DateTime.Now;
            string aircraftId = input.Get("configuration_aircraft_id");
            string baseId = input.Get("configuration_base_id");
            string contractorId = input.Get("configuration_contractor_id");
            var relprev = new Relprev
            {
                Id = store.Relprevs.Count + 1,
                CodUniq = store.NewCodUniq(),
                HashId = store.NewHashId(),
                Status = "Aberto",
                Subject = input.Get("subject"),
                Place = input.Get("place"),
                EventDate = Store.NormaliseDate(input.Get("event_date")),
                EventTime = Store.NormaliseTime(input.Get("event_time")),
                ConfigurationAircraft = store.Seed.Aircrafts.FirstOrDefault(a => a.Id.ToString() == aircraftId),
                ConfigurationBase = store.Seed.Bases.FirstOrDefault(b => b.Id.ToString() == baseId),
                ConfigurationContractor = store.Seed.Contractors.FirstOrDefault(c => c.Id.ToString() == contractorId),
                OtherContractor = input.Get("other_contractor"),
                PersonnelInvolved = input.Get("personnel_involved"),
                Report = input.Get("report"),
                Name = input.Get("name"),
                Attachments = attachments,
                User = user?.ToView(),
                UserId = user?.Id ?? 0,
                CreatedAt = now,
                UpdatedAt = now
            };
            // A simplified report carries no date: it is taken as happening when it is sent.
            if (simplified && relprev.EventDate == null)
            {
                relprev.EventDate = now.ToString("yyyy-MM-dd");
                relprev.EventTime = now.ToString("HH:mm");
            }
            store.Relprevs.Add(relprev);
            return Send(relprev, 201);
        }
    }

    static async Task<Attachment> SaveCardFileAsync(Store store, Incoming input, HttpRequest request)
    {
        var file = input.Files.FirstOrDefault(f => f.Name == "observation_file")
            ?? input.Files.FirstOrDefault(f => f.Name == "recommendation_file")
            ?? input.Files.FirstOrDefault();
        Attachment attachment = null;
        foreach (var each in input.Files)
        {
            var saved = await store.SaveAsync(each, request);
            if (each == file)
            {
                attachment = saved;
            }
        }
        return attachment;
    }

    // Sets the card's fields from what was sent; on an update, only the fields that were sent.
    static void ApplyCard(Store store, SmsCard card, Incoming input, bool creating)
    {
        void Set(string key, Action<string> set)
        {
            if (creating || input.Has(key))
            {
                set(input.Get(key));
            }
        }
        Set("observation", v => card.Observation = v);
        Set("recommendation", v => card.Recommendation = v);
        Set("risk_analysis_id", v => card.RiskAnalysisId = v);
        Set("configuration_unit_id", v =>
        {
            card.ConfigurationUnitId = v;
            card.ConfigurationUnit = store.Seed.Units.FirstOrDefault(u => u.Id.ToString() == v);
        });
        Set("place", v => card.Place = v);
        Set("area_management", v => card.AreaManagement = v);
        Set("event_date", v => card.EventDate = Store.NormaliseDate(v));
        Set("event_hour", v => card.EventHour = Store.NormaliseTime(v));
        Set("observator", v => card.Observator = v);
        Set("number_of_people", v => card.NumberOfPeople = v);
        Set("number_of_deviations", v => card.NumberOfDeviations = v);
        foreach (var key in Store.DeviationKeys)
        {
            Set("deviation[" + key + "]", v => card.Deviation[key] = v);
        }
    }

    static Account Identify(Store store, HttpRequest request)
    {
        return store.Identify(request.Headers["client"], request.Headers["access-token"], request.Headers["uid"]);
    }

    static bool Contains(string text, string part)
    {
        return text != null && text.Contains(part, StringComparison.CurrentCultureIgnoreCase);
    }

    // Serialised at once, inside the caller's lock, so the answer is what was stored then.
    static IResult Send(object value, int status = 200)
    {
        return Results.Text(JsonSerializer.Serialize(value, Json), "application/json; charset=utf-8", null, status);
    }

    static IResult Error(int status, string message)
    {
        return Send(new { errors = new[] { message } }, status);
    }

    static IResult Unauthorized()
    {
        return Error(401, "You need to sign in or sign up before continuing.");
    }

    // What a request sent: form fields and files (multipart or url-encoded) or a JSON object, its
    // nested objects flattened the way forms name them (deviation[a1]). Empty values count as null.
    class Incoming
    {
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();
        public List<IFormFile> Files { get; } = new List<IFormFile>();
        public JsonNode Json { get; set; }

        public string Get(string key)
        {
            return Fields.TryGetValue(key, out var value) ? value : null;
        }

        public bool Has(string key)
        {
            return Fields.ContainsKey(key);
        }
    }

    static async Task<Incoming> ReadAsync(HttpRequest request)
    {
        var input = new Incoming();
        if (request.HasFormContentType)
        {
            var form = await request.ReadFormAsync();
            foreach (var field in form)
            {
                input.Fields[field.Key] = Clean(field.Value.ToString());
            }
            input.Files.AddRange(form.Files);
            return input;
        }
        string text;
        using (var reader = new StreamReader(request.Body))
        {
            text = await reader.ReadToEndAsync();
        }
        if (string.IsNullOrWhiteSpace(text))
        {
            return input;
        }
        try
        {
            input.Json = JsonNode.Parse(text);
        }
        catch (JsonException)
        {
            return null;
        }
        if (input.Json is JsonObject obj)
        {
            Flatten(obj, "", input.Fields);
        }
        return input;
    }

    static void Flatten(JsonObject obj, string prefix, Dictionary<string, string> fields)
    {
        foreach (var (key, node) in obj)
        {
            string name = prefix == "" ? key : prefix + "[" + key + "]";
            if (node is JsonObject inner)
            {
                Flatten(inner, name, fields);
            }
            else if (node is JsonValue value)
            {
                fields[name] = Clean(value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString());
            }
            else if (node == null)
            {
                fields[name] = null;
            }
        }
    }

    static string Clean(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }
}
