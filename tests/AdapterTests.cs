/*
 * Checks, through a locator built by World.Init, that the adapter service switches the radio off
 * and on as seen through the adapter's IsOn. It also checks that the hearing-aid profile proxy
 * connection follows those same switches.
 */
using RENBEVIA.Foundation.Bluetooth.Abstractions;
using RENBEVIA.Foundation.Bluetooth.Adapter;
using RENBEVIA.Foundation.Bluetooth.GapAccess;
using Xunit;

namespace Tests
{
	public class AdapterTests
	{
		[Fact]
		public void DisableAndEnableSwitchTheRadio()
		{
			var locator = World.Init();
			var adapterService = locator.Resolve<IAdapterService>();
			var adapter = locator.Resolve<IAdapter>();

			// The disable and enable calls below are only meaningful if the service reports that
			// state changes are supported.
			Assert.True(adapterService.IsStateChangeSupported());
			adapterService.DisableBluetooth();
			Assert.False(adapter.IsOn);
			adapterService.EnableBluetooth();
			Assert.True(adapter.IsOn);
		}

		[Fact]
		public void HearingAidProfileProxyFollowsTheRadio()
		{
			var locator = World.Init();
			var profileService = locator.Resolve<IHearingAidProfileService>();
			var adapterService = locator.Resolve<IAdapterService>();

			// World.Init starts with Bluetooth on, so the proxy is expected to be connected before
			// any switch.
			Assert.True(profileService.IsProxyConnected);
			adapterService.DisableBluetooth();
			Assert.False(profileService.IsProxyConnected);
			adapterService.EnableBluetooth();
			Assert.True(profileService.IsProxyConnected);
		}
	}
}
