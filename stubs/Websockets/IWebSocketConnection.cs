// Stand-in for Websockets' IWebSocketConnection: a text socket that is opened, written to and raises its events.
using System;

namespace Websockets
{
    public interface IWebSocketConnection
    {
        bool IsOpen { get; }

        event Action OnOpened;

        event Action<string> OnMessage;

        event Action OnClosed;

        void Open(string url, string protocol = null);

        void Send(string message);
    }
}
