using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using TELSAZO.IPC.Core.Interfaces;
using TELSAZO.IPC.Core.Protocol;
using TELSAZO.IPC.Client.Lifecycle;

namespace TELSAZO.IPC.Client
{
    /// <summary>
    /// A self-healing IPC client that acts as a proxy to the Persistence Service.
    /// It transparently handles connection failures by automatically restarting
    /// the persistence server, waiting for it to become responsive, and retrying
    /// the request once.
    /// </summary>
    public class ResilientIPCClient : IIPCClient
    {
        /// <summary>
        /// Connection details used for the restart and the TCP probe; the factory decides where
        /// requests actually go.
        /// </summary>
        private readonly string _serverAddress;
        private readonly int _serverPort;
        private readonly string _serviceExePath;
        private readonly Func<IIPCClient> _clientFactory;

        // Used to avoid restarting the service too frequently
        private readonly object _restartLock = new object();
        /// <summary>
        /// Starts at MinValue so the first restart is never held back by the cooldown. It is read
        /// and written only under _restartLock.
        /// </summary>
        private DateTime _lastRestartUtc = DateTime.MinValue;
        private static readonly TimeSpan RestartCooldown = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Creates a resilient client that transparently restarts the persistence
        /// service when it goes down, then retries the failed request once.
        /// </summary>
        /// <param name="serverAddress">Persistence server IP address.</param>
        /// <param name="serverPort">Persistence server port.</param>
        /// <param name="serviceExePath">Path to the persistence server executable.</param>
        /// <param name="clientFactory">
        /// Optional custom client factory. Defaults to creating a standard <see cref="IPCClient"/>.
        /// </param>
        public ResilientIPCClient(
            string serverAddress,
            int serverPort,
            string serviceExePath,
            Func<IIPCClient>? clientFactory = null,
            int timeoutMs = 0)
        {
            _serverAddress = serverAddress;
            _serverPort = serverPort;
            _serviceExePath = serviceExePath;
            // The factory runs once per attempt, so the retry always gets a fresh client.
            // timeoutMs only reaches the default factory and is ignored when a custom factory is
            // given.
            _clientFactory = clientFactory ?? (() => new IPCClient(serverAddress, serverPort, timeoutMs));
        }

        /// <summary>
        /// Retries at most once, and only when the first failure reads as a connection error. The
        /// retry's result is returned as is, success or not.
        /// </summary>
        public IPCResponse<TResponse> SendRequest<TPayload, TResponse>(IPCRequest<TPayload> request)
        {
            // First attempt
            var first = _clientFactory().SendRequest<TPayload, TResponse>(request);

            if (first.Success)
                return first;

            // Check if the failure is a connection/networking problem
            if (!IsConnectionError(first.Message))
                return first;

            // Service appears down.  Try to restart it.
            if (!TryRestartService())
            {
                // The original message is kept in the text so the caller still sees the underlying
                // cause.
                return new IPCResponse<TResponse>
                {
                    Success = false,
                    Message = $"Service is unavailable and could not be restarted. Original error: {first.Message}",
                    Data = default
                };
            }

            // Retry the request once after restart
            return _clientFactory().SendRequest<TPayload, TResponse>(request);
        }

        /// <summary>
        /// Determines whether the provided error description corresponds to a lost
        /// or refused TCP connection (typical when the persistence server is down).
        /// </summary>
        private static bool IsConnectionError(string message)
        {
            // A null or empty message never counts as a connection error, so it never triggers a
            // restart.
            if (string.IsNullOrEmpty(message))
                return false;

            // This is a case-insensitive substring match on the message text. Any message
            // containing one of these phrases triggers a restart, whatever produced it.
            string upper = message.ToUpperInvariant();
            return upper.Contains("ACTIVELY REFUSED")
                || upper.Contains("NO CONNECTION COULD BE MADE")
                || upper.Contains("CONNECTION REFUSED")
                || upper.Contains("SOCKETEXCEPTION")
                || upper.Contains("NO SUCH HOST")
                || upper.Contains("CLIENT ERROR")
                || upper.Contains("CONNECT TO")
                || upper.Contains("UNABLE TO CONNECT");
        }

        /// <summary>
        /// Attempts to (re)start the persistence server and wait for it to accept connections.
        /// Returns <c>true</c> on success.
        /// </summary>
        private bool TryRestartService()
        {
            // Restarts are serialised. Concurrent failing callers wait here through the one-second
            // sleep and the probe.
            lock (_restartLock)
            {
                // If a restart was performed very recently, skip launching another
                if (DateTime.UtcNow - _lastRestartUtc < RestartCooldown)
                {
                    // Within 5 s of the last attempt only the probe runs. With a restart at t=0 s,
                    // a caller arriving at t=3 s probes instead of launching again.
                    return IsServiceResponsive();
                }

                // The time is stamped before launching, so a launch that throws still starts the
                // cooldown.
                _lastRestartUtc = DateTime.UtcNow;

                try
                {
                    // Idempotent call—ensures server is running (or restarts it)
                    PersistenceServiceManager.EnsurePersistenceServerRunning(
                        _serviceExePath,
                        _serverAddress,
                        _serverPort);

                    // Give the server a brief grace period to accept connections
                    Thread.Sleep(1000);

                    // A successful restart costs about 1 s of sleep plus up to 2 s of probing.
                    return IsServiceResponsive();
                }
                catch (Exception)
                {
                    // Ignore—upper layer will surface the error to the user
                    return false;
                }
            }
        }

        /// <summary>
        /// Lightweight check verifying that the persistence server is accepting TCP
        /// connections within a short timeout.
        /// </summary>
        private bool IsServiceResponsive()
        {
            try
            {
                using var probe = new TcpClient();
                var result = probe.BeginConnect(_serverAddress, _serverPort, null, null);
                // Waits at most 2000 ms. If the connect has not finished by then, disposing the
                // probe abandons it and the result is false.
                bool success = result.AsyncWaitHandle.WaitOne(2000);
                if (success && probe.Connected)
                {
                    // Completes the asynchronous connect. Any exception it throws is swallowed and
                    // reported as false.
                    probe.EndConnect(result);
                    return true;
                }
            }
            catch (Exception)
            {
                // swallow—used as a boolean health check
            }

            return false;
        }
    }
}
