using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Bluetooth.Abstractions.Models;

namespace RENBEVIA.Foundation.Bluetooth.Device
{
	/// <summary>
	///     Bonds devices with the phone.
	/// </summary>
	public interface IBondingService
	{
		/// <summary>
		///     Bonds the device.
		/// </summary>
		/// <returns>Whether the device is bonded.</returns>
		Task<bool> BondAsync(IDevice device, CancellationToken cancellationToken);

		BondState GetBondState(IDevice device);

		void RemoveBond(IDevice device);

		/// <summary>
		///     Whether the device must be disconnected before bonding.
		/// </summary>
		bool RequiresDisconnection(IDevice device);
	}
}
