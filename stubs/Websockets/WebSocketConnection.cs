// Stand-in for the Websockets platform connection: IWebSocketConnection over ClientWebSocket.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Websockets
{
    internal class WebSocketConnection : IWebSocketConnection
    {
        private ClientWebSocket socket;
        private readonly object sendLock = new object();

        public bool IsOpen => socket?.State == WebSocketState.Open;

        public event Action OnOpened;

        public event Action<string> OnMessage;

        public event Action OnClosed;

        /// <summary>
        /// Connects in the background, so handlers added right after Open still see OnOpened. Each
        /// call starts a new socket, so a closed connection can be opened again.
        /// </summary>
        public void Open(string url, string protocol = null)
        {
            var ws = new ClientWebSocket();
            if (!string.IsNullOrEmpty(protocol))
                ws.Options.AddSubProtocol(protocol);
            socket = ws;
            Task.Run(() => Run(ws, new Uri(url)));
        }

        public void Send(string message)
        {
            var bytes = new ArraySegment<byte>(Encoding.UTF8.GetBytes(message));
            lock (sendLock)
                Task.Run(() => socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None)).GetAwaiter().GetResult();
        }

        private async Task Run(ClientWebSocket ws, Uri uri)
        {
            try
            {
                await ws.ConnectAsync(uri, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // A connection that never opened raises no event.
                ws.Dispose();
                return;
            }
            OnOpened?.Invoke();

            var buffer = new ArraySegment<byte>(new byte[4096]);
            try
            {
                while (ws.State == WebSocketState.Open)
                {
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await ws.ReceiveAsync(buffer, CancellationToken.None).ConfigureAwait(false);
                            message.Write(buffer.Array, 0, result.Count);
                        }
                        while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).ConfigureAwait(false);
                            break;
                        }
                        if (result.MessageType == WebSocketMessageType.Text)
                            OnMessage?.Invoke(Encoding.UTF8.GetString(message.ToArray()));
                    }
                }
            }
            catch (Exception)
            {
                // A dropped connection ends the same way as a closed one.
            }
            ws.Dispose();
            OnClosed?.Invoke();
        }
    }
}
