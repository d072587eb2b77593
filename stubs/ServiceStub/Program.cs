// Stand-in for the cloud teaching service (teacher, school, students, lessons, lesson records,
// login codes, notifications), its observation service (under /sok) and its sign-in. It is not
// the real service: it answers from data.json beside it and from what it was sent, keeps what it
// receives while it runs (GET /_state shows it), and refuses a call without a token it issued.
// Settings: --urls (default http://127.0.0.1:5080), AZURITE_BLOB (blob endpoint of Azurite,
// default http://127.0.0.1:10000/devstoreaccount1).
using System.Collections.Concurrent;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Serves a small HTTP API with ASP.NET Core minimal endpoints. A middleware answers 401 to any
// request whose Bearer token was not issued by /signin, except /signin, /_state and
// /sok/report/..., so a client must sign in first and send the id_token it gets. Handlers read
// fixed data from data.json and append what they receive to lists in one shared JObject under a
// single lock, which /_state returns. containerSas hands out the SAS strings, and on a container's
// first use it creates the container and uploads its sample blobs.
var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
var app = builder.Build();

JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
string blobEndpoint = Environment.GetEnvironmentVariable("AZURITE_BLOB") ?? "http://127.0.0.1:10000/devstoreaccount1";
// The storage emulator's published development account and key.
var devKey = new StorageSharedKeyCredential("devstoreaccount1", "Eby8djF68fZOymErkQaUDKoiSdiMVHT9EHtVF86pTJU9HHzoVc5UWYiRs5R4dw/L4HSREFDoq/CQRLkqfkJDOg==");

var tokens = new ConcurrentDictionary<string, JObject>();   // id_token -> teacher
var state = new JObject { ["lessons"] = new JArray(), ["lessonRecords"] = new JArray(), ["loginCodes"] = new JArray(), ["notifications"] = new JArray(), ["pushes"] = new JArray(), ["videos"] = new JArray() };
object stateLock = new object();

JObject teacherOf(HttpContext ctx)
{
    string auth = ctx.Request.Headers.Authorization.ToString();
    return auth.StartsWith("Bearer ") && tokens.TryGetValue(auth.Substring(7), out JObject t) ? t : null;
}

JObject school(string id) => data["schools"].Children<JObject>().FirstOrDefault(s => (string)s["id"] == id);

// A container is made on first use and filled with its sample blobs of data.json ("blobs").
string containerSas(string container, BlobContainerSasPermissions perms)
{
    var client = new BlobContainerClient(new Uri(blobEndpoint + "/" + container), devKey);
    if (client.CreateIfNotExists() != null && data["blobs"]?[container] is JObject samples)
        foreach (var blob in samples.Properties())
            client.GetBlobClient(blob.Name).Upload(BinaryData.FromString((string)blob.Value), true);
    var sas = new BlobSasBuilder(perms, DateTimeOffset.UtcNow.AddDays(1)) { BlobContainerName = container };
    return sas.ToSasQueryParameters(devKey).ToString();
}

// A class's student count and group count are counted from the student lists.
JObject withCounts(JObject cls)
{
    var c = (JObject)cls.DeepClone();
    var list = data["students"][(string)cls["stuListId"] ?? (string)cls["id"]] as JArray ?? new JArray();
    c["stuCnt"] = list.Count;
    c["grpCnt"] = list.Select(s => (string)s["groupId"]).Where(g => !string.IsNullOrEmpty(g)).Distinct().Count();
    return c;
}

JArray coursesWithCounts(JToken courses) => new JArray(courses.Children<JObject>().Select(c =>
{
    var cc = (JObject)c.DeepClone();
    cc["classes"] = new JArray(c["classes"].Children<JObject>().Select(withCounts));
    return cc;
}));

IResult json(object o, int status = 200) => Results.Text(JsonConvert.SerializeObject(o), "application/json", null, status);

async Task<JObject> body(HttpContext ctx)
{
    string text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
    return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
}

void keep(string list, JObject item)
{
    lock (stateLock) ((JArray)state[list]).Add(item);
}

app.Use(async (ctx, next) =>
{
    string path = ctx.Request.Path.Value;
    if (path != "/signin" && path != "/_state" && !path.StartsWith("/sok/report/") && teacherOf(ctx) == null)
    {
        ctx.Response.StatusCode = 401;
        await ctx.Response.WriteAsync("{\"error\":\"401\",\"message\":\"unknown token\"}");
        return;
    }
    await next();
});

// Sign-in stand-in: the login record (gene.ies_set) of a teacher of the data file.
app.MapPost("/signin", async (HttpContext ctx) =>
{
    var req = await body(ctx);
    var t = data["teachers"].Children<JObject>().FirstOrDefault(x => (string)x["login_id"] == (string)req["login_id"]);
    if (t == null) return json(new { error = "404", message = "unknown teacher" }, 404);
    string self = ctx.Request.Scheme + "://" + ctx.Request.Host;
    string idToken = Guid.NewGuid().ToString("N");
    tokens[idToken] = t;
    var s = school((string)t["school"]);
    bool writer = (bool?)t["school_writer"] == true;
    string schoolSas = containerSas((string)s["container"], writer ? BlobContainerSasPermissions.All : BlobContainerSasPermissions.Read | BlobContainerSasPermissions.List);
    return json(new
    {
        login_id = (string)t["login_id"],
        login_name = (string)t["login_name"],
        login_picture = (string)t["login_picture"],
        id_token = idToken,
        access_token = Guid.NewGuid().ToString("N"),
        school_now = (string)t["school"],
        school_period_now = (string)t["period"],
        host_now = JsonConvert.SerializeObject(new { url = self, sokmgr = self + "/sok" }),
        teacher_uri = blobEndpoint + "/" + (string)t["container"],
        teacher_sas = containerSas((string)t["container"], BlobContainerSasPermissions.All),
        school_uri = blobEndpoint + "/" + (string)s["container"],
        // A teacher who may write to the school container gets a writing school SAS, also
        // handed as school_sas_write.
        school_sas = schoolSas,
        school_sas_write = writer ? schoolSas : null,
        soklite = (bool?)t["soklite"] == true
    });
});

app.MapPost("/teacher/info", (HttpContext ctx) =>
{
    var t = teacherOf(ctx);
    var s = school((string)t["school"]);
    return json(new
    {
        schools = new[] { new { schoolId = (string)s["id"], name = (string)s["name"] } },
        courses = coursesWithCounts(t["courses"]),
        exams = t["exams"],
        blob_uri = blobEndpoint + "/" + (string)t["container"],
        blob_sas = containerSas((string)t["container"], BlobContainerSasPermissions.Read | BlobContainerSasPermissions.List)
    });
});

app.MapPost("/school/info", async (HttpContext ctx) =>
{
    var t = teacherOf(ctx);
    string code = (string)(await body(ctx))["school_code"];
    var s = school(code);
    if (s == null || code != (string)t["school"]) return json(new { error = "403", message = "not a teacher of school " + code }, 403);
    return json(new
    {
        periods = s["periods"], subjects = s["subjects"], grades = s["grades"],
        courses = coursesWithCounts(s["courses"]), exams = s["exams"],
        blob_uri = blobEndpoint + "/" + (string)s["container"],
        blob_sas = containerSas((string)s["container"], BlobContainerSasPermissions.Read | BlobContainerSasPermissions.List)
    });
});

app.MapPost("/students", async (HttpContext ctx) =>
{
    var t = teacherOf(ctx);
    var req = await body(ctx);
    if ((string)req["grant_type"] == "school" && (string)req["school_code"] != (string)t["school"])
        return json(new { error = "403", message = "not a teacher of school " + (string)req["school_code"] }, 403);
    string key = (string)req["stuListId"];
    if (string.IsNullOrEmpty(key)) key = (string)req["class_code"];
    var list = key == null ? null : data["students"][key];
    if (list == null) return json(new { error = "404", message = "no class " + key }, 404);
    return json(new { students = list });
});

app.MapPost("/lesson/create", async (HttpContext ctx) =>
{
    var req = await body(ctx);
    if (string.IsNullOrEmpty((string)req["lesson_scope"]) || string.IsNullOrEmpty((string)req["lesson_name"]))
        return json(new { error = "400", message = "lesson_scope and lesson_name are required" }, 400);
    string id = Guid.NewGuid().ToString();
    req["lesson_id"] = id;
    req["login_id"] = (string)teacherOf(ctx)["login_id"];
    keep("lessons", req);
    return json(new { lesson_id = id, message = "created" });
});

app.MapPost("/lesson-record/create", async (HttpContext ctx) =>
{
    var lesson = (await body(ctx))["lesson"] as JObject;
    if (lesson == null || string.IsNullOrEmpty((string)lesson["lesson_id"])) return json(new { error = "400", message = "lesson.lesson_id is required" }, 400);
    keep("lessonRecords", lesson);
    return json(new { lesson_id = (string)lesson["lesson_id"] });
});

app.MapPost("/lesson-record/update", async (HttpContext ctx) =>
{
    var req = await body(ctx);
    JObject rec;
    lock (stateLock) rec = state["lessonRecords"].Children<JObject>().LastOrDefault(r => (string)r["lesson_id"] == (string)req["lesson_id"]);
    if (rec == null) return json(new { error = "404", message = "no lesson record " + (string)req["lesson_id"] }, 404);
    lock (stateLock) rec["updates"] = new JArray((rec["updates"] as JArray ?? new JArray()).Append(req));
    return json(new { lesson_id = (string)req["lesson_id"] });
});

app.MapPost("/login/code", (HttpContext ctx) =>
{
    string code = Guid.NewGuid().ToString("N").Substring(0, 12);
    keep("loginCodes", new JObject { ["login_id"] = (string)teacherOf(ctx)["login_id"], ["code"] = code });
    return json(new { code });
});

app.MapPost("/notification/send", async (HttpContext ctx) =>
{
    var req = await body(ctx);
    keep("notifications", req);
    int n;
    lock (stateLock) n = ((JArray)state["notifications"]).Count;
    return json(new { indexNum = n, message = "sent" });
});

app.MapPost("/notification/push", async (HttpContext ctx) =>
{
    keep("pushes", await body(ctx));
    return json(new { message = "pushed" });
});

// Observation service stand-in.
app.MapPost("/sok/observation/info", async (HttpContext ctx) =>
{
    var req = await body(ctx);
    if ((string)req["school"] != (string)teacherOf(ctx)["school"]) return json(new { error = "403", message = "not a teacher of school " + (string)req["school"] }, 403);
    return json(data["observation"]);
});

app.MapPost("/sok/observation/video", async (HttpContext ctx) =>
{
    var form = await ctx.Request.ReadFormAsync();
    var file = form.Files["file"];
    if (file == null || file.Length == 0) return json(new { result = "fail", error = "400", message = "no zip" }, 400);
    using var ms = new MemoryStream();
    await file.CopyToAsync(ms);
    var entries = new System.IO.Compression.ZipArchive(new MemoryStream(ms.ToArray())).Entries.Select(e => e.FullName).ToArray();
    string id = Guid.NewGuid().ToString("N");
    keep("videos", new JObject { ["id"] = id, ["abbr"] = (string)form["abbr"], ["blobUri"] = (string)form["blobUri"], ["pass"] = (string)form["pass"], ["file"] = file.FileName, ["entries"] = new JArray(entries) });
    string self = ctx.Request.Scheme + "://" + ctx.Request.Host;
    return json(new { result = "success", sokradeoLink = self + "/sok/report/" + id + "?lang=en" });
});

app.MapGet("/sok/report/{id}", (string id) =>
{
    JObject v;
    lock (stateLock) v = state["videos"].Children<JObject>().FirstOrDefault(x => (string)x["id"] == id);
    return v == null ? Results.NotFound() : Results.Content("<html><body><h1>Record " + id + "</h1><p>" + string.Join("<br>", v["entries"].Select(e => (string)e)) + "</p></body></html>", "text/html");
});

app.MapGet("/_state", () => { lock (stateLock) return json(state); });

app.Run();
