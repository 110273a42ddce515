using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Mimerex.Snmp.Tests;

/// <summary>
/// Stand-in for the REST API (019) on loopback, answering the endpoints the scanner calls from an
/// in-memory set of objects, and recording every request.
/// </summary>
public sealed class FakeRestApi : IDisposable
{
    public const int ComputerTypeId = 5;
    public const int ComputerTemplateId = 105;
    public const int FolderId = 7;

    /// <summary>Property kinds: id, name, kind code.</summary>
    public static readonly (int Id, string Name, int KindCode)[] Kinds =
    [
        (1000, "Name", 0),
        (1003, "Host name", 3),
        (1042, "Description", 42),
        (1062, "IP address", 62),
        (1140, "Number of logical processors", 140),
        (1147, "RAM capacity (GB)", 147),
        (1148, "Total storage space (GB)", 148),
        (1152, "Operating system", 152),
        (1153, "MAC addresses", 153),
        (1170, "SNMP scan", 170),
        (1171, "SNMP last scan", 171),
    ];

    private readonly HttpListener listener = new();
    private int nextObjectId = 900;

    /// <summary>Objects by id; each property is a node with name, kindId, kindCode and value.</summary>
    public ConcurrentDictionary<int, JsonObject> Objects { get; } = new();

    public ConcurrentQueue<(string Method, string Url, string Body)> Requests { get; } = new();

    public string Url { get; }

    public FakeRestApi()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        _ = Task.Run(Serve);
    }

    /// <summary>Adds an object with the given property values (by kind code).</summary>
    public void AddObject(int id, string name, params (int KindCode, object? Value)[] values)
    {
        var properties = new JsonArray();
        foreach (var (kindCode, value) in values)
        {
            var kind = Kinds.Single(k => k.KindCode == kindCode);
            properties.Add(Property(kind.Id, kind.Name, kind.KindCode, value?.ToString()));
        }
        Objects[id] = new JsonObject { ["id"] = id, ["name"] = name, ["properties"] = properties };
    }

    public IEnumerable<JsonObject> PropertyPosts(int objectId) => Requests
        .Where(r => r.Method == "POST" && r.Url.StartsWith($"/V1/objects/{objectId}/properties"))
        .Select(r => JsonNode.Parse(r.Body)!.AsObject());

    public string? Value(int objectId, int kindCode) => Objects[objectId]["properties"]!.AsArray()
        .FirstOrDefault(p => (int)p!["kindCode"]! == kindCode)?["value"]?.ToString();

    private static JsonObject Property(int kindId, string name, int kindCode, string? value) =>
        new() { ["kindId"] = kindId, ["name"] = name, ["kindCode"] = kindCode, ["value"] = value };

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            var url = Uri.UnescapeDataString(context.Request.RawUrl ?? "");
            Requests.Enqueue((context.Request.HttpMethod, url, body));
            var (status, answer) = Answer(context.Request.HttpMethod, url, body);
            context.Response.StatusCode = status;
            if (answer != null)
            {
                var bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
            }
            context.Response.Close();
        }
    }

    private (int, JsonNode?) Answer(string method, string url, string body)
    {
        var path = url.Split('?')[0];
        if (method == "GET" && path == "/V1/objectTypes")
        {
            return (200, new JsonObject
            {
                ["value"] = new JsonArray(
                    new JsonObject { ["id"] = ComputerTypeId, ["name"] = "Desktop computer", ["isComputer"] = true, ["defaultTemplateObjectId"] = ComputerTemplateId },
                    new JsonObject { ["id"] = 29, ["name"] = "Found network devices", ["isComputer"] = false, ["defaultTemplateObjectId"] = 129 },
                    new JsonObject { ["id"] = 60, ["name"] = "Unknown device", ["isComputer"] = false, ["defaultTemplateObjectId"] = 160 }),
            });
        }
        if (method == "GET" && path == "/V1/snmpObjectTypes")
        {
            return (200, new JsonObject { ["value"] = new JsonArray(new JsonObject { ["id"] = 1, ["regex"] = "^Linux", ["objectTypeId"] = ComputerTypeId }) });
        }
        if (method == "GET" && path == "/webhooks/suggestallobjectproperties")
        {
            return (200, new JsonArray(Kinds.Select(k => (JsonNode)new JsonObject { ["id"] = k.Id, ["name"] = k.Name, ["kindCode"] = k.KindCode, ["kindDataTypeId"] = 1 }).ToArray()));
        }
        if (method == "GET" && path == "/V1/objects")
        {
            return (200, new JsonObject { ["value"] = new JsonArray(Search(url).Select(id => (JsonNode)new JsonObject { ["id"] = id }).ToArray()) });
        }
        if (method == "POST" && path == "/V1/objects")
        {
            var id = Interlocked.Increment(ref nextObjectId);
            AddObject(id, "", (0, null));
            return (201, new JsonObject { ["id"] = id });
        }
        var match = Regex.Match(path, @"^/V1/objects/(\d+)(/properties)?$");
        if (match.Success && Objects.TryGetValue(int.Parse(match.Groups[1].Value), out var found))
        {
            if (method == "GET")
            {
                return (200, found.DeepClone());
            }
            var properties = found["properties"]!.AsArray();
            foreach (var update in JsonNode.Parse(body)!["value"]!.AsArray())
            {
                var kind = Kinds.Single(k => k.Id == (int)update!["kindId"]!);
                var existing = properties.FirstOrDefault(p => (int)p!["kindId"]! == kind.Id);
                if (existing != null)
                {
                    properties.Remove(existing);
                }
                properties.Add(Property(kind.Id, kind.Name, kind.KindCode, update!["value"]?.ToString()));
                if (kind.KindCode == 0)
                {
                    found["name"] = update["value"]?.ToString();
                }
            }
            return (204, null);
        }
        return (404, null);
    }

    /// <summary>The folder of found devices by its kind; devices by any of their MAC addresses,
    /// or by host name or IP address among those without MAC addresses.</summary>
    private IEnumerable<int> Search(string url)
    {
        if (url.Contains("kindId eq 29"))
        {
            return [FolderId];
        }
        var macs = Regex.Matches(url, @"contains\(\w+,'([^']+)'\)").Select(m => m.Groups[1].Value).ToList();
        if (macs.Count != 0)
        {
            return Objects.Keys.Where(id => macs.Any(mac => Value(id, 153)?.Contains(mac) == true)).Order();
        }
        var values = Regex.Matches(url, @"eq '([^']*)'").Select(m => m.Groups[1].Value).ToList();
        return Objects.Keys.Where(id => Value(id, 153) == null && (values.Contains(Value(id, 3) ?? "-") || values.Contains(Value(id, 62) ?? "-"))).Order();
    }

    public void Dispose()
    {
        listener.Stop();
        listener.Close();
    }
}
