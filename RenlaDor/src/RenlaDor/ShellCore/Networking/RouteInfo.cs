namespace RenlaDor.ShellCore.Networking
{
    /// <summary>
    /// Data that came from the device over a route.
    /// </summary>
    public class RouteInfo
    {
        public long Port { get; set; }
        public byte[] Route { get; set; }
    }
}
