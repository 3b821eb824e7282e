using System;
using System.Linq;

namespace RENBEVIA.Foundation.Bluetooth.Converter
{
	/// <summary>
	///     Converts device ids to MAC addresses.
	/// </summary>
	public static class AddressConverter
	{
		/// <summary>
		///     The lower-case MAC address of a device id, the inverse of Settings.ToGuid.
		/// </summary>
		public static string ToAddress(this Guid id)
		{
			var hex = id.ToString("N").Substring(20);
			return string.Join(":", Enumerable.Range(0, 6).Select(i => hex.Substring(i * 2, 2)));
		}
	}
}
