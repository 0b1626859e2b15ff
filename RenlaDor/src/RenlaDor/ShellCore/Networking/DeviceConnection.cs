namespace RenlaDor.ShellCore.Networking
{
    /// <summary>
    /// A route to a device: the identity the routing service gave this client and the route's
    /// port.
    /// </summary>
    public class DeviceConnection
    {
        public string Identity { get; private set; }
        public long? Port { get; private set; }

        public DeviceConnection(string identity, long? port)
        {
            Identity = identity;
            Port = port;
        }
    }
}
