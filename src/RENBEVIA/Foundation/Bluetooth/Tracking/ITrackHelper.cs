/*
 * Records Bluetooth bonding and address errors as log lines prefixed with [Track]. A bonding error
 * is tagged with the device's text and returns a task that has already finished; an address error
 * is tagged with its id turned into an address.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Bluetooth.Converter;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Logger;

namespace RENBEVIA.Foundation.Bluetooth.Tracking
{
	/// <summary>
	///     Tracks Bluetooth errors.
	/// </summary>
	public interface ITrackHelper
	{
		Task TrackBondingError(IDevice device, string message, CancellationToken cancellationToken);

		void TrackAddressError(Guid id, string message);
	}

	/// <summary>
	///     Tracks into the log.
	/// </summary>
	public class TrackHelper : ITrackHelper
	{
		/// <inheritdoc />
		public Task TrackBondingError(IDevice device, string message, CancellationToken cancellationToken)
		{
			Log.Message($"[Track] Bonding error: {message}", device.ToString());
			return Task.CompletedTask;
		}

		/// <inheritdoc />
		public void TrackAddressError(Guid id, string message)
		{
			Log.Message($"[Track] Address error: {message}", id.ToAddress());
		}
	}
}
