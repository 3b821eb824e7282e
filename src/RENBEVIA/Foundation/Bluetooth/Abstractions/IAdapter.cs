namespace RENBEVIA.Foundation.Bluetooth.Abstractions
{
	/// <summary>
	///     The Bluetooth adapter of the phone.
	/// </summary>
	public interface IAdapter
	{
		/// <summary>
		///     Whether Bluetooth is on.
		/// </summary>
		bool IsOn { get; }
	}
}
