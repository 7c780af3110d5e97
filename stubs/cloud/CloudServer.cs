// Stand-in for the Lanbenia cloud, not the real service: a small HttpListener server on 127.0.0.1
// that answers the requests the program's cloud clients make, from files in a folder. The address
// paths of the real hosts map onto that folder:
//   GET  <path>              the file <folder>/<path>, or <folder>/<path>.json (datastore resources,
//                            asset files); an existing folder answers 200 (reachability).
//   POST <path>/graphql      { "query": "{ collection(lang: \"en\", filter: {...}) { fields } }" }:
//                            the items of <folder>/<path>/<lang>/<collection>.json that match the
//                            filter (field/eq, or, and), as { "data": { "collection": [...] } }.
//   POST <path>/systemtemplates  { "Version": "x" }: the entries of <folder>/<path>/1.0.0.json and
//                            <folder>/<path>/x.json.
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace lanbenia.stubs.cloud;

public sealed class CloudServer : IDisposable
{
    private readonly string _root;
    private readonly HttpListener _listener = new();

    public CloudServer(string root, int port)
    {
        _root = Path.GetFullPath(root);
        BaseAddress = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseAddress);
    }

    public string BaseAddress { get; }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException)
                {
                    return;
                }

                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                var (status, body) = Handle(context.Request.HttpMethod, Uri.UnescapeDataString(context.Request.Url!.AbsolutePath), await reader.ReadToEndAsync());
                context.Response.StatusCode = status;
                context.Response.ContentType = body.Length > 0 && body[0] is (byte)'{' or (byte)'[' ? "application/json" : "application/octet-stream";
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
    }

    public (int Status, byte[] Body) Handle(string method, string path, string body)
    {
        var local = Path.Combine(_root, path.Trim('/'));
        if (method == "POST" && path.EndsWith("/graphql"))
        {
            return Json(GraphQl(local, body));
        }

        if (method == "POST" && path.EndsWith("/systemtemplates"))
        {
            var version = (string?)JsonNode.Parse(body)?["Version"];
            var entries = new JsonArray();
            foreach (var file in new[] { "1.0.0", version }.Distinct().Select(v => Path.Combine(local, v + ".json")).Where(File.Exists))
            {
                foreach (var entry in JsonNode.Parse(File.ReadAllText(file))!.AsArray())
                {
                    entries.Add(entry!.DeepClone());
                }
            }

            return Json(entries);
        }

        if (method == "GET")
        {
            if (File.Exists(local)) return (200, File.ReadAllBytes(local));
            if (File.Exists(local + ".json")) return (200, File.ReadAllBytes(local + ".json"));
            if (Directory.Exists(local)) return (200, Array.Empty<byte>());
        }

        return (404, Array.Empty<byte>());
    }

    private static (int, byte[]) Json(JsonNode node) => (200, Encoding.UTF8.GetBytes(node.ToJsonString()));

    private static JsonObject GraphQl(string folder, string body)
    {
        var query = (string)JsonNode.Parse(body)!["query"]!;
        var collection = Regex.Match(query, @"^\s*\{\s*(\w+)").Groups[1].Value;
        var start = query.IndexOf('(');
        var arguments = (JsonObject)JsonNode.Parse("{" + Regex.Replace(query[(start + 1)..ArgumentsEnd(query, start)], @"(?<=^|[{,\[]\s*)(\w+)\s*:", "\"$1\":") + "}")!;
        var file = Path.Combine(folder, (string)arguments["lang"]!, collection + ".json");
        var items = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsArray() : new JsonArray();
        var data = new JsonArray(items.Where(item => Matches(item!, arguments["filter"])).Select(item => item!.DeepClone()).ToArray());
        return new JsonObject { ["data"] = new JsonObject { [collection] = data } };
    }

    /// <summary>
    /// The index of the parenthesis that closes the one at start, skipping quoted strings.
    /// </summary>
    private static int ArgumentsEnd(string query, int start)
    {
        var depth = 0;
        var quoted = false;
        for (var i = start; i < query.Length; i++)
        {
            var c = query[i];
            if (quoted) { if (c == '\\') i++; else if (c == '"') quoted = false; }
            else if (c == '"') quoted = true;
            else if (c == '(') depth++;
            else if (c == ')' && --depth == 0) return i;
        }

        throw new FormatException("Unclosed argument list");
    }

    private static bool Matches(JsonNode item, JsonNode? filter)
    {
        if (filter == null) return true;
        if (filter["or"] is JsonArray any) return any.Any(f => Matches(item, f));
        if (filter["and"] is JsonArray all) return all.All(f => Matches(item, f));
        var field = (string?)filter["field"];
        var value = item.AsObject().FirstOrDefault(p => string.Equals(p.Key, field, StringComparison.OrdinalIgnoreCase)).Value;
        return value?.ToString() == (string?)filter["eq"];
    }

    public void Dispose() => _listener.Close();
}
