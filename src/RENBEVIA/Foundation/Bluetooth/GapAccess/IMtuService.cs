namespace RENBEVIA.Foundation.Bluetooth.GapAccess
{
	/// <summary>
	///     The MTU negotiation of a platform.
	/// </summary>
	public interface IMtuService
	{
	}
}
