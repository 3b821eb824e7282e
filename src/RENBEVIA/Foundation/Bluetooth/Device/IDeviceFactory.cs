using RENBEVIA.Plugin.BLE.Abstractions.Contracts;
using IPluginDevice = RENBEVIA.Plugin.BLE.Abstractions.Contracts.IDevice;

namespace RENBEVIA.Foundation.Bluetooth.Device
{
	/// <summary>
	///     Makes devices from the BLE plug-in's devices.
	/// </summary>
	public interface IDeviceFactory
	{
		IDevice Create(IPluginDevice pluginDevice);
	}

	/// <inheritdoc />
	public class DeviceFactory : IDeviceFactory
	{
		private readonly IBluetoothLE _bluetoothLe;

		/// <summary>
		///     Create new device factory.
		/// </summary>
		public DeviceFactory(IBluetoothLE bluetoothLe)
		{
			_bluetoothLe = bluetoothLe;
		}

		/// <inheritdoc />
		public IDevice Create(IPluginDevice pluginDevice)
		{
			return new Device(pluginDevice, _bluetoothLe.Adapter);
		}
	}
}
