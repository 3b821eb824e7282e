/*
 * Turns the phone's Bluetooth radio on or off through the Android BluetoothManager system service,
 * and reports that such state changes are supported. Each call looks up the adapter again. If the
 * service or the adapter is unavailable, the null-conditional calls do nothing.
 */
using Android.App;
using Android.Bluetooth;
using RENBEVIA.Foundation.Bluetooth.Adapter;

namespace RENBEVIA.Foundation.Bluetooth.Droid.Services
{
	/// <summary>
	///     Bluetooth Adapter Service
	/// </summary>
	internal class AdapterService : IAdapterService
	{
		/// <inheritdoc />
		public bool IsStateChangeSupported()
		{
			return true;
		}

		/// <inheritdoc />
		public void DisableBluetooth()
		{
			var bluetoothManager = Application.Context.GetSystemService("bluetooth") as BluetoothManager;
			var bluetoothAdapter = bluetoothManager?.Adapter;
			bluetoothAdapter?.Disable();
		}

		/// <inheritdoc />
		public void EnableBluetooth()
		{
			var bluetoothManager = Application.Context.GetSystemService("bluetooth") as BluetoothManager;
			var bluetoothAdapter = bluetoothManager?.Adapter;
			bluetoothAdapter?.Enable();
		}
	}
}
