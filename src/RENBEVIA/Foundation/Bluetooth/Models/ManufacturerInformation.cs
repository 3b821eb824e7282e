namespace RENBEVIA.Foundation.Bluetooth.Models
{
	/// <summary>
	///     Whose manufacturer data a device advertises.
	/// </summary>
	public enum ManufacturerInformation
	{
		NotAvailable,
		FromQuabetixFenlanixAndTaltalin,
		NotFromQuabetixFenlanixAndTaltalin,
	}
}
