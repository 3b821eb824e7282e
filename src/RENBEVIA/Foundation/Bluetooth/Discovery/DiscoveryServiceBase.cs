using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Bluetooth.Abstractions.Exceptions;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.GapAccess;
using RENBEVIA.Foundation.Logger;
using RENBEVIA.Foundation.Shared.Abstractions.Models;
using RENBEVIA.Plugin.BLE.Abstractions.Contracts;
using IDevice = RENBEVIA.Foundation.Bluetooth.Device.IDevice;
using IPluginDevice = RENBEVIA.Plugin.BLE.Abstractions.Contracts.IDevice;

namespace RENBEVIA.Foundation.Bluetooth.Discovery
{
	/// <summary>
	///     The platform-independent part of the search: its state, the read-out of a device, and
	///     the event for each hearing aid read out. The platform finds the devices.
	/// </summary>
	public abstract class DiscoveryServiceBase : IDiscoveryService
	{
		private readonly IBluetoothLE _bluetoothLe;
		private readonly INativeConnectionService _nativeConnectionService;
		private readonly IHearingAidProfileService _hearingAidProfileService;
		private readonly object _readOutLock = new object();

		/// <summary>
		///     Create new discovery service.
		/// </summary>
		protected DiscoveryServiceBase(IBluetoothLE bluetoothLe,
									   INativeConnectionService nativeConnectionService,
									   IHearingAidProfileService hearingAidProfileService)
		{
			_bluetoothLe = bluetoothLe;
			_nativeConnectionService = nativeConnectionService;
			_hearingAidProfileService = hearingAidProfileService;
		}

		/// <inheritdoc />
		public event EventHandler<IDevice> HearingAidFound;

		/// <summary>
		///     Log tag of the search.
		/// </summary>
		protected string Header => "[Discovery]";

		/// <summary>
		///     The stored device of each side; empty when the search has none.
		/// </summary>
		protected Dictionary<Side, Guid> StoredGuids { get; private set; } = new Dictionary<Side, Guid>();

		/// <summary>
		///     The hearing aids read out, each once.
		/// </summary>
		protected SynchronizedList<IDevice> AvailableDevices { get; } = new SynchronizedList<IDevice>();

		/// <summary>
		///     The devices being read out.
		/// </summary>
		protected SynchronizedList<IPluginDevice> DevicesToReadOut { get; } = new SynchronizedList<IPluginDevice>();

		/// <summary>
		///     The devices seen advertising, with their records so far.
		/// </summary>
		protected SynchronizedList<IDiscoveredDevice> DiscoveredDevices { get; } = new SynchronizedList<IDiscoveredDevice>();

		/// <summary>
		///     The token of the running search.
		/// </summary>
		protected CancellationToken FindHearingAidsToken { get; private set; }

		/// <inheritdoc />
		public async Task<List<IDevice>> FindHearingAidsAsync(CancellationToken cancellationToken, Dictionary<Side, Guid> guids = null)
		{
			if (!_bluetoothLe.IsOn)
				throw new BluetoothDisabledException();

			Log.Message($"Finding hearing aids; hearing-aid profile proxy connected = {_hearingAidProfileService.IsProxyConnected}.", Header);
			StoredGuids = guids ?? new Dictionary<Side, Guid>();
			FindHearingAidsToken = cancellationToken;
			AvailableDevices.Clear();
			DevicesToReadOut.Clear();
			DiscoveredDevices.Clear();

			await FindHearingAidsNativeAsync(cancellationToken, guids);

			var hearingAids = AvailableDevices.ToList();
			Log.Message($"Found {hearingAids.Count} hearing aids.", Header);
			return hearingAids;
		}

		/// <inheritdoc />
		public int GetNumberOfSystemPairedDevices()
		{
			return GetNumberOfSystemPairedDevicesNative();
		}

		/// <inheritdoc />
		public int GetNumberOfSystemPairedHearingAids()
		{
			return GetNumberOfSystemPairedHearingAidsNative();
		}

		/// <inheritdoc />
		public List<IDevice> GetPairedDevices(Guid[] services)
		{
			return GetPairedDevicesNative(services);
		}

		/// <summary>
		///     Finds the devices and reads them out, until the token is cancelled.
		/// </summary>
		protected internal abstract Task FindHearingAidsNativeAsync(CancellationToken cancellationToken, Dictionary<Side, Guid> guids = null);

		protected internal abstract int GetNumberOfSystemPairedDevicesNative();

		protected internal abstract int GetNumberOfSystemPairedHearingAidsNative();

		protected internal abstract List<IDevice> GetPairedDevicesNative(Guid[] services);

		/// <summary>
		///     Connects the device; on success it is available and announced, else it is no longer
		///     being read out, so that it can be tried again.
		/// </summary>
		protected async Task ReadDeviceInformation(IDevice device, CancellationToken cancellationToken)
		{
			if (!await device.ConnectAsync(cancellationToken, false))
			{
				Log.Warning("Could not be read out.", device.ToString());
				_nativeConnectionService.CloseGatt(device);
				DevicesToReadOut.Remove(device.PluginDevice);
				return;
			}

			lock (_readOutLock)
			{
				if (AvailableDevices.Any(d => d.Id.Equals(device.Id)))
					return;
				AvailableDevices.Add(device);
			}

			Log.Message($"Read out: {device.Platform} {device.Brand} {device.SerialNumber} {device.Side} {device.HiType}.", device.ToString());
			HearingAidFound?.Invoke(this, device);
		}

		/// <summary>
		///     Takes the side of a bonded device from the stored guids, then reads it out.
		/// </summary>
		protected async Task ReadDeviceInformationOfPairedDeviceAsync(IDevice device, CancellationToken cancellationToken)
		{
			foreach (var storedGuid in StoredGuids.Where(g => g.Value.Equals(device.Id)))
				device.Side = storedGuid.Key;

			await ReadDeviceInformation(device, cancellationToken);
		}
	}
}
