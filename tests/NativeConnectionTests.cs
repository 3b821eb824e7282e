/*
 * Tests the native connection service. ACL connect events must reach AclConnected once even when
 * watching is started twice, the ACL receiver must forward only connect intents that carry a
 * device, and CloseGatt and ForceDisconnect must drop the link. Error codes must also get names
 * and ignore flags. AclBluetoothReceiver is driven directly with hand-built intents, without a
 * locator.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using RENBEVIA.Foundation.Bluetooth.Droid.Services;
using RENBEVIA.Foundation.Bluetooth.GapAccess;
using RENBEVIA.Foundation.Bluetooth.Utils;
using RENBEVIA.Plugin.BLE.Abstractions.EventArgs;
using Xunit;

namespace Tests
{
	public class NativeConnectionTests
	{
		[Fact]
		public async Task AConnectRaisesAclConnectedOnceEvenAfterASecondStart()
		{
			var locator = World.Init();
			var connectionService = locator.Resolve<INativeConnectionService>();
			var device = locator.CoreDevice(World.InRange("7a:00:00:00:00:01"));
			var ids = new List<Guid>();
			var connected = new TaskCompletionSource<Guid>();
			connectionService.AclConnected += (sender, id) =>
			{
				lock (ids)
					ids.Add(id);
				// TrySetResult means a second raise does not throw, so the Single check below can
				// catch it instead.
				connected.TrySetResult(id);
			};

			connectionService.StartAclChanges();
			// The second start must not add a second watcher; the check is that only one id
			// arrives.
			connectionService.StartAclChanges();
			Assert.True(await device.ConnectAsync(CancellationToken.None, false));

			Assert.Equal(device.Id, await connected.Task.WaitAsync(TimeSpan.FromSeconds(5)));
			// Waits after the first event so that a duplicate would have time to arrive.
			await Task.Delay(200);
			Assert.Single(ids);
		}

		[Fact]
		public void TheAclReceiverForwardsOnlyConnectsOfAKnownDevice()
		{
			var ids = new List<Guid>();
			// The callback is ids.Add, so every forwarded Guid is recorded in order.
			var receiver = new AclBluetoothReceiver(ids.Add);
			// The address is upper case while the expected Guid is made from the lower-case form,
			// so the conversion is expected to ignore case.
			var device = new BluetoothDevice("7A:00:00:00:00:01", "Device");

			// A connect intent without a device extra is expected to be dropped, and so is the
			// disconnect intent that follows.
			receiver.OnReceive(Application.Context, new Intent(BluetoothDevice.ActionAclConnected));
			receiver.OnReceive(Application.Context, new Intent(BluetoothDevice.ActionAclDisconnected).PutExtra(BluetoothDevice.ExtraDevice, device));
			receiver.OnReceive(Application.Context, new Intent(BluetoothDevice.ActionAclConnected).PutExtra(BluetoothDevice.ExtraDevice, device));

			Assert.Equal(new[] { Settings.ToGuid("7a:00:00:00:00:01") }, ids);
		}

		[Fact]
		public async Task CloseGattAndForceDisconnectDropTheLink()
		{
			var locator = World.Init();
			var connectionService = locator.Resolve<INativeConnectionService>();
			var nativeDevice = World.InRange("7a:00:00:00:00:01");
			var device = locator.CoreDevice(nativeDevice);

			// After connecting with true as the second argument, CloseGatt must also clear
			// AutoConnectActive.
			await device.ConnectAsync(CancellationToken.None, true);
			connectionService.CloseGatt(device);
			Assert.False(device.AutoConnectActive);
			Assert.False(nativeDevice.IsConnected);

			await device.ConnectAsync(CancellationToken.None, false);
			connectionService.ForceDisconnect(device);
			Assert.False(nativeDevice.IsConnected);
		}

		/// <summary>
		/// The two ignore sets differ: 133 and 257 are ignored only as errors, 8 and the two
		/// Settings codes only as connection lost, 0 as both, and 6 and 62 as neither.
		/// </summary>
		[Theory]
		[InlineData(Settings.AdapterErrorCode, "ADAPTER_OFF", true, false)]
		[InlineData(Settings.MissedConnectionLostEventErrorCode, "MISSED_CONNECTION_LOST_EVENT", true, false)]
		[InlineData(0, "CON_SUCCESS", true, true)]
		[InlineData(8, "CONN_TIMEOUT", true, false)]
		[InlineData(133, "GATT_ERROR", false, true)]
		[InlineData(257, "Not specified", false, true)]
		[InlineData(6, "AUTOCONNECT_NOT_SUPPORTED?", false, false)]
		[InlineData(62, "CONN_FAIL_ESTABLISH", false, false)]
		public void ErrorCodesAreNamedAndIgnored(int errorCode, string description, bool ignoredAsConnectionLost, bool ignoredAsError)
		{
			var connectionService = World.Init().Resolve<INativeConnectionService>();
			// Only ErrorCode is set here; AddErrorDescription is expected to fill ErrorMessage on
			// the same object.
			var errorEventArgs = new DeviceErrorEventArgs { ErrorCode = errorCode };

			connectionService.AddErrorDescription(errorEventArgs);

			Assert.Equal(description, errorEventArgs.ErrorMessage);
			Assert.Equal(ignoredAsConnectionLost, connectionService.IgnoreConnectionLostCode(errorCode));
			Assert.Equal(ignoredAsError, connectionService.IgnoreErrorCode(errorCode));
		}
	}
}
