using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.Discovery;
using RENBEVIA.Foundation.Bluetooth.Tracking;
using RENBEVIA.Foundation.Bluetooth.Utils;
using RENBEVIA.Foundation.Locator.Basic;
using RENBEVIA.Plugin.BLE;
using RENBEVIA.Plugin.BLE.Abstractions.Contracts;

namespace RENBEVIA.Foundation.Bluetooth
{
	/// <summary>
	///     Registrations shared by every platform.
	/// </summary>
	public static class BluetoothBase
	{
		/// <summary>
		///     Registers the shared defaults; a platform may register its own under the same interfaces afterwards.
		/// </summary>
		public static void InitBase(IBasicServiceCollection serviceCollection, IBasicLocator locator)
		{
			serviceCollection.RegisterSingleton<IBluetoothLE, BluetoothLE>();
			serviceCollection.RegisterSingleton<ITrackHelper, TrackHelper>();
			serviceCollection.RegisterSingleton<IRandomIdGenerator, RandomIdGenerator>();
			serviceCollection.RegisterSingleton<IAdvertisingDataParser, AdvertisingDataParser>();
			serviceCollection.RegisterSingleton<IDeviceFactory, DeviceFactory>();
		}
	}
}
