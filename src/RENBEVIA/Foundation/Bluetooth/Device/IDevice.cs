using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Bluetooth.Models;
using RENBEVIA.Foundation.Shared.Abstractions;
using RENBEVIA.Foundation.Shared.Abstractions.Models;
using RENBEVIA.Plugin.BLE.Abstractions.Contracts;
using IPluginDevice = RENBEVIA.Plugin.BLE.Abstractions.Contracts.IDevice;

namespace RENBEVIA.Foundation.Bluetooth.Device
{
	/// <summary>
	///     A hearing aid, or another Bluetooth device, on top of the BLE plug-in's device.
	/// </summary>
	public interface IDevice
	{
		/// <summary>
		///     Id made from the MAC address.
		/// </summary>
		Guid Id { get; }

		IPluginDevice PluginDevice { get; }

		Platform Platform { get; set; }

		Brand Brand { get; set; }

		string SerialNumber { get; set; }

		Side Side { get; set; }

		HiType HiType { get; set; }

		CrosSenderType CrosSenderType { get; set; }

		bool AutoConnectActive { get; set; }

		/// <summary>
		///     GATT services, filled on connect.
		/// </summary>
		IReadOnlyList<IService> Services { get; }

		/// <summary>
		///     Connects and reads the GATT services.
		/// </summary>
		/// <returns>Whether the device is connected.</returns>
		Task<bool> ConnectAsync(CancellationToken cancellationToken, bool autoConnect);

		Task DisconnectAsync(CancellationToken cancellationToken);
	}
}
