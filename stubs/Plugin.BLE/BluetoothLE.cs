// Replacement for RENBEVIA.Plugin.BLE's Android implementation, written on the Android stand-in:
// the radio, its adapter (paired devices, scan, connect), devices, GATT services and
// characteristics.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using RENBEVIA.Plugin.BLE.Abstractions;
using RENBEVIA.Plugin.BLE.Abstractions.Contracts;
using RENBEVIA.Plugin.BLE.Abstractions.EventArgs;

namespace RENBEVIA.Plugin.BLE
{
	public class BluetoothLE : IBluetoothLE
	{
		public bool IsOn => BluetoothAdapter.DefaultAdapter.IsEnabled;

		public IAdapter Adapter { get; } = new Adapter();
	}

	public class Adapter : IAdapter
	{
		private readonly ConcurrentDictionary<BluetoothDevice, Device> _devices = new ConcurrentDictionary<BluetoothDevice, Device>();
		private CancellationTokenSource _scanCancellation;

		public event EventHandler<DeviceEventArgs> DeviceAdvertised;

		public int ScanTimeout { get; set; } = 10000;

		public IReadOnlyList<IDevice> GetPairedDevices()
		{
			return BluetoothAdapter.DefaultAdapter.BondedDevices.Select(GetDevice).ToList();
		}

		/// <summary>
		///     Raises DeviceAdvertised for each packet of each device in range, round after round,
		///     until stopped, cancelled or past ScanTimeout.
		/// </summary>
		public async Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
		{
			var scanCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			scanCancellation.CancelAfter(ScanTimeout);
			_scanCancellation = scanCancellation;
			try
			{
				// Each round replays every stored packet of each device in range, so the same
				// packet is reported again every 100 ms, while a real scan reports packets as the
				// radio receives them.
				while (!scanCancellation.IsCancellationRequested && BluetoothAdapter.DefaultAdapter.IsEnabled)
				{
					foreach (var nativeDevice in BluetoothAdapter.DefaultAdapter.DevicesInRange.ToList())
					{
						var device = GetDevice(nativeDevice);
						foreach (var packet in nativeDevice.Advertisements)
						{
							device.Advertise(packet);
							DeviceAdvertised?.Invoke(this, new DeviceEventArgs { Device = device });
						}
					}

					await Task.Delay(100, scanCancellation.Token);
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		public Task StopScanningForDevicesAsync()
		{
			_scanCancellation?.Cancel();
			return Task.CompletedTask;
		}

		public Task ConnectToDeviceAsync(IDevice device, bool autoConnect = false, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			// The link is up, and its broadcast delivered, before this returns. autoConnect is
			// ignored and the token is checked only once, whereas a real Android connect finishes
			// later through a callback.
			if (!((BluetoothDevice)device.NativeDevice).Connect())
				throw new InvalidOperationException($"Could not connect to {device.Name}.");
			return Task.CompletedTask;
		}

		public Task DisconnectDeviceAsync(IDevice device)
		{
			((BluetoothDevice)device.NativeDevice).Disconnect();
			return Task.CompletedTask;
		}

		private Device GetDevice(BluetoothDevice nativeDevice)
		{
			return _devices.GetOrAdd(nativeDevice, d => new Device(d));
		}
	}

	public class Device : IDevice
	{
		private readonly BluetoothDevice _nativeDevice;

		public Device(BluetoothDevice nativeDevice)
		{
			_nativeDevice = nativeDevice;
			Id = Guid.Parse("00000000-0000-0000-0000-" + nativeDevice.Address.Replace(":", string.Empty));
		}

		public Guid Id { get; }

		public string Name => _nativeDevice.Name;

		public int Rssi { get; private set; }

		public DeviceState State => _nativeDevice.IsConnected ? DeviceState.Connected : DeviceState.Disconnected;

		public IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; private set; } = Array.Empty<AdvertisementRecord>();

		public object NativeDevice => _nativeDevice;

		public Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
		{
			EnsureConnected();
			return Task.FromResult<IReadOnlyList<IService>>(_nativeDevice.ServiceIds.Select(id => new Service(this, id)).ToList());
		}

		/// <summary>
		///     Closing the only GATT client drops the link, as on Android.
		/// </summary>
		public void CloseGatt()
		{
			_nativeDevice.Disconnect();
		}

		public void Disconnect()
		{
			_nativeDevice.Disconnect();
		}

		internal void Advertise(byte[] packet)
		{
			Rssi = _nativeDevice.Rssi;
			AdvertisementRecords = AdvertisementRecord.Parse(packet);
		}

		internal Dictionary<Guid, byte[]> ReadCharacteristics()
		{
			EnsureConnected();
			return _nativeDevice.Characteristics;
		}

		internal void Write(Guid id, byte[] data)
		{
			ReadCharacteristics()[id] = _nativeDevice.WriteReplies.TryGetValue(id, out var reply) ? reply(data) : data;
		}

		private void EnsureConnected()
		{
			if (!_nativeDevice.IsConnected)
				throw new InvalidOperationException($"{Name} is not connected.");
		}
	}

	internal class Service : IService
	{
		private readonly Device _device;

		public Service(Device device, Guid id)
		{
			_device = device;
			Id = id;
		}

		public Guid Id { get; }

		public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
		{
			return Task.FromResult<ICharacteristic>(_device.ReadCharacteristics().ContainsKey(id) ? new Characteristic(_device, id) : null);
		}
	}

	internal class Characteristic : ICharacteristic
	{
		private readonly Device _device;
		private readonly Guid _id;

		public Characteristic(Device device, Guid id)
		{
			_device = device;
			_id = id;
		}

		public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			return Task.FromResult(_device.ReadCharacteristics()[_id]);
		}

		public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
		{
			cancellationToken.ThrowIfCancellationRequested();
			_device.Write(_id, data);
			// Reports success at once, while on a real link the device acknowledges a write later.
			return Task.FromResult(true);
		}
	}
}
