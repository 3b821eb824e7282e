using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Shared.Abstractions.Models;

namespace RENBEVIA.Foundation.Bluetooth.Discovery
{
	/// <summary>
	///     Finds hearing aids.
	/// </summary>
	public interface IDiscoveryService
	{
		/// <summary>
		///     Raised for each hearing aid as it is read out.
		/// </summary>
		event EventHandler<IDevice> HearingAidFound;

		/// <summary>
		///     Scans for hearing aids, or, with stored guids, reads out the bonded ones, until the
		///     token is cancelled.
		/// </summary>
		/// <param name="cancellationToken">Ends the search.</param>
		/// <param name="guids">The stored device of each side; null scans.</param>
		/// <returns>The hearing aids read out.</returns>
		Task<List<IDevice>> FindHearingAidsAsync(CancellationToken cancellationToken, Dictionary<Side, Guid> guids = null);

		int GetNumberOfSystemPairedDevices();

		/// <summary>
		///     The number of bonded hearing aids, or -1 where the platform can't tell.
		/// </summary>
		int GetNumberOfSystemPairedHearingAids();

		List<IDevice> GetPairedDevices(Guid[] services);
	}
}
