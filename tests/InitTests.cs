/*
 * Checks that after World.Init each registered interface resolves: the Android services by their
 * exact types, and the remaining ones, such as the plug-in's IBluetoothLE and the task helper,
 * only as non-null. IAdapter is aliased to the library's own abstraction because the imported
 * plug-in contracts namespace declares an IAdapter too.
 */
using RENBEVIA.Foundation.Bluetooth.Abstractions;
using RENBEVIA.Foundation.Bluetooth.Adapter;
using RENBEVIA.Foundation.Bluetooth.Communication.ProgrammingService;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.Discovery;
using RENBEVIA.Foundation.Bluetooth.Droid.Services;
using RENBEVIA.Foundation.Bluetooth.GapAccess;
using RENBEVIA.Foundation.Bluetooth.Tracking;
using RENBEVIA.Foundation.Bluetooth.Utils;
using RENBEVIA.Foundation.TaskExtension;
using RENBEVIA.Plugin.BLE.Abstractions.Contracts;
using Xunit;
using IAdapter = RENBEVIA.Foundation.Bluetooth.Abstractions.IAdapter;

namespace Tests
{
	public class InitTests
	{
		[Fact]
		public void EveryRegisteredInterfaceResolvesToTheAndroidService()
		{
			var locator = World.Init();

			Assert.IsType<AdapterService>(locator.Resolve<IAdapterService>());
			Assert.IsType<BondingService>(locator.Resolve<IBondingService>());
			Assert.IsType<DiscoveryService>(locator.Resolve<IDiscoveryService>());
			Assert.IsType<NativeConnectionService>(locator.Resolve<INativeConnectionService>());
			Assert.IsType<ControlChannelNative>(locator.Resolve<IControlChannel>());
			// Written out in full because Adapter is also the name of an imported namespace.
			Assert.IsType<RENBEVIA.Foundation.Bluetooth.Droid.Services.Adapter>(locator.Resolve<IAdapter>());
			Assert.IsType<MtuService>(locator.Resolve<IMtuService>());
			Assert.IsType<HearingAidProfileService>(locator.Resolve<IHearingAidProfileService>());
			Assert.NotNull(locator.Resolve<IBluetoothLE>());
			// This resolves to the RecordingTrackHelper that World.Init registers over the
			// library's own helper.
			Assert.NotNull(locator.Resolve<ITrackHelper>());
			Assert.NotNull(locator.Resolve<IRandomIdGenerator>());
			Assert.NotNull(locator.Resolve<IAdvertisingDataParser>());
			Assert.NotNull(locator.Resolve<IDeviceFactory>());
			Assert.NotNull(locator.Resolve<ITaskHelper>());
		}
	}
}
