namespace RENBEVIA.Foundation.Bluetooth.Models
{
	/// <summary>
	///     Whether a device is a CROS sender, which only sends sound to the other side.
	/// </summary>
	public enum CrosSenderType
	{
		NoCrosSender,
		CrosSender,
	}
}
