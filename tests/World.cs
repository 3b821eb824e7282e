using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.Droid;
using RENBEVIA.Foundation.Bluetooth.Tracking;
using RENBEVIA.Foundation.Locator.Basic;
using Xunit;

// The Android stand-in's world is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	internal static class World
	{
		/// <summary>
		///     Starts from an empty radio world with Bluetooth on, and joins the library as the host
		///     app does; errors are tracked into a list.
		/// </summary>
		public static BasicLocator Init()
		{
			Application.Context = new Context();
			var locator = new BasicLocator();
			Bluetooth.Init(locator, locator);
			locator.RegisterSingleton<ITrackHelper, RecordingTrackHelper>();
			return locator;
		}

		public static BluetoothDevice InRange(string address, string name = "Device")
		{
			var device = new BluetoothDevice(address, name);
			BluetoothAdapter.DefaultAdapter.DevicesInRange.Add(device);
			return device;
		}

		public static IDevice CoreDevice(this BasicLocator locator, BluetoothDevice nativeDevice)
		{
			return locator.Resolve<IDeviceFactory>().Create(new RENBEVIA.Plugin.BLE.Device(nativeDevice));
		}

		public static List<string> TrackedErrors(this BasicLocator locator)
		{
			return ((RecordingTrackHelper)locator.Resolve<ITrackHelper>()).Errors;
		}
	}

	internal class RecordingTrackHelper : ITrackHelper
	{
		public List<string> Errors { get; } = new List<string>();

		public Task TrackBondingError(IDevice device, string message, CancellationToken cancellationToken)
		{
			lock (Errors)
				Errors.Add(message);
			return Task.CompletedTask;
		}

		public void TrackAddressError(Guid id, string message)
		{
			lock (Errors)
				Errors.Add(message);
		}
	}
}
