using System.Linq;
using RENBEVIA.Foundation.Shared.Abstractions.Models;

namespace RENBEVIA.Foundation.Bluetooth.Device
{
	/// <summary>
	///     The devices of one hearing system.
	/// </summary>
	public interface IHearingSystemInternal
	{
		/// <summary>
		///     The device of a side, or null.
		/// </summary>
		IDevice GetDevice(Side side);
	}

	/// <inheritdoc />
	public class HearingSystem : IHearingSystemInternal
	{
		private readonly IDevice[] _devices;

		/// <summary>
		///     Create new hearing system of the devices, each on its side.
		/// </summary>
		public HearingSystem(params IDevice[] devices)
		{
			_devices = devices;
		}

		/// <inheritdoc />
		public IDevice GetDevice(Side side)
		{
			return _devices.FirstOrDefault(d => d.Side == side);
		}
	}
}
