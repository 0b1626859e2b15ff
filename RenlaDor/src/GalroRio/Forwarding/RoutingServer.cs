/*
 * Runs one TCP forward. listen accepts clients in a background loop and hands each one to route,
 * which gives it its own ShellRoutingHandler. Each connection goes through connect, identity
 * request, a ports call with that identity and port opened; only then is the client stream read
 * and sent as REQUEST_SEND frames, while ROUTE_DATA from the device is written back to the client.
 * Each live connection's teardown action is kept in openRoutes, so close can end all of them. The
 * static helpers pick a free local port or check a requested one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DalmeTor.Messages;
using RenlaDor.Networking;
using RenlaDor.ShellCore.Networking;
using ShellCore.Networking;

namespace GalroRio.Forwarding
{
    /// <summary>
    /// One forward: listens on the association's local port (this machine only, or every
    /// interface when IsUnrestricted) and carries each connection's bytes to the device's remote
    /// port and back through a route of the routing service.
    /// </summary>
    public class RoutingServer
    {
        public DevicePortAssociation association;

        private TcpListener listener;
        /// <summary>
        /// Teardown actions of live connections. The accept loop, handler events and close reach
        /// this list from different threads, so every access locks it.
        /// </summary>
        private readonly List<Action> openRoutes = new List<Action>();
        private bool closed;

        public RoutingServer(DevicePortAssociation association)
        {
            this.association = association;
        }

        public void listen()
        {
            // Without IsUnrestricted the listener binds loopback only, so other machines cannot
            // connect.
            listener = new TcpListener(association.IsUnrestricted ? IPAddress.Any : IPAddress.Loopback, int.Parse(association.LocalPort));
            listener.Start();
            Task.Run(async () =>
            {
                // After close stops the listener, the pending accept throws; the exception is
                // logged, and the loop then sees closed and exits.
                while (!closed)
                {
                    try
                    {
                        route(await listener.AcceptTcpClientAsync());
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(e);
                    }
                }
            });
        }

        public void close()
        {
            closed = true;
            listener?.Stop();
            Action[] routes;
            lock (openRoutes)
            {
                // The actions are copied under the lock and run outside it, because each one locks
                // openRoutes again to remove itself.
                routes = openRoutes.ToArray();
                openRoutes.Clear();
            }
            foreach (Action end in routes) end();
        }

        /// <summary>
        /// Opens a route for the connection; its bytes start to flow once the route's port is open.
        /// </summary>
        private void route(TcpClient client)
        {
            var handler = new ShellRoutingHandler(association.Device.Serial);
            var stream = client.GetStream();
            // end is declared before it is assigned so the lambda can remove itself from
            // openRoutes. Several events can call it, and a later Remove finds nothing to remove.
            Action end = null;
            end = () =>
            {
                lock (openRoutes) openRoutes.Remove(end);
                handler.Close();
                client.Close();
            };
            lock (openRoutes) openRoutes.Add(end);

            // The identity is requested only once the WebSocket is connected.
            handler.OnConnected += (sender, e) => handler.GetIdentifierForDevice();
            handler.OnIdentityRetrieved += async (sender, identity) =>
            {
                var service = ShellAPI.Instance().GetShellRESTService();
                // Asks the service for a REDIRECT route from this identity to the device's remote
                // port; a failed response tears down the connection.
                var response = await service.callPorts(service.getRESTUrl() + "devices/" + association.Device.Serial + "/ports/",
                    identity, association.RemotePort, ShellRESTService.M2MServiceType.REDIRECT);
                if (!response.ok()) end();
            };
            handler.OnPortOpened += (sender, port) => Task.Run(async () =>
            {
                // The identity is null because an outgoing frame needs only the route's port.
                var connection = new DeviceConnection(null, port);
                var buffer = new byte[16384];
                try
                {
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        // data holds exactly the bytes just read, so no leftover bytes from an
                        // earlier, longer read go into the frame.
                        var data = new byte[read];
                        Array.Copy(buffer, data, read);
                        handler.DispatchCommand(new ShellCommand(connection, M2MCode.REQUEST_SEND, data));
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e);
                }
                // A read of zero bytes (the client closed) and a read error both end the
                // connection.
                end();
            });
            handler.OnRouteSet += (sender, info) =>
            {
                try
                {
                    // The device's bytes go straight back to the client; a failed write ends the
                    // connection.
                    stream.Write(info.Route, 0, info.Route.Length);
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e);
                    end();
                }
            };
            handler.OnClosed += (sender, e) => end();
            handler.OnError += (sender, error) => end();
            handler.Open();
        }

        /// <summary>
        /// A port that nothing on this machine listens on now.
        /// </summary>
        public static int FreeTcpPort()
        {
            // Port 0 lets the system choose a free port. The probe is stopped before returning, so
            // another process can take that port before the caller binds it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Whether the local port can be listened on: false when it is taken or not a port number.
        /// </summary>
        public static bool checkPortAvailability(string port)
        {
            int number;
            // Example: "8080" goes on to the probe, while "70000" and "abc" return false without
            // opening a socket.
            if (!int.TryParse(port, out number) || number < IPEndPoint.MinPort || number > IPEndPoint.MaxPort)
                return false;
            try
            {
                // The probe binds every interface, which covers both addresses listen may bind.
                var probe = new TcpListener(IPAddress.Any, number);
                probe.Start();
                probe.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
