namespace RenlaDor.ShellCore.Networking
{
    /// <summary>
    /// First byte of every routing-service frame. Frames that belong to a route carry the route's
    /// port as four big-endian bytes after it.
    /// </summary>
    public enum M2MCode : byte
    {
        REQUEST_IDENTITY = 1,
        IDENTITY = 2,
        PORT_OPENED = 3,
        REQUEST_SEND = 4,
        REQUEST_SEND_CONTROL = 5,
        ROUTE_DATA = 6,
        ERROR = 7,
        ROUTE_CLOSED = 8
    }
}
