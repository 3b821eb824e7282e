// Replacement for RENBEVIA.Plugin.BLE's advertisement records, device states and the parser of raw
// advertisement packets.
using System.Collections.Generic;
using System.Linq;

namespace RENBEVIA.Plugin.BLE.Abstractions
{
	/// <summary>
	///     Bluetooth AD type codes.
	/// </summary>
	public enum AdvertisementRecordType
	{
		UuidsIncomplete128Bit = 0x06,
		UuidsComplete128Bit = 0x07,
		CompleteLocalName = 0x09,
		ServiceData = 0x16,
		ManufacturerSpecificData = 0xFF,
	}

	public enum DeviceState
	{
		Disconnected,
		Connected,
	}

	public class AdvertisementRecord
	{
		public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
		{
			Type = type;
			Data = data;
		}

		public AdvertisementRecordType Type { get; }

		public byte[] Data { get; }

		/// <summary>
		///     Each record of a packet is a length byte (counting type and data), a type byte and the
		///     data; a zero length or the end of the packet ends them.
		/// </summary>
		public static List<AdvertisementRecord> Parse(byte[] packet)
		{
			var records = new List<AdvertisementRecord>();
			for (var i = 0; i + 1 < packet.Length && packet[i] > 0; i += packet[i] + 1)
			{
				records.Add(new AdvertisementRecord((AdvertisementRecordType)packet[i + 1], packet.Skip(i + 2).Take(packet[i] - 1).ToArray()));
			}

			return records;
		}
	}
}
