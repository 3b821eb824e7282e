/*
 * Bonds an Android Bluetooth device with retries and reads or removes its bond. BondAsync first
 * checks that Bluetooth is on and that the device is not already paired. It then takes the
 * per-device GapSemaphore and runs up to three attempts, each racing BondNative against a timeout
 * completion source registered through the task helper. BondNative registers a bond-state-changed
 * receiver, built with the completion source that CreateBondNative awaits, before it calls
 * CreateBond, and it unregisters the receiver in its finally block. Final failures are reported
 * through the track helper without being awaited. RemoveBond calls removeBond through Java
 * reflection, and RequiresDisconnection decides from the platform and the SDK level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using RENBEVIA.Foundation.Bluetooth.Abstractions.Exceptions;
using RENBEVIA.Foundation.Bluetooth.Abstractions.Models;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.GapAccess;
using RENBEVIA.Foundation.Bluetooth.Tracking;
using RENBEVIA.Foundation.Logger;
using RENBEVIA.Foundation.Shared.Abstractions.Models;
using RENBEVIA.Foundation.TaskExtension;
using RENBEVIA.Plugin.BLE.Abstractions.Contracts;
using IDevice = RENBEVIA.Foundation.Bluetooth.Device.IDevice;

#pragma warning disable CS1573 // Parameter has no matching param tag in the XML comment (but other parameters do)
#pragma warning disable CS1587 // XML comment is not placed on a valid language element
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

// Reflections of Android code needs to be unique for some methods.
#pragma warning disable RCS1213 // Remove unused member declaration.
#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable SA1600 // Elements should be documented
#pragma warning disable SA1629 // Documentation text should end with a period
#pragma warning disable SA1649 // File name should match first type name

namespace RENBEVIA.Foundation.Bluetooth.Droid.Services
{
	/// <summary>
	///     Bluetooth Bonding Service
	/// </summary>
	/// <seealso cref="IBondingService" />
	internal class BondingService : IBondingService
	{
		private readonly IBluetoothLE _bluetoothLe;
		private readonly ITaskHelper _taskHelper;
		private readonly ITrackHelper _trackHelper;

		/// <summary>
		/// If every attempt times out, BondAsync waits three times BondingTimeout before it returns
		/// false.
		/// </summary>
		private int BondingAttempts => 3;

		/// <summary>
		///     Timeout used for one attempt to bond a device.
		/// </summary>
		public static int BondingTimeout { get; internal set; } = 7500;

		/// <summary>
		///     Create new bonding service.
		/// </summary>
		/// <param name="bluetoothLe"></param>
		/// <param name="trackHelper"></param>
		/// <param name="taskHelper"></param>
		public BondingService(IBluetoothLE bluetoothLe, ITrackHelper trackHelper, ITaskHelper taskHelper)
		{
			_bluetoothLe = bluetoothLe;
			_trackHelper = trackHelper;
			_taskHelper = taskHelper;
		}

		/// <inheritdoc />
		public async Task<bool> BondAsync(IDevice device, CancellationToken cancellationToken)
		{
			// Declared outside the loop so that each attempt disposes the previous attempt's
			// registrations and the finally block disposes the last set.
			IList<CancellationTokenRegistration>? registrations = null;
			cancellationToken.ThrowIfCancellationRequested();

			if (!_bluetoothLe.IsOn)
				throw new BluetoothDisabledException();

			// This check runs before the semaphore is taken, so an already paired device returns
			// true without waiting on other GAP work for the same id.
			if (GetBondState(device) == BondState.Bonded)
			{
				Log.Message("Is already bonded.", device.ToString());
				return true;
			}

			// Awaited before the try block, so a cancelled wait throws without reaching the
			// finally block that releases a semaphore that was never taken.
			await GapSemaphore.WaitAsync(device.Id, cancellationToken, nameof(BondAsync));

			try
			{
				for (var i = 0; i < BondingAttempts; i++)
				{
					Log.Message($"Bonding. ({i})", device.ToString());

					try
					{
						var tcsTimeout = new TaskCompletionSource<bool>();
						_taskHelper.DisposeRegistrations(registrations);
						registrations = _taskHelper.RegisterCancellation(tcsTimeout, cancellationToken, BondingTimeout, nameof(BondAsync));
						using var attemptCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

						// If the timeout finished first - try again
						if (!await _taskHelper.WhenAny(BondNative(device, attemptCancellation.Token), tcsTimeout))
						{
							// The timed-out attempt's native bond ends, so its receiver is unregistered.
							attemptCancellation.Cancel();
							continue;
						}
					}
					catch (Exception ex)
					{
						// A caller cancellation is rethrown here, and the outer catch then tracks
						// it and rethrows it. Any other error is logged as a failed attempt and
						// the loop moves on.
						_taskHelper.DisposeRegistrations(registrations);
						cancellationToken.ThrowIfCancellationRequested();
						Log.Warning($"{i + 1}. attempt to bond failed: {ex.Message}", device.ToString());
						continue;
					}

					// Reached only when the bond attempt won the race and no exception was thrown.
					Log.Message("Bonded.", device.ToString());
					return true;
				}

				Log.Message("Not bonded.", device.ToString());
				// Tracking is not awaited, so the false result returns at once.
				_trackHelper.TrackBondingError(device, "Not bonded", cancellationToken).AsFireAndForget();
				return false;
			}
			catch (Exception ex)
			{
				Log.Message("Error bonding.", device.ToString());
				_trackHelper.TrackBondingError(device, ex.Message, cancellationToken).AsFireAndForget();
				throw;
			}
			finally
			{
				// Runs on every exit, including the early return true, so the semaphore is
				// released exactly once for each acquire.
				_taskHelper.DisposeRegistrations(registrations);
				GapSemaphore.Release(device.Id, nameof(BondAsync));
			}
		}

		/// <inheritdoc />
		public BondState GetBondState(IDevice device)
		{
			// Off is reported as Unknown rather than Unbonded, because the paired list cannot be
			// read.
			if (!_bluetoothLe.IsOn)
				return BondState.Unknown;

			var bondedDevices = _bluetoothLe.Adapter.GetPairedDevices();

			// The device counts as bonded only if its Id equals the Id of an entry in the
			// adapter's paired list.
			var isBonded = bondedDevices.Any(d => d.Id.Equals(device.Id));
			return isBonded ? BondState.Bonded : BondState.Unbonded;
		}

		/// <summary>
		///     Bonding / unbonding helper.
		/// </summary>
		/// <param name="device">The device.</param>
		public void RemoveBond(IDevice device)
		{
			try
			{
				Log.Message("Remove Android bonding.", device.ToString());
				var nativeDevice = (BluetoothDevice) device.PluginDevice.NativeDevice;
				// removeBond is found by name with no parameter types and invoked with an empty
				// argument array. Any failure, such as a missing method or a cast error, is only
				// logged, so the caller gets no signal.
				var removeBondingMethod = nativeDevice.Class.GetMethod("removeBond", null);
				removeBondingMethod.Invoke(nativeDevice, Array.Empty<Java.Lang.Object>());
			}
			catch (Exception ex)
			{
				Log.Exception(ex, null, LogChannels.Bluetooth, device.ToString());
			}
		}

		/// <summary>
		///     Checks whether a device needs to be disconnected before bonding.
		///     This is the case for D12 devices on an operating system that supports ASHA;
		///     otherwise the method will return false.
		/// </summary>
		/// <param name="device">Device to test.</param>
		/// <returns></returns>
		public bool RequiresDisconnection(IDevice device)
		{
			if (device.Platform != Platform.D12)
			{
				Log.Message($"Is not a D12 device ({device.Platform}) - does not need to be disconnected before bonding.", device.ToString());
				return false;
			}

			// API level 29 is Android 10. For example, SDK 28 returns false here, while 29 or
			// higher falls through to true.
			if ((int)Android.OS.Build.VERSION.SdkInt < 29)
			{
				Log.Message($"Is SDK version {Android.OS.Build.VERSION.SdkInt} and therefore does not support ASHA - does not need to be disconnected before bonding.", device.ToString());
				return false;
			}

			Log.Message("Is potentially a ASHA setup - so disconnect before bonding is required.", device.ToString());
			return true;
		}

		private async Task<bool> BondNative(IDevice device, CancellationToken cancellationToken)
		{
			BluetoothBondBroadcastReceiver bondStateChangedBroadcastReceiver = null;
			try
			{
				var nativeDevice = (BluetoothDevice) device.PluginDevice.NativeDevice;

				// This path returns before any receiver is registered, so the receiver stays null
				// and the finally block's unregister call fails silently.
				if (nativeDevice.BondState == Bond.Bonded)
					return true;

				var tsBondingCompletionSource = new TaskCompletionSource<bool>();
				// Each call has its own receiver, which its finally block unregisters.
				bondStateChangedBroadcastReceiver = new BluetoothBondBroadcastReceiver(tsBondingCompletionSource, nativeDevice);
				// The receiver is registered before CreateBond is called, so a quick state-change
				// broadcast is not missed.
				Android.App.Application.Context.RegisterReceiver(bondStateChangedBroadcastReceiver, new Android.Content.IntentFilter(BluetoothDevice.ActionBondStateChanged));

				var result = await CreateBondNative(nativeDevice, cancellationToken, tsBondingCompletionSource);
				// A true completion alone is not enough; the native state must also read Bonded.
				return result && nativeDevice.BondState == Bond.Bonded;
			}
			catch (Exception ex)
			{
				Log.Exception(ex, null, LogChannels.Bluetooth, device.ToString());
				// Errors become false, so a failed attempt reaches BondAsync as a result rather
				// than as an exception.
				return false;
			}
			finally
			{
				try
				{
					Android.App.Application.Context.UnregisterReceiver(bondStateChangedBroadcastReceiver);
				}
				catch
				{
				}
			}
		}

		private static async Task<bool> CreateBondNative(BluetoothDevice device, CancellationToken cancellationToken, TaskCompletionSource<bool> tsBondingCompletionSource)
		{
			device.CreateBond();

			// Cancellation, whether from the timed-out attempt's linked source or from the caller,
			// completes the source with false, so the await below cannot hang.
			var registration = cancellationToken.Register(() =>
			{
				if (!tsBondingCompletionSource.Task.IsCompleted)
					tsBondingCompletionSource.TrySetResult(false);
			});

			var result = await tsBondingCompletionSource.Task;

			registration.Dispose();

			return result;
		}
	}
}
