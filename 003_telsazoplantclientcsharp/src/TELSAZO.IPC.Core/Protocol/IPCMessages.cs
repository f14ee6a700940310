namespace TELSAZO.IPC.Core.Protocol
{
    /// <summary>One request line: the command, its optional payload and a per-request timeout (0 = the client's).</summary>
    public class IPCRequest<TPayload>
    {
        public string Command { get; set; } = string.Empty;
        public TPayload? Payload { get; set; }
        public int TimeoutMs { get; set; }
    }

    /// <summary>One response line as read off the wire; Data is left as JSON.</summary>
    public class IPCResponse
    {
        public bool Success { get; set; }
        /// <summary>
        /// Defaults to empty rather than null. An empty message is never treated as a connection
        /// error.
        /// </summary>
        public string Message { get; set; } = string.Empty;
        public object? Data { get; set; }
    }

    /// <summary>A response with its Data read as <typeparamref name="T"/>.</summary>
    public class IPCResponse<T>
    {
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
        /// <summary>
        /// Left at default on failures, including those built by ResilientIPCClient.
        /// </summary>
        public T? Data { get; set; }
    }
}
