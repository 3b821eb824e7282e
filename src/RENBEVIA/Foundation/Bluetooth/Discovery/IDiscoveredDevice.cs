using System;
using System.Collections.Generic;
using System.Linq;
using RENBEVIA.Plugin.BLE.Abstractions;
using IPluginDevice = RENBEVIA.Plugin.BLE.Abstractions.Contracts.IDevice;

namespace RENBEVIA.Foundation.Bluetooth.Discovery
{
	/// <summary>
	///     A device seen advertising, with the records of all its packets so far.
	/// </summary>
	public interface IDiscoveredDevice
	{
		Guid Id { get; }

		IPluginDevice Device { get; }

		IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }

		void AddAdvertisementRecord(IEnumerable<AdvertisementRecord> records);
	}

	/// <inheritdoc />
	public class DiscoveredDevice : IDiscoveredDevice
	{
		private readonly List<AdvertisementRecord> _advertisementRecords = new List<AdvertisementRecord>();

		/// <summary>
		///     Create new discovered device with the records of its last packet.
		/// </summary>
		public DiscoveredDevice(IPluginDevice device)
		{
			Device = device;
			AddAdvertisementRecord(device.AdvertisementRecords);
		}

		/// <inheritdoc />
		public Guid Id => Device.Id;

		/// <inheritdoc />
		public IPluginDevice Device { get; }

		/// <inheritdoc />
		public IReadOnlyList<AdvertisementRecord> AdvertisementRecords
		{
			get
			{
				lock (_advertisementRecords)
					return _advertisementRecords.ToList();
			}
		}

		/// <summary>
		///     Adds the records not held yet; a repeated packet adds none.
		/// </summary>
		public void AddAdvertisementRecord(IEnumerable<AdvertisementRecord> records)
		{
			lock (_advertisementRecords)
			{
				foreach (var record in records)
				{
					if (!_advertisementRecords.Any(r => r.Type == record.Type && r.Data.SequenceEqual(record.Data)))
						_advertisementRecords.Add(record);
				}
			}
		}
	}
}
