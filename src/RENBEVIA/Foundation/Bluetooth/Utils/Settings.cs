using System;

namespace RENBEVIA.Foundation.Bluetooth.Utils
{
	/// <summary>
	///     Shared Bluetooth settings.
	/// </summary>
	public static class Settings
	{
		/// <summary>
		///     Error code of a connection lost because the adapter went off.
		/// </summary>
		public const int AdapterErrorCode = -1;

		/// <summary>
		///     Error code of a connection whose loss was not reported.
		/// </summary>
		public const int MissedConnectionLostEventErrorCode = -2;

		/// <summary>
		///     Device id of a MAC address: its six bytes at the end of the Guid.
		/// </summary>
		public static Guid ToGuid(string address)
		{
			return Guid.Parse("00000000-0000-0000-0000-" + address.Replace(":", string.Empty));
		}
	}
}
