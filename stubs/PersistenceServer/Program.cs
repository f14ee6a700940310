// Stand-in for TELSAZO.Plant.PersistenceServer, the plant persistence server that cannot be had here.
// Started as: TELSAZO.Plant.PersistenceServer --standalone --ip IP --port N (loopback addresses only).
// One JSON request a line in, one JSON response a line out ({Success, Message, Data}).
// A request with a Payload stores it under its Command and answers it back in Data;
// a request without one answers what is stored under its Command, or Success false.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

string ip = "127.0.0.1";
int port = 5000;
for (int i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--ip") ip = args[i + 1];
    if (args[i] == "--port") port = int.Parse(args[i + 1]);
}
if (!IPAddress.TryParse(ip, out var address) || !IPAddress.IsLoopback(address))
{
    Console.Error.WriteLine($"Refusing to listen on '{ip}': loopback addresses only.");
    return 2;
}

var store = new ConcurrentDictionary<string, JsonNode?>();
var listener = new TcpListener(address, port);
listener.Start();
Console.WriteLine($"Persistence server listening on {ip}:{port}");

while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(async () =>
    {
        using (client)
        using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
        using (var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true })
        {
            string? line;
            while ((line = await reader.ReadLineAsync()) != null)
                await writer.WriteLineAsync(Handle(line));
        }
    });
}

string Handle(string line)
{
    JsonObject? request;
    try { request = JsonNode.Parse(line) as JsonObject; }
    catch (JsonException ex) { return Reply(false, $"Bad request: {ex.Message}", null); }
    string? command = request?["Command"]?.GetValue<string>();
    if (string.IsNullOrEmpty(command))
        return Reply(false, "Bad request: no Command.", null);

    var payload = request!["Payload"];
    if (payload != null)
    {
        store[command] = payload.DeepClone();
        return Reply(true, $"Stored under '{command}'.", payload.DeepClone());
    }
    return store.TryGetValue(command, out var stored)
        ? Reply(true, $"Read from '{command}'.", stored?.DeepClone())
        : Reply(false, $"Nothing is stored under '{command}'.", null);
}

static string Reply(bool success, string message, JsonNode? data)
    => new JsonObject { ["Success"] = success, ["Message"] = message, ["Data"] = data }.ToJsonString();
