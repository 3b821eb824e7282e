namespace RENBEVIA.Foundation.Bluetooth.Abstractions.Models
{
	/// <summary>
	///     Bond state of a device; Unknown while Bluetooth is off.
	/// </summary>
	public enum BondState
	{
		Unknown,
		Unbonded,
		Bonded,
	}
}
