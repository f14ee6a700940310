/*
 * Tests the IPC client in three setups: against a real persistence server process on a free
 * loopback port, against a bare TCP listener that sends one scripted reply, and wrapped in
 * ResilientIPCClient, which restarts a stopped server and retries. It also covers the lifecycle
 * helpers: starting the server, the reference-count file and the lock file. Those helpers share
 * files in the temp folder, so parallel test runs are turned off. Every failure checked here
 * arrives as a response whose Success is false, except a program that exits at once during
 * startup, which throws.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using TELSAZO.IPC.Client;
using TELSAZO.IPC.Client.Lifecycle;
using TELSAZO.IPC.Core.Protocol;

// The lock and reference-count files live in the temp folder: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELSAZO.IPC.Client.Tests;

public record Plant(string Genus, int PotLitres);

/// <summary>A persistence server on a free loopback port; stops it, and any restart of it, when disposed.</summary>
public sealed class RunningServer : IDisposable
{
    /// <summary>
    /// The server executable is expected to sit next to the test assemblies.
    /// </summary>
    public static readonly string ExePath = Path.Combine(AppContext.BaseDirectory, "TELSAZO.Plant.PersistenceServer");
    public const string Ip = "127.0.0.1";
    public int Port { get; } = PersistenceServiceManager.GetAvailablePort();
    public Process? Process { get; }

    /// <summary>
    /// When a server already answers on the port, no process is started and Process stays null, as
    /// the lifecycle test below shows.
    /// </summary>
    public RunningServer() => Process = PersistenceServiceManager.EnsurePersistenceServerRunning(ExePath, Ip, Port);

    public void Dispose()
    {
        // The scan goes by command line rather than by Process, so it also stops servers that
        // ResilientIPCClient restarted, which Process does not reference.
        foreach (var p in System.Diagnostics.Process.GetProcesses())
        {
            try
            {
                // Reading /proc ties this cleanup to Linux. Its NUL separators are turned into
                // spaces so that "--port N" can be matched as one piece of text.
                if (File.ReadAllText($"/proc/{p.Id}/cmdline").Replace('\0', ' ').Contains($"--port {Port}"))
                {
                    p.Kill();
                    p.WaitForExit();
                }
            }
            catch (IOException) { }
        }
    }
}

public class IPCClientTests
{
    [Fact]
    public void StoredPayloadComesBackAsTypedData()
    {
        using var server = new RunningServer();
        var client = new IPCClient(RunningServer.Ip, server.Port);

        // The store and the later read use the same command key, so the read gets back what was
        // stored. "plant/8" was never stored.
        var stored = client.SendRequest<Plant, Plant>(new IPCRequest<Plant> { Command = "plant/7", Payload = new Plant("Acacia", 3) });
        var read = client.SendRequest<object, Plant>(new IPCRequest<object> { Command = "plant/7", TimeoutMs = 2000 });
        var missing = client.SendRequest<object, Plant>(new IPCRequest<object> { Command = "plant/8" });

        Assert.True(stored.Success);
        Assert.Equal(new Plant("Acacia", 3), stored.Data);
        Assert.True(read.Success);
        Assert.Equal(new Plant("Acacia", 3), read.Data);
        Assert.False(missing.Success);
        Assert.Contains("Nothing is stored", missing.Message);
        Assert.Null(missing.Data);
    }

    [Fact]
    public void ServerDownIsAClientError()
    {
        // A port that was just found free has no listener, so the connect fails, and that failure
        // comes back in the response instead of being thrown.
        var response = new IPCClient(RunningServer.Ip, PersistenceServiceManager.GetAvailablePort())
            .SendRequest<object, Plant>(new IPCRequest<object> { Command = "plant/1" });
        Assert.False(response.Success);
        Assert.StartsWith("Client error: ", response.Message);
    }

    [Theory]
    [InlineData("", "Empty response from server.")]
    [InlineData("not json", "Client error: ")]
    [InlineData("null", "Invalid response format.")]
    public void BadRepliesAreFailures(string reply, string expectedMessage)
    {
        // Port 0 lets the system choose a port, and the chosen one is read back from
        // LocalEndpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var serve = Task.Run(() =>
        {
            using var socket = listener.AcceptTcpClient();
            using var reader = new StreamReader(socket.GetStream());
            // UTF-8 without a byte-order mark, so the client receives exactly the test text, and
            // an empty reply arrives as a blank line.
            using var writer = new StreamWriter(socket.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
            // The request line is read first, so the reply is sent only after the client has
            // written its one-line request.
            reader.ReadLine();
            writer.WriteLine(reply);
        });

        var response = new IPCClient(RunningServer.Ip, port, 5000).SendRequest<object, Plant>(new IPCRequest<object> { Command = "x" });
        // Waiting for the task surfaces any exception raised inside it and makes sure the listener
        // is stopped only after the reply has been sent.
        serve.Wait();
        listener.Stop();

        Assert.False(response.Success);
        Assert.StartsWith(expectedMessage, response.Message);
    }
}

public class ResilientIPCClientTests
{
    [Fact]
    public void StoppedServerIsStartedAgainAndTheRequestRetriedOnce()
    {
        using var server = new RunningServer();
        // Killing the server leaves the port unanswered, so the first attempt fails and the client
        // must restart the server from ExePath.
        server.Process!.Kill();
        server.Process.WaitForExit();
        int attempts = 0;
        var client = new ResilientIPCClient(RunningServer.Ip, server.Port, RunningServer.ExePath,
            () => { attempts++; return new IPCClient(RunningServer.Ip, server.Port); });

        var response = client.SendRequest<Plant, Plant>(new IPCRequest<Plant> { Command = "plant/1", Payload = new Plant("Banksia", 5) });

        Assert.True(response.Success, response.Message);
        Assert.Equal(new Plant("Banksia", 5), response.Data);
        // The factory runs twice: once for the failed attempt and once after the restart, so there
        // is exactly one retry.
        Assert.Equal(2, attempts);
    }

    [Fact]
    public void ServerThatCannotBeStartedEndsInUnavailable()
    {
        int port = PersistenceServiceManager.GetAvailablePort();
        // /bin/false exits at once, so the restart fails, and the message wraps the original
        // client error.
        var client = new ResilientIPCClient(RunningServer.Ip, port, "/bin/false");
        var response = client.SendRequest<object, Plant>(new IPCRequest<object> { Command = "plant/1" });
        Assert.False(response.Success);
        Assert.StartsWith("Service is unavailable and could not be restarted. Original error: Client error: ", response.Message);
    }

    [Fact]
    public void AnErrorFromTheServerIsReturnedWithoutARestart()
    {
        using var server = new RunningServer();
        int attempts = 0;
        // /bin/false as the executable, together with a single attempt, shows that an error
        // reported by the server does not trigger a restart.
        var client = new ResilientIPCClient(RunningServer.Ip, server.Port, "/bin/false",
            () => { attempts++; return new IPCClient(RunningServer.Ip, server.Port); });

        var response = client.SendRequest<object, Plant>(new IPCRequest<object> { Command = "plant/404" });

        Assert.False(response.Success);
        Assert.Equal("Nothing is stored under 'plant/404'.", response.Message);
        Assert.Equal(1, attempts);
    }
}

public class LifecycleTests
{
    [Fact]
    public void ARunningServerIsNotStartedTwice()
    {
        using var server = new RunningServer();
        Assert.NotNull(server.Process);
        Assert.Null(PersistenceServiceManager.EnsurePersistenceServerRunning(RunningServer.ExePath, RunningServer.Ip, server.Port));
    }

    [Fact]
    public void AProgramThatExitsAtOnceIsReported()
    {
        // A program that exits at once is reported by throwing a plain Exception, and the shared
        // lock file in the temp folder is removed afterwards.
        var ex = Assert.Throws<Exception>(() => PersistenceServiceManager.EnsurePersistenceServerRunning(
            "/bin/false", RunningServer.Ip, PersistenceServiceManager.GetAvailablePort()));
        Assert.Contains("exited immediately", ex.Message);
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "telsazo_persistence.lock")));
    }

    [Fact]
    public void UsageTrackerCountsDownToTheLastUser()
    {
        string countFile = Path.Combine(Path.GetTempPath(), "telsazo_ipc_plant.refcount");
        // Deleting the file first makes the count start from zero.
        File.Delete(countFile);
        IPCServiceUsageTracker.Increment();
        IPCServiceUsageTracker.Increment();
        // The count is stored as plain decimal text.
        Assert.Equal("2", File.ReadAllText(countFile));
        Assert.False(IPCServiceUsageTracker.DecrementAndIsLast());
        Assert.True(IPCServiceUsageTracker.DecrementAndIsLast());
        // When the count reaches zero the file is deleted. Decrementing again with no file still
        // reports the caller as the last user.
        Assert.False(File.Exists(countFile));
        Assert.True(IPCServiceUsageTracker.DecrementAndIsLast());
    }

    [Fact]
    public void LockFileIsExclusiveUntilReleased()
    {
        // A unique file name keeps this test clear of any lock file left behind by earlier runs.
        string path = Path.Combine(Path.GetTempPath(), $"telsazo_test_{Guid.NewGuid():N}.lock");
        using var first = new LockFile(path);
        using var second = new LockFile(path);

        Assert.True(first.TryAcquire());
        Assert.False(second.TryAcquire());
        Assert.False(second.HasLock);
        first.Release();
        // Releasing the lock deletes the file, which lets the second instance acquire it.
        Assert.False(File.Exists(path));
        Assert.True(second.TryAcquire());
    }
}
