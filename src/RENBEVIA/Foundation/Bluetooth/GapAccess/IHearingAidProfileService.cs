namespace RENBEVIA.Foundation.Bluetooth.GapAccess
{
	/// <summary>
	///     The phone's hearing-aid (ASHA) profile.
	/// </summary>
	public interface IHearingAidProfileService
	{
		/// <summary>
		///     Whether the profile proxy is connected.
		/// </summary>
		bool IsProxyConnected { get; }
	}
}
