/*
 * Lets several processes share one persistence server. A reference count stored in a
 * temp-directory file, guarded by a separate lock file, tracks how many users remain. An exclusive
 * lock file picks the one process that checks for the server and launches it. The others just wait
 * for it. Readiness is judged only by whether a TCP connection to the server's address and port
 * succeeds.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using TELSAZO.IPC.Core.Interfaces;

namespace TELSAZO.IPC.Client.Lifecycle
{
    public static class IPCServiceUsageTracker
    {
        /// <summary>
        /// Shared by every process that resolves the same temp path, which is what makes the count
        /// cross-process.
        /// </summary>
        private static readonly string RefCountFile = Path.Combine(Path.GetTempPath(), "telsazo_ipc_plant.refcount");

        public static void Increment()
        {
            using FileStream countLock = LockRefCount();
            int count = 0;
            if (File.Exists(RefCountFile))
            {
                // Unreadable contents leave count at 0 through TryParse, so a corrupt file
                // restarts the count at 1.
                int.TryParse(File.ReadAllText(RefCountFile), out count);
            }
            count++;
            File.WriteAllText(RefCountFile, count.ToString());
        }

        public static bool DecrementAndIsLast()
        {
            using FileStream countLock = LockRefCount();
            int count = 0;
            if (File.Exists(RefCountFile))
            {
                int.TryParse(File.ReadAllText(RefCountFile), out count);
            }
            // Clamped so a missing file or extra decrement stays at 0. Example: file "1" gives 0,
            // the file is deleted and true is returned; no file also gives 0 and true.
            count = Math.Max(0, count - 1);
            File.WriteAllText(RefCountFile, count.ToString());
            
            // Removing the file at zero means the next Increment starts fresh instead of reading a
            // stale "0".
            if (count == 0 && File.Exists(RefCountFile))
            {
                File.Delete(RefCountFile);
            }
            
            return count == 0;
        }

        // Held while the count is read and written, so that clients in other processes wait their turn.
        private static FileStream LockRefCount()
        {
            // FileShare.None makes a second opener fail with IOException, so this spins every 10
            // ms with no time limit until the holder disposes its stream; other exception types
            // propagate. The lock file itself is left on disk.
            while (true)
            {
                try
                {
                    return new FileStream(RefCountFile + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException)
                {
                    Thread.Sleep(10);
                }
            }
        }
    }

    public class LockFile : IDisposable
    {
        private FileStream? _lockStream;
        private readonly string _path;
        private bool _hasLock = false;

        public bool HasLock => _hasLock;
        public string Path => _path;

        public LockFile(string lockFilePath)
        {
            _path = lockFilePath;
        }

        public bool TryAcquire()
        {
            try
            {
                // Exclusive open: while this stream lives, another process's TryAcquire on the
                // same path gets an IOException and returns false.
                _lockStream = new FileStream(_path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                _hasLock = true;
                return true;
            }
            catch (IOException)
            {
                _hasLock = false;
                return false;
            }
        }

        /// <summary>
        /// Guarded by _hasLock, so repeated Release or Dispose calls do nothing; a failed delete is
        /// ignored because holding and releasing the lock does not depend on the file being gone.
        /// </summary>
        public void Release()
        {
            if (_hasLock)
            {
                _lockStream?.Close();
                _lockStream?.Dispose();
                _lockStream = null;
                try { File.Delete(_path); } catch { }
                _hasLock = false;
            }
        }

        public void Dispose()
        {
            Release();
        }
    }

    public static class PersistenceServiceManager
    {
        public static int GetAvailablePort()
        {
            // Port 0 lets the OS pick a free loopback port; only the number is returned, since the
            // listener is stopped before returning.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Process? EnsurePersistenceServerRunning(
            string path_to_exe = "TELSAZO.Plant.PersistenceServer.exe",
            string ip_address = "127.0.0.1",
            int port = 5000)
        {
            Process? started = null;

            using LockFile serverLock = new LockFile(Path.Combine(Path.GetTempPath(), "telsazo_persistence.lock"));

            if (serverLock.TryAcquire())
            {
                Console.WriteLine("Acquired lock — will check/start server.");
                // If something already answers on the port, started stays null. The method then
                // returns a Process only to the caller that launched it.
                if (!IsPersistenceServiceRunning(ip_address, port))
                {
                    // A bare file name gives an empty directory. Example:
                    // "TELSAZO.Plant.PersistenceServer.exe" gives "", so the app's base directory
                    // is used.
                    string workingDir = Path.GetDirectoryName(path_to_exe);
                    if (string.IsNullOrWhiteSpace(workingDir) || !Directory.Exists(workingDir))
                        workingDir = AppContext.BaseDirectory;

                    started = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = path_to_exe,
                            WorkingDirectory = workingDir,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            Arguments = $"--standalone --ip {QuoteArgument(ip_address)} --port {port}"
                        }
                    };

                    started.OutputDataReceived += (_, e) =>
                    {
                        if (!string.IsNullOrWhiteSpace(e.Data))
                            Console.WriteLine(e.Data);
                    };
                    started.ErrorDataReceived += (_, e) =>
                    {
                        if (!string.IsNullOrWhiteSpace(e.Data))
                            Console.Error.WriteLine(e.Data);
                    };

                    started.Start();
                    // Asynchronous reading must start after Start and keeps draining the
                    // redirected pipes, so the child does not stall on a full output buffer.
                    started.BeginOutputReadLine();
                    started.BeginErrorReadLine();

                    // Give it a quick chance to crash (missing dependency, wrong exe, etc.)
                    Thread.Sleep(250);
                    if (started.HasExited)
                    {
                        throw new Exception($"Persistence service exited immediately (ExitCode={started.ExitCode}). Check stderr/logs.");
                    }
                }

                // When the server was already running, the first probe succeeds and this returns
                // at once.
                WaitForService(ip_address, port, started);
            }
            else
            {
                Console.WriteLine("Waiting for service to come online...");
                WaitForService(ip_address, port, null);
            }

            return started;
        }

        private static string QuoteArgument(string value)
        {
            string cleaned = (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\');
            return "\"" + cleaned + "\"";
        }

        private static void WaitForService(string ip_address, int port, Process? proc, int timeoutSeconds = 20)
        {
            var sw = Stopwatch.StartNew();
            // With the defaults this is about 80 probes 250 ms apart; a launched process that dies
            // ends the wait early with its exit code.
            while (sw.Elapsed.TotalSeconds < timeoutSeconds)
            {
                if (IsPersistenceServiceRunning(ip_address, port))
                    return;

                if (proc != null && proc.HasExited)
                    throw new Exception($"Persistence service exited while waiting (ExitCode={proc.ExitCode}).");

                Thread.Sleep(250);
            }

            throw new TimeoutException($"Timed out waiting for persistence service at {ip_address}:{port}.");
        }

        private static bool IsPersistenceServiceRunning(string ip_address, int port)
        {
            try
            {
                using var _ = new TcpClient(ip_address, port);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }


    public interface IRuntimeContext
    {
        uint RuntimeSerialNumber { get; }
        Guid RuntimeDocumentId { get; }
        string DBPath { get; }
    }
}
