using System;

namespace RENBEVIA.Foundation.Bluetooth.Abstractions.Exceptions
{
	/// <summary>
	///     Thrown when a Bluetooth operation needs the radio and it is off.
	/// </summary>
	public class BluetoothDisabledException : Exception
	{
		/// <summary>
		///     Create new exception.
		/// </summary>
		public BluetoothDisabledException()
			: base("Bluetooth is disabled.")
		{
		}
	}
}
