namespace RENBEVIA.Foundation.Bluetooth.GapAccess
{
	/// <summary>
	///     Whether the phone supports a feature, once known.
	/// </summary>
	public enum SupportState
	{
		Unknown,
		Supported,
		NotSupported,
	}
}
