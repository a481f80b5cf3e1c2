// Stand-in for Websockets' WebSocketFactory: creates the connection, here over ClientWebSocket.
namespace Websockets
{
    public static class WebSocketFactory
    {
        public static IWebSocketConnection Create()
        {
            return new WebSocketConnection();
        }
    }
}
