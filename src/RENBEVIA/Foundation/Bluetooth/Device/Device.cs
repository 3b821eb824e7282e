/*
 * Wraps a BLE plug-in device with the hearing-aid fields that discovery fills in, and connects and
 * disconnects it through the plug-in's adapter. ConnectAsync connects, records the auto-connect
 * choice, then loads the GATT services, so Services is empty until a connect succeeds and lookups
 * on it find nothing before then. Failures are logged and returned as false, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Bluetooth.Converter;
using RENBEVIA.Foundation.Bluetooth.Models;
using RENBEVIA.Foundation.Logger;
using RENBEVIA.Foundation.Shared.Abstractions;
using RENBEVIA.Foundation.Shared.Abstractions.Models;
using RENBEVIA.Plugin.BLE.Abstractions.Contracts;
using IPluginDevice = RENBEVIA.Plugin.BLE.Abstractions.Contracts.IDevice;

namespace RENBEVIA.Foundation.Bluetooth.Device
{
	/// <inheritdoc />
	public class Device : IDevice
	{
		/// <summary>
		/// Connect and disconnect go through this adapter, not through the plug-in device itself.
		/// </summary>
		private readonly IAdapter _adapter;

		/// <summary>
		///     Create new device.
		/// </summary>
		/// <param name="pluginDevice">The BLE plug-in's device.</param>
		/// <param name="adapter">The BLE plug-in's adapter that connects it.</param>
		public Device(IPluginDevice pluginDevice, IAdapter adapter)
		{
			PluginDevice = pluginDevice;
			_adapter = adapter;
		}

		/// <inheritdoc />
		public Guid Id => PluginDevice.Id;

		/// <inheritdoc />
		public IPluginDevice PluginDevice { get; }

		/// <inheritdoc />
		public Platform Platform { get; set; }

		/// <inheritdoc />
		public Brand Brand { get; set; }

		/// <inheritdoc />
		public string SerialNumber { get; set; }

		/// <inheritdoc />
		public Side Side { get; set; }

		/// <inheritdoc />
		public HiType HiType { get; set; }

		/// <inheritdoc />
		public CrosSenderType CrosSenderType { get; set; }

		/// <inheritdoc />
		public bool AutoConnectActive { get; set; }

		/// <inheritdoc />
		public IReadOnlyList<IService> Services { get; private set; } = Array.Empty<IService>();

		/// <inheritdoc />
		public async Task<bool> ConnectAsync(CancellationToken cancellationToken, bool autoConnect)
		{
			try
			{
				await _adapter.ConnectToDeviceAsync(PluginDevice, autoConnect, cancellationToken);
				// Set only after the connect call returns, so a failed connect keeps the previous
				// value.
				AutoConnectActive = autoConnect;
				// If reading the services throws, the method returns false although the connect
				// call succeeded and AutoConnectActive was already set.
				Services = await PluginDevice.GetServicesAsync(cancellationToken);
				Log.Message($"Connected, {Services.Count} services.", ToString());
				return true;
			}
			catch (Exception ex)
			{
				// Cancellation also ends here as false; discovery then closes the GATT and drops
				// the device from the read-out list.
				Log.Warning($"Not connected: {ex.Message}", ToString());
				return false;
			}
		}

		/// <inheritdoc />
		public async Task DisconnectAsync(CancellationToken cancellationToken)
		{
			Log.Message("Disconnecting.", ToString());
			// The token is not passed on.
			await _adapter.DisconnectDeviceAsync(PluginDevice);
		}

		/// <summary>
		///     Address and name, for the log.
		/// </summary>
		public override string ToString()
		{
			// ToAddress takes the last 12 hex digits of the Id, so an Id ending in 7a1000000001 is
			// shown as 7a:10:00:00:00:01.
			return $"[{Id.ToAddress()}] {PluginDevice.Name}";
		}
	}
}
