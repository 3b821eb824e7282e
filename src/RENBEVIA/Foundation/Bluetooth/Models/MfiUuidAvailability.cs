namespace RENBEVIA.Foundation.Bluetooth.Models
{
	/// <summary>
	///     Whether a device advertises the MFi service UUID.
	/// </summary>
	public enum MfiUuidAvailability
	{
		IsAvailable,
		IsNotAvailable,
	}
}
