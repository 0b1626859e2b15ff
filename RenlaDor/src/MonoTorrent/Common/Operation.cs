namespace MonoTorrent.Common
{
	/// <summary>
	/// returns the number of bytes processed for a given target 
	/// </summary>
    public delegate long Operation<T>(T target);
}
