/*
 * Sends one request to a TCP server as a single line of JSON and turns the one-line JSON reply
 * into a typed response. Each call opens its own connection, writes the request, reads one line,
 * and decodes it in two passes: first into an untyped envelope, then its Data into the caller's
 * type. Every failure becomes a response with Success false rather than an exception, including
 * connection errors, timeouts and bad JSON.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Text.Json;
using TELSAZO.IPC.Core.Interfaces;
using TELSAZO.IPC.Core.Protocol;


namespace TELSAZO.IPC.Client
{
    /*
    ===============================================================
    IPCClient (TCP JSON over TcpClient)

    - Connects to server per request (simple & easy to integrate)
    - Converts payload to JSON
    - Sends [JSON] + "\n"
    - Reads response line and returns IPCResponse
    ===============================================================
    */

    public class IPCClient : IIPCClient
    {
        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true
        };

        private readonly string _serverAddress;
        private readonly int _serverPort;
        private readonly int _timeoutMs;


        public IPCClient(string server_address, int server_port, int timeoutMs = 0)
        {
            _serverAddress = server_address;
            _serverPort = server_port;
            _timeoutMs = timeoutMs;
        }


        public IPCResponse<TResponse> SendRequest<TPayload, TResponse>(IPCRequest<TPayload> request)
        {
            try
            {
                // The constructor connects at once, so a refused or unreachable server throws here
                // and reaches the catch below; the connection is disposed at the end of every
                // call.
                using var client = new TcpClient(_serverAddress, _serverPort);

                // A positive per-request timeout wins over the constructor's; a null request gives
                // a null comparison, which is false, so the constructor value is used. Example:
                // request TimeoutMs 0 and constructor 3000 gives 3000.
                int effectiveTimeout = request?.TimeoutMs > 0 ? request.TimeoutMs : _timeoutMs;
                if (effectiveTimeout > 0)
                {
                    client.ReceiveTimeout = effectiveTimeout;
                    client.SendTimeout = effectiveTimeout;
                }

                using var stream = client.GetStream();
                using var reader = new StreamReader(stream, Encoding.UTF8);
                // AutoFlush pushes the line onto the socket straight away; otherwise it could sit
                // in the writer's buffer while ReadLine below waits for a reply.
                using var writer = new StreamWriter(stream, Encoding.UTF8) { AutoFlush = true };

                string json = JsonSerializer.Serialize(request, _jsonOptions);
                writer.WriteLine(json);

                // ReadLine returns null if the server closes without sending a line, which the
                // whitespace check below also covers.
                string? responseLine = reader.ReadLine();
                if (string.IsNullOrWhiteSpace(responseLine))
                {
                    return new IPCResponse<TResponse>
                    {
                        Success = false,
                        Message = "Empty response from server."
                    };
                }

		// Malformed JSON throws JsonException and is handled by the catch; only a literal null
		// reply reaches this check.
		var baseResponse = JsonSerializer.Deserialize<IPCResponse>(responseLine, _jsonOptions);
		if (baseResponse == null)
		{
		    return new IPCResponse<TResponse>
		    {
			Success = false,
			Message = "Invalid response format."
		    };
		}

		// Handle the Data object, which may be a JsonElement due to dynamic JSON deserialization
		TResponse? deserializedData = default;
		// System.Text.Json gives an object-typed property back as a JsonElement, so Data normally
		// needs this second deserialization into TResponse.
		if (baseResponse.Data is JsonElement data)
		{
			deserializedData = JsonSerializer.Deserialize<TResponse>(data, _jsonOptions);
		}
		else if (baseResponse.Data != null)
		{
			// Fallback if it's already an object, though usually this case is for when the server sent it natively
			deserializedData = JsonSerializer.Deserialize<TResponse>(baseResponse.Data.ToString()!, _jsonOptions);
		}



                return new IPCResponse<TResponse>
                {
                    Success = baseResponse.Success,
                    Message = baseResponse.Message,
                    Data = deserializedData
                };
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[IPCClient] ERROR: {ex.Message}");

                // The message always starts with "Client error", and ResilientIPCClient treats
                // that phrase as a connection failure, so any exception caught here, not only
                // network ones, leads it to restart the service.
                return new IPCResponse<TResponse>
                {
                    Success = false,
                    Message = $"Client error: {ex.Message}",
                    Data = default
                };
            }
        }
    }
}
