using TELSAZO.IPC.Core.Protocol;

namespace TELSAZO.IPC.Core.Interfaces
{
    /// <summary>Sends one request to the persistence server and returns its typed response.</summary>
    public interface IIPCClient
    {
        /// <summary>
        /// ResilientIPCClient decides on restart and retry from Success and Message alone.
        /// </summary>
        IPCResponse<TResponse> SendRequest<TPayload, TResponse>(IPCRequest<TPayload> request);
    }
}
