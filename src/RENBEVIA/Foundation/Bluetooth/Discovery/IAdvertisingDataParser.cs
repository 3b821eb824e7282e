using System.Collections.Generic;
using RENBEVIA.Foundation.Bluetooth.Models;
using RENBEVIA.Foundation.Shared.Abstractions;
using RENBEVIA.Foundation.Shared.Abstractions.Models;
using RENBEVIA.Plugin.BLE.Abstractions;

namespace RENBEVIA.Foundation.Bluetooth.Discovery
{
	/// <summary>
	///     Reads what a device tells of itself in its advertising.
	/// </summary>
	public interface IAdvertisingDataParser
	{
		/// <summary>
		///     The records, for the log.
		/// </summary>
		string ToString(IEnumerable<AdvertisementRecord> records);

		ManufacturerInformation GetManufacturerInformation(IEnumerable<AdvertisementRecord> records);

		/// <summary>
		///     True only when the manufacturer data says that the device does not stream.
		/// </summary>
		bool DoesNotSupportStreaming(IEnumerable<AdvertisementRecord> records);

		bool AdvertisesAsHearingAid(IDiscoveredDevice discoveredDevice);

		CrosSenderType GetCrosSenderType(IEnumerable<AdvertisementRecord> records);

		MfiUuidAvailability GetMfiUuidAvailability(IEnumerable<AdvertisementRecord> records);

		Platform GetPlatform(IEnumerable<AdvertisementRecord> records);

		Brand GetBrand(IEnumerable<AdvertisementRecord> records);

		string GetSerialNumber(IEnumerable<AdvertisementRecord> records);

		Side GetSide(IEnumerable<AdvertisementRecord> records);

		HiType GetHiType(IEnumerable<AdvertisementRecord> records);
	}
}
