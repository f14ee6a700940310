// Starts the persistence server, stores and reads a payload, then shows the client's error
// and the resilient client's restart. Usage: PlantClient PATH_TO_PERSISTENCE_SERVER
using System.Diagnostics;
using TELSAZO.IPC.Client;
using TELSAZO.IPC.Client.Lifecycle;
using TELSAZO.IPC.Core.Protocol;

// Exactly one argument, the server path, is required; anything else prints the usage and exits
// with code 1.
if (args.Length != 1)
{
    Console.Error.WriteLine("Usage: PlantClient PATH_TO_PERSISTENCE_SERVER");
    return 1;
}
string server = Path.GetFullPath(args[0]);
const string ip = "127.0.0.1";
int port = PersistenceServiceManager.GetAvailablePort();

// The returned process may be null; the pid then prints empty and the Kill and WaitForExit calls
// below are skipped.
Process? process = PersistenceServiceManager.EnsurePersistenceServerRunning(server, ip, port);
Console.WriteLine($"Server started on port {port} (pid {process?.Id})");

// Because it is also given the server path, the resilient client can start the server itself,
// which the cleanup at the end relies on.
var resilient = new ResilientIPCClient(ip, port, server);
var plant = new Plant("Acacia", "cognata", 3);
// The Command string names the record: plant/1 is stored and then read back, while plant/2 is
// never stored.
Print("store", resilient.SendRequest<Plant, Plant>(new IPCRequest<Plant> { Command = "plant/1", Payload = plant }));
Print("read", resilient.SendRequest<object, Plant>(new IPCRequest<object> { Command = "plant/1" }));
Print("read nothing", resilient.SendRequest<object, Plant>(new IPCRequest<object> { Command = "plant/2" }));

// Killing the server and waiting for it to exit closes the port before the plain client tries it,
// so its error is what gets printed.
process?.Kill();
process?.WaitForExit();
Console.WriteLine("Server stopped.");
Print("plain client", new IPCClient(ip, port).SendRequest<Plant, Plant>(new IPCRequest<Plant> { Command = "plant/1", Payload = plant }));
Print("resilient client", resilient.SendRequest<Plant, Plant>(new IPCRequest<Plant> { Command = "plant/1", Payload = plant }));

// The resilient client started a server of its own: stop it before leaving.
foreach (var p in Process.GetProcesses())
{
    try
    {
        // Reads the Linux /proc command line, whose arguments are NUL-separated; replacing each
        // NUL with a space lets "--port N" match as one string. A process that exits in the
        // meantime raises an IOException and is skipped.
        string cmdline = File.ReadAllText($"/proc/{p.Id}/cmdline").Replace('\0', ' ');
        if (cmdline.Contains(server) && cmdline.Contains($"--port {port}"))
        {
            Console.WriteLine($"Stopping the restarted server (pid {p.Id}).");
            p.Kill();
        }
    }
    catch (IOException) { }
}
return 0;

static void Print(string what, IPCResponse<Plant> response)
    => Console.WriteLine($"{what}: Success={response.Success}, Message=\"{response.Message}\", Data={response.Data}");

/// <summary>
/// Positional record, so Data prints through the record's generated ToString with genus, species
/// and pot size.
/// </summary>
record Plant(string Genus, string Species, int PotLitres);
