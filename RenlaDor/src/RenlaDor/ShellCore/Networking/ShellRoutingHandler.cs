using System;
using System.Text;
using System.Threading.Tasks;
using RenlaDor.Networking.Websocket;
using RenlaDor.Storage;
using ShellCore.Networking;

namespace RenlaDor.ShellCore.Networking
{
    /// <summary>
    /// Client of the routing service for one device. Open connects (OnConnected),
    /// GetIdentifierForDevice asks for this client's identity (OnIdentityRetrieved); the ports call
    /// with that identity opens a route (OnPortOpened), whose data then arrives through OnRouteSet.
    /// OnClosed tells that the route or the connection ended, OnError that it failed.
    /// </summary>
    public class ShellRoutingHandler
    {
        private readonly string serial;
        private readonly RoutingSocket socket = new RoutingSocket();
        private bool ended;

        public event EventHandler OnConnected;
        public event EventHandler<string> OnIdentityRetrieved;
        public event EventHandler<int> OnPortOpened;
        public event EventHandler<RouteInfo> OnRouteSet;
        public event EventHandler OnClosed;
        public event EventHandler<string> OnError;

        /// <summary>
        /// The route's port, as the ports call gave it.
        /// </summary>
        public long? RoutingPort { get; set; }

        public ShellRoutingHandler(string serial)
        {
            this.serial = serial;
            socket.OnFrame += HandleFrame;
            socket.OnClosed += () => End(null);
        }

        /// <summary>
        /// Connects in the background and returns at once.
        /// </summary>
        public void Open()
        {
            Task.Run(async () =>
            {
                try
                {
                    var uri = RoutingSocket.GetRoutingUri(ShellAPI.Instance().GetShellRESTService().getRESTUrl(), serial);
                    await socket.ConnectAsync(uri, SecureStorage.getSettingsContent().AuthToken);
                }
                catch (Exception e)
                {
                    End(e.InnerException != null ? e.InnerException.Message : e.Message);
                    return;
                }
                OnConnected?.Invoke(this, EventArgs.Empty);
                await socket.ReceiveAsync();
            });
        }

        public void GetIdentifierForDevice()
        {
            socket.Send(new[] { (byte)M2MCode.REQUEST_IDENTITY });
        }

        public void DispatchCommand(ShellCommand command)
        {
            socket.Send(command.Encode());
        }

        public void Close()
        {
            ended = true;
            socket.Close();
        }

        private void HandleFrame(byte[] frame)
        {
            if (frame.Length == 0) return;
            switch ((M2MCode)frame[0])
            {
                case M2MCode.IDENTITY:
                    OnIdentityRetrieved?.Invoke(this, Encoding.UTF8.GetString(frame, 1, frame.Length - 1));
                    break;
                case M2MCode.PORT_OPENED:
                    if (frame.Length >= 5) OnPortOpened?.Invoke(this, ShellCommand.ReadPort(frame, 1));
                    break;
                case M2MCode.ROUTE_DATA:
                    var command = new ShellCommand(null, M2MCode.ROUTE_DATA, null);
                    command.Decode(frame, 0, frame.Length);
                    OnRouteSet?.Invoke(this, new RouteInfo { Port = command.Port, Route = command.Data });
                    break;
                case M2MCode.ERROR:
                    End(Encoding.UTF8.GetString(frame, 1, frame.Length - 1));
                    break;
                case M2MCode.ROUTE_CLOSED:
                    End(null);
                    break;
            }
        }

        /// <summary>
        /// Raises OnError or OnClosed once, unless Close ended the connection from this side.
        /// </summary>
        private void End(string error)
        {
            lock (socket)
            {
                if (ended) return;
                ended = true;
            }
            if (error != null)
                OnError?.Invoke(this, error);
            else
                OnClosed?.Invoke(this, EventArgs.Empty);
            socket.Close();
        }
    }
}
