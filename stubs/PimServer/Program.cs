// Stand-in of the PIM web server (this product's server, not among the files): the /api/v1 endpoints PIMtools call,
// over HTTPS on localhost:44399, and the enrichment (Anreicherung.cs). Pictures and logos are files under the folder given with --dir; their rows are in
// the MariaDB database given with --db. Start: .ci/pimserver-start. Basic auth and tokens are accepted as sent.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using PimServer;

var builder = WebApplication.CreateBuilder(args);
var baseDir = builder.Configuration["dir"] ?? throw new ArgumentException("--dir fehlt");
var db = new Db(builder.Configuration["db"] ?? throw new ArgumentException("--db fehlt"));
var cert = X509Certificate2.CreateFromPemFile(builder.Configuration["cert"], builder.Configuration["key"]);
var port = int.Parse(builder.Configuration["port"] ?? "44399");
builder.WebHost.ConfigureKestrel(k => k.ListenLocalhost(port, l => l.UseHttps(cert)));
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

var pictures = new PictureFiles(baseDir, "PIMBILD");
var logos = new PictureFiles(baseDir, "Logos");
const string NotFound = "image file not found on server";

// GET: the stored file of a picture (every size is the original here); 404 with NotFound's text if there is none.
IResult Serve(PictureFiles files, string file)
{
    var path = files.Find(PictureFiles.ToSqlId(file));
    return path == null ? Results.Text(NotFound, statusCode: 404) : Results.File(File.ReadAllBytes(path), "image/jpeg");
}

// POST (multipart form): stores the sent file for the row file= and sets the row's Type.
async Task<IResult> Store(PictureFiles files, string table, HttpRequest request, string file)
{
    var id = PictureFiles.ToSqlId(file);
    var form = await request.ReadFormAsync();
    if (id == 0 || form.Files.Count == 0)
        return Results.Text("file= und eine Datei werden gebraucht", statusCode: 400);
    using var data = new MemoryStream();
    await form.Files[0].CopyToAsync(data);
    var bytes = data.ToArray();
    var type = PictureFiles.ImageType(bytes);
    if (type == null)
        return Results.Text("unsupported image format", statusCode: 415);
    if (db.Execute($"UPDATE `{table}` SET `Type`=@t, `ChangedAt`=UTC_TIMESTAMP() WHERE `ID`=@id", ("@t", type), ("@id", id)) == 0)
        return Results.Text("no picture with this id", statusCode: 404);
    files.Store(id, bytes, ".jpg");
    return Results.Json(new { data = PictureFiles.ToFileId(id) + ".jpg" });
}

app.MapGet("/api/v1/Picture", (string file) => Serve(pictures, file));
app.MapPost("/api/v1/Picture", (HttpRequest request, string file) => Store(pictures, "VariationPicture", request, file));
app.MapGet("/api/v1/Logo", (string file) => Serve(logos, file));
app.MapPost("/api/v1/Logo", (HttpRequest request, string file) => Store(logos, "LieferantenLogoPic", request, file));

// The picture URLs of a GTIN's variations: main picture first, then by Index.
app.MapGet("/api/v1/pictures", (HttpRequest request, long gtin) =>
{
    var ids = db.Column<long>("SELECT p.`ID` FROM `VariationPicture` p JOIN `ArtikelVariation` v ON v.`ID`=p.`ForeignKey` " +
        "WHERE v.`GTIN`=@gtin AND p.`IsEnabled`=1 AND p.`Type` IS NOT NULL ORDER BY p.`IstHauptbild` DESC, p.`Index`, p.`ID`", ("@gtin", gtin));
    var root = $"{request.Scheme}://{request.Host}/api/v1/Picture?file=";
    return Results.Json(new { data = ids.Select(id => root + PictureFiles.ToFileId(id) + ".jpg") });
});

// ImportTool's upload: a new picture row of the GTIN's variation (the first one becomes its main picture), then the file.
app.MapPost("/api/v1/pictures", async (HttpRequest request, long gtin, string filename) =>
{
    var variation = db.Column<long>("SELECT `ID` FROM `ArtikelVariation` WHERE `GTIN`=@gtin LIMIT 1", ("@gtin", gtin));
    if (variation.Count == 0)
        return Results.Text("no variation with this gtin", statusCode: 404);
    var count = db.Column<long>("SELECT COUNT(*) FROM `VariationPicture` WHERE `ForeignKey`=@v", ("@v", variation[0]))[0];
    var id = db.Insert("INSERT INTO `VariationPicture` (`ForeignKey`,`Name`,`Index`,`IstHauptbild`,`IsEnabled`,`AddedAt`) VALUES (@v,@n,@i,@h,1,UTC_TIMESTAMP())",
        ("@v", variation[0]), ("@n", filename), ("@i", count), ("@h", count == 0));
    return await Store(pictures, "VariationPicture", request, PictureFiles.ToFileId(id));
});

// FTPImageReuploader: input.csv holds picture IDs, one a line; each stored picture goes again to ftp://Server/Path/.
app.MapPost("/api/v1/ReuploadImages", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    using var reader = new StreamReader(form.Files[0].OpenReadStream());
    int done = 0, missing = 0;
    for (var line = await reader.ReadLineAsync(); line != null; line = await reader.ReadLineAsync())
    {
        var path = string.IsNullOrWhiteSpace(line) ? null : pictures.Find(PictureFiles.ToSqlId(line.Trim()));
        if (path == null)
        {
            missing++;
            continue;
        }
        Anreicherung.FtpUpload(form["Server"], form["Path"], form["User"], form["Password"], line.Trim() + Path.GetExtension(path), File.ReadAllBytes(path));
        done++;
    }
    return Results.Json(new { data = new { uploaded = done, notFound = missing } });
});

// Enrichment (see Anreicherung.cs). v1 (AnreicherungTool): one block of CSV rows in the format type=; answers the
// enriched rows as CSV; with the form fields Server/Path (FTPBilder) their pictures go to that FTP folder as a server
// task, with RemoteAnereicherungServer/Path/User/Password the enriched rows go as a CSV file to that FTP folder as
// another; the tasks' IDs are in the answer's header PIM-Servertasks.
var anreicherung = new Anreicherung(db, pictures);
app.MapPost("/api/v1/Anreicherung", async (HttpRequest request, HttpResponse response, string type) =>
{
    var form = await request.ReadFormAsync();
    if (!Anreicherung.IsFormat(type) || form.Files.Count == 0)
        return Results.Text("type= (ein Format) und eine Datei werden gebraucht", statusCode: 400);
    using var reader = new StreamReader(form.Files[0].OpenReadStream(), System.Text.Encoding.UTF8);
    var rows = anreicherung.Enrich(type, reader, $"{request.Scheme}://{request.Host}/api/v1/Picture?file=");
    var taskIds = new System.Collections.Generic.List<string>();
    if (!string.IsNullOrWhiteSpace(form["Server"]))
        taskIds.Add(anreicherung.UploadPicturesTask(Anreicherung.PictureFileNames(type, rows), form["Server"], form["Path"], form["User"], form["Password"]).ToString());
    if (!string.IsNullOrWhiteSpace(form["RemoteAnereicherungServer"]))
        taskIds.Add(anreicherung.UploadCsvTask(Anreicherung.ToCsv(rows), form["InputFile"], form["RemoteAnereicherungServer"], form["RemoteAnereicherungPath"],
            form["RemoteAnereicherungUser"], form["RemoteAnereicherungPassword"]).ToString());
    response.Headers["PIM-Servertasks"] = taskIds.ToArray();
    return Results.Text(Anreicherung.ToCsv(rows), "text/csv", System.Text.Encoding.UTF8);
});
app.MapGet("/api/v1/ServerTaskStates", (string ids) =>
    Results.Json(new { data = anreicherung.TaskStates(ids.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(long.Parse)) }));

// v2 (AnreicherungV2Tool): the file of the enrichment configuration token= (and the caller's environment), enriched in the
// configuration's InputFormat (AnreicherungConfig, as the Editor writes it), its first row kept as the header if InputHasHeader.
// An unknown token or format is an error, answered as JSON {data: message}, which the tool prints.
app.MapPost("/api/v2/Anreicherung", async (HttpRequest request, string token) =>
{
    var form = await request.ReadFormAsync();
    if (string.IsNullOrWhiteSpace(token) || form.Files.Count == 0)
        return Results.Json(new { data = "token= und eine Datei werden gebraucht" }, statusCode: 400);
    var config = db.Row("SELECT `InputFormat`, `InputHasHeader` FROM `AnreicherungConfig` WHERE `Token`=@t", ("@t", token));
    if (config == null)
        return Results.Json(new { data = $"Keine Anreicherung mit dem Token '{token}'" }, statusCode: 404);
    if (!Anreicherung.IsFormat(config[0] as string))
        return Results.Json(new { data = $"Das Format '{config[0]}' der Anreicherung ist unbekannt" }, statusCode: 400);
    using var reader = new StreamReader(form.Files[0].OpenReadStream(), System.Text.Encoding.UTF8);
    var rows = anreicherung.Enrich((string)config[0], reader, $"{request.Scheme}://{request.Host}/api/v1/Picture?file=", Convert.ToBoolean(config[1]));
    return Results.Text(Anreicherung.ToCsv(rows), "text/csv", System.Text.Encoding.UTF8);
});

app.Run();
