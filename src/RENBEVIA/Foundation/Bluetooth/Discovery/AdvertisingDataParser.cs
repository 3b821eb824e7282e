using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENBEVIA.Foundation.Bluetooth.Models;
using RENBEVIA.Foundation.Shared.Abstractions;
using RENBEVIA.Foundation.Shared.Abstractions.Models;
using RENBEVIA.Plugin.BLE.Abstractions;

namespace RENBEVIA.Foundation.Bluetooth.Discovery
{
	/// <summary>
	///     Reads the advertising of our hearing aids, whose format is:
	///     <list type="bullet">
	///         <item>
	///             manufacturer specific data: the company id of a brand (two bytes, little-endian:
	///             0x0F51 Quabetix, 0x0F52 Fenlanix, 0x0F53 Taltalin), then one byte each of the
	///             platform (the value of Platform), the side (0 left, 1 right), the HiType (the value of
	///             HiType) and flags (bit 0: supports streaming), then the serial number in ASCII;
	///         </item>
	///         <item>a hearing aid advertises ASHA: 16-bit service data for the UUID 0xFDF0;</item>
	///         <item>the MFi service UUID <see cref="MfiUuid" /> stands in a 128-bit UUID list;</item>
	///         <item>a CROS sender is told by its HiType.</item>
	///     </list>
	///     A field that is not advertised reads as its default.
	/// </summary>
	public class AdvertisingDataParser : IAdvertisingDataParser
	{
		/// <summary>
		///     The MFi service UUID.
		/// </summary>
		public static readonly Guid MfiUuid = new Guid("b7c9a5e4-3f1d-4c62-9a8e-2d5f7b1c0e93");

		private static readonly Dictionary<int, Brand> _brands = new Dictionary<int, Brand>
		{
			[0x0F51] = Brand.Quabetix,
			[0x0F52] = Brand.Fenlanix,
			[0x0F53] = Brand.Taltalin,
		};

		/// <inheritdoc />
		public string ToString(IEnumerable<AdvertisementRecord> records)
		{
			return string.Join(" ", records.Select(r => $"{r.Type}:{Convert.ToHexString(r.Data)}"));
		}

		/// <inheritdoc />
		public ManufacturerInformation GetManufacturerInformation(IEnumerable<AdvertisementRecord> records)
		{
			if (GetOwnManufacturerData(records) != null)
				return ManufacturerInformation.FromQuabetixFenlanixAndTaltalin;

			return records.Any(r => r.Type == AdvertisementRecordType.ManufacturerSpecificData)
				? ManufacturerInformation.NotFromQuabetixFenlanixAndTaltalin
				: ManufacturerInformation.NotAvailable;
		}

		/// <inheritdoc />
		public bool DoesNotSupportStreaming(IEnumerable<AdvertisementRecord> records)
		{
			return GetField(records, 5) is byte flags && (flags & 1) == 0;
		}

		/// <inheritdoc />
		public bool AdvertisesAsHearingAid(IDiscoveredDevice discoveredDevice)
		{
			return discoveredDevice.AdvertisementRecords.Any(r => r.Type == AdvertisementRecordType.ServiceData &&
																  r.Data.Length >= 2 && r.Data[0] == 0xF0 && r.Data[1] == 0xFD);
		}

		/// <inheritdoc />
		public CrosSenderType GetCrosSenderType(IEnumerable<AdvertisementRecord> records)
		{
			return GetHiType(records) == HiType.Cros ? CrosSenderType.CrosSender : CrosSenderType.NoCrosSender;
		}

		/// <inheritdoc />
		public MfiUuidAvailability GetMfiUuidAvailability(IEnumerable<AdvertisementRecord> records)
		{
			// 128-bit UUIDs are advertised little-endian.
			var uuids = records.Where(r => r.Type == AdvertisementRecordType.UuidsComplete128Bit || r.Type == AdvertisementRecordType.UuidsIncomplete128Bit)
							   .SelectMany(r => r.Data.Chunk(16))
							   .Where(bytes => bytes.Length == 16)
							   .Select(bytes => new Guid(Convert.ToHexString(bytes.Reverse().ToArray())));
			return uuids.Contains(MfiUuid) ? MfiUuidAvailability.IsAvailable : MfiUuidAvailability.IsNotAvailable;
		}

		/// <inheritdoc />
		public Platform GetPlatform(IEnumerable<AdvertisementRecord> records)
		{
			return (Platform)(GetField(records, 2) ?? 0);
		}

		/// <inheritdoc />
		public Brand GetBrand(IEnumerable<AdvertisementRecord> records)
		{
			var data = GetOwnManufacturerData(records);
			return data == null ? Brand.Unknown : _brands[GetCompanyId(data)];
		}

		/// <inheritdoc />
		public string GetSerialNumber(IEnumerable<AdvertisementRecord> records)
		{
			var data = GetOwnManufacturerData(records);
			return data?.Length > 6 ? Encoding.ASCII.GetString(data, 6, data.Length - 6) : null;
		}

		/// <inheritdoc />
		public Side GetSide(IEnumerable<AdvertisementRecord> records)
		{
			return GetField(records, 3) == 1 ? Side.Right : Side.Left;
		}

		/// <inheritdoc />
		public HiType GetHiType(IEnumerable<AdvertisementRecord> records)
		{
			return (HiType)(GetField(records, 4) ?? 0);
		}

		private static int GetCompanyId(byte[] data)
		{
			return data[0] | (data[1] << 8);
		}

		private static byte[] GetOwnManufacturerData(IEnumerable<AdvertisementRecord> records)
		{
			return records.FirstOrDefault(r => r.Type == AdvertisementRecordType.ManufacturerSpecificData &&
											   r.Data.Length >= 2 && _brands.ContainsKey(GetCompanyId(r.Data)))?.Data;
		}

		private static byte? GetField(IEnumerable<AdvertisementRecord> records, int index)
		{
			var data = GetOwnManufacturerData(records);
			return data?.Length > index ? data[index] : null;
		}
	}
}
