// Stand-in for the two remote servers the plugin sends to, which can't be reached here: the HTTP log store
// (ELK_URL) and Sentry (SENTRY_DSN, such as http://key@127.0.0.1:5341/56). It acknowledges every request and
// prints each log event and each Sentry event it receives as one line.
using System.IO.Compression;
using System.Net;
using System.Text.Json;

var port = args.Length > 0 ? args[0] : "5341";
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Listening on http://127.0.0.1:{port}/");
while (true)
{
    var context = listener.GetContext();
    var body = context.Request.InputStream;
    if (context.Request.Headers["Content-Encoding"] == "gzip")
    {
        body = new GZipStream(body, CompressionMode.Decompress);
    }
    var text = new StreamReader(body).ReadToEnd();
    if (context.Request.Url!.AbsolutePath.EndsWith("/envelope/"))
    {
        // An envelope is a header line, then for each item a header line and a payload line.
        var lines = text.Split('\n');
        for (var i = 1; i + 1 < lines.Length; i += 2)
        {
            if (Get(JsonDocument.Parse(lines[i]).RootElement, "type") == "event")
            {
                var e = JsonDocument.Parse(lines[i + 1]).RootElement;
                Console.WriteLine($"sentry {Get(e, "level")}: {Get(e, "logentry", "message")} environment={Get(e, "environment")} "
                    + $"release={Get(e, "release")} user={Get(e, "user", "id")} tags={Get(e, "tags")}");
            }
        }
    }
    else
    {
        foreach (var e in JsonDocument.Parse(text).RootElement.EnumerateArray())
        {
            Console.WriteLine($"log {Get(e, "Level")}: {Get(e, "RenderedMessage")} {Get(e, "Properties")}");
        }
    }
    context.Response.Close();
}

static string Get(JsonElement element, params string[] path)
{
    foreach (var name in path)
    {
        if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(name, out element))
        {
            return "";
        }
    }
    return element.ToString();
}
