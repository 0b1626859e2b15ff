namespace DalmeTor.Messages
{
    /// <summary>
    /// Event ids of the entries SystemLogger writes.
    /// </summary>
    public enum ExceptionTag
    {
        Unknown = 0,
        ForwardingService = 1
    }
}
