using RENBEVIA.Plugin.BLE.Abstractions.Contracts;

namespace RENBEVIA.Foundation.Bluetooth.Adapter
{
	/// <summary>
	///     Adapter whose state is read from the BLE plug-in.
	/// </summary>
	public class Adapter : Abstractions.IAdapter
	{
		private readonly IBluetoothLE _bluetoothLe;

		/// <summary>
		///     Create new adapter.
		/// </summary>
		/// <param name="bluetoothLe">BLE plug-in.</param>
		public Adapter(IBluetoothLE bluetoothLe)
		{
			_bluetoothLe = bluetoothLe;
		}

		/// <inheritdoc />
		public bool IsOn => _bluetoothLe.IsOn;
	}
}
