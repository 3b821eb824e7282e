namespace RENBEVIA.Foundation.Bluetooth.Communication.ProgrammingService
{
	/// <summary>
	///     The answer to a control request: the device's result code, or what kept it from answering.
	/// </summary>
	public enum ControlChannelResponse
	{
		Success = 0,
		GAP_INCORRECT_AFC_PARAMETERS = 1,

		/// <summary>
		///     The side has no connected device with a control channel.
		/// </summary>
		NotAvailable = 0xFD,

		/// <summary>
		///     The reply was too short or answered another request.
		/// </summary>
		InvalidResponse = 0xFE,

		Cancelled = 0xFF,
	}
}
