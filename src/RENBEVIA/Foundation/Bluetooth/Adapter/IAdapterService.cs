namespace RENBEVIA.Foundation.Bluetooth.Adapter
{
	/// <summary>
	///     Switches the Bluetooth adapter on and off.
	/// </summary>
	public interface IAdapterService
	{
		/// <summary>
		///     Whether the app may switch the adapter.
		/// </summary>
		bool IsStateChangeSupported();

		/// <summary>
		///     Switches Bluetooth off.
		/// </summary>
		void DisableBluetooth();

		/// <summary>
		///     Switches Bluetooth on.
		/// </summary>
		void EnableBluetooth();
	}
}
