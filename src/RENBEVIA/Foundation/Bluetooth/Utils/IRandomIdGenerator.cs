using System;

namespace RENBEVIA.Foundation.Bluetooth.Utils
{
	/// <summary>
	///     Makes the ids of requests.
	/// </summary>
	public interface IRandomIdGenerator
	{
		byte NextId();
	}

	/// <inheritdoc />
	public class RandomIdGenerator : IRandomIdGenerator
	{
		/// <inheritdoc />
		public byte NextId()
		{
			return (byte)Random.Shared.Next(256);
		}
	}
}
