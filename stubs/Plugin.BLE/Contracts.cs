// Replacement for the contracts of RENBEVIA.Plugin.BLE, the BLE plug-in library, with only the
// members this library calls.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Plugin.BLE.Abstractions.EventArgs;

namespace RENBEVIA.Plugin.BLE.Abstractions.Contracts
{
	public interface IBluetoothLE
	{
		bool IsOn { get; }

		IAdapter Adapter { get; }
	}

	public interface IAdapter
	{
		event EventHandler<DeviceEventArgs> DeviceAdvertised;

		/// <summary>
		///     Milliseconds after which a scan stops by itself.
		/// </summary>
		int ScanTimeout { get; set; }

		IReadOnlyList<IDevice> GetPairedDevices();

		Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default);

		Task StopScanningForDevicesAsync();

		Task ConnectToDeviceAsync(IDevice device, bool autoConnect = false, CancellationToken cancellationToken = default);

		Task DisconnectDeviceAsync(IDevice device);
	}

	public interface IDevice
	{
		Guid Id { get; }

		string Name { get; }

		int Rssi { get; }

		DeviceState State { get; }

		/// <summary>
		///     The records of the last advertisement packet.
		/// </summary>
		IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }

		object NativeDevice { get; }

		Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default);
	}

	public interface IService
	{
		Guid Id { get; }

		Task<ICharacteristic> GetCharacteristicAsync(Guid id);
	}

	public interface ICharacteristic
	{
		Task<byte[]> ReadAsync(CancellationToken cancellationToken = default);

		Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
	}
}

namespace RENBEVIA.Plugin.BLE.Abstractions.EventArgs
{
	using RENBEVIA.Plugin.BLE.Abstractions.Contracts;

	public class DeviceEventArgs : System.EventArgs
	{
		public IDevice Device { get; set; }
	}

	public class DeviceErrorEventArgs : DeviceEventArgs
	{
		public int ErrorCode { get; set; }

		public string ErrorMessage { get; set; }
	}
}
