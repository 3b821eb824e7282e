/*
 * Drives the bonding service against devices that World puts in range. The cases are a bond and
 * its removal, a device that is already bonded, a device that never accepts a bond, a cancelled
 * attempt, and a radio that is switched off. It also checks which platform and SDK pairs need a
 * disconnect before bonding. BondingService.BondingTimeout is static, so each test that waits for
 * a bond answer sets it first.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using RENBEVIA.Foundation.Bluetooth.Abstractions.Exceptions;
using RENBEVIA.Foundation.Bluetooth.Abstractions.Models;
using RENBEVIA.Foundation.Bluetooth.Adapter;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.Droid.Services;
using RENBEVIA.Foundation.Shared.Abstractions.Models;
using Xunit;

namespace Tests
{
	public class BondingTests
	{
		[Fact]
		public async Task BondsADeviceAndRemovesTheBond()
		{
			var locator = World.Init();
			// With 10000 ms here and a 2000 ms token, a missing broadcast would end in
			// cancellation rather than in a result.
			BondingService.BondingTimeout = 10000;
			var bondingService = locator.Resolve<IBondingService>();
			var nativeDevice = World.InRange("7a:00:00:00:00:01");
			var device = locator.CoreDevice(nativeDevice);
			// A device fresh from InRange is expected to map from the native Bond value to
			// Unbonded.
			Assert.Equal(BondState.Unbonded, bondingService.GetBondState(device));

			// The bond-state broadcast ends the attempt long before its timeout.
			Assert.True(await bondingService.BondAsync(device, new CancellationTokenSource(2000).Token));
			Assert.Equal(Bond.Bonded, nativeDevice.BondState);
			Assert.Equal(BondState.Bonded, bondingService.GetBondState(device));

			bondingService.RemoveBond(device);
			Assert.Equal(BondState.Unbonded, bondingService.GetBondState(device));
		}

		[Fact]
		public async Task ABondedDeviceIsNotAskedAgain()
		{
			var locator = World.Init();
			var nativeDevice = World.InRange("7a:00:00:00:00:01");
			// With AcceptsBond false, any real bond request would fail, so a true result shows
			// that BondAsync returned on the existing Bonded state without asking.
			nativeDevice.BondState = Bond.Bonded;
			nativeDevice.AcceptsBond = false;

			Assert.True(await locator.Resolve<IBondingService>().BondAsync(locator.CoreDevice(nativeDevice), CancellationToken.None));
		}

		[Fact]
		public async Task ADeviceThatNeverAnswersIsTriedThreeTimesThenTracked()
		{
			var locator = World.Init();
			BondingService.BondingTimeout = 100;
			var nativeDevice = World.InRange("7a:00:00:00:00:01");
			nativeDevice.AcceptsBond = false;
			var stopwatch = Stopwatch.StartNew();

			// Once every try has timed out under a token that is never cancelled, a false result
			// is expected rather than an exception.
			Assert.False(await locator.Resolve<IBondingService>().BondAsync(locator.CoreDevice(nativeDevice), CancellationToken.None));
			// Three timeouts of 100 ms; a timer may fire a little early.
			Assert.True(stopwatch.ElapsedMilliseconds > 250);
			// Exactly one recorded entry is expected for all three failed tries, not one entry per
			// try.
			Assert.Equal(new[] { "Not bonded" }, locator.TrackedErrors());
			// Each timed-out try has unregistered its bond-state receiver.
			Assert.Equal(0, Android.App.Application.Context.RegisteredReceivers);
		}

		[Fact]
		public async Task CancellingThrowsAndFreesTheDevice()
		{
			var locator = World.Init();
			// The long timeout leaves the 100 ms token as the only thing that can end the first
			// attempt.
			BondingService.BondingTimeout = 10000;
			var bondingService = locator.Resolve<IBondingService>();
			var nativeDevice = World.InRange("7a:00:00:00:00:01");
			nativeDevice.AcceptsBond = false;
			var device = locator.CoreDevice(nativeDevice);

			// ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
			await Assert.ThrowsAnyAsync<OperationCanceledException>(() => bondingService.BondAsync(device, new CancellationTokenSource(100).Token));

			// The device's GAP semaphore was released, so the next bond goes through.
			nativeDevice.AcceptsBond = true;
			Assert.True(await bondingService.BondAsync(device, new CancellationTokenSource(5000).Token));
		}

		[Fact]
		public async Task WithTheRadioOffBondingThrowsAndTheStateIsUnknown()
		{
			var locator = World.Init();
			var bondingService = locator.Resolve<IBondingService>();
			var device = locator.CoreDevice(World.InRange("7a:00:00:00:00:01"));
			// The radio goes off after the device is created, so the device exists but bonding
			// must fail.
			locator.Resolve<IAdapterService>().DisableBluetooth();

			await Assert.ThrowsAsync<BluetoothDisabledException>(() => bondingService.BondAsync(device, CancellationToken.None));
			// With the radio off, the expected state is Unknown rather than Unbonded.
			Assert.Equal(BondState.Unknown, bondingService.GetBondState(device));
		}

		/// <summary>
		/// Only the first row expects true. Lowering the SDK to 28, or switching the platform to
		/// Unknown at 33, both give false, so the platform and the SDK level each decide.
		/// </summary>
		[Theory]
		[InlineData(Platform.D12, 29, true)]
		[InlineData(Platform.D12, 28, false)]
		[InlineData(Platform.Unknown, 33, false)]
		public void OnlyD12OnAshaCapableAndroidNeedsADisconnectBeforeBonding(Platform platform, int sdk, bool expected)
		{
			var locator = World.Init();
			Android.OS.Build.VERSION.SdkInt = sdk;
			var device = locator.CoreDevice(World.InRange("7a:00:00:00:00:01"));
			device.Platform = platform;

			Assert.Equal(expected, locator.Resolve<IBondingService>().RequiresDisconnection(device));
		}
	}
}
