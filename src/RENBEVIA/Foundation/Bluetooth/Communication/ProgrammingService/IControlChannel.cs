using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Shared.Abstractions.Models;

namespace RENBEVIA.Foundation.Bluetooth.Communication.ProgrammingService
{
	/// <summary>
	///     The control channel of a hearing aid.
	/// </summary>
	public interface IControlChannel
	{
		/// <summary>
		///     Asks the device of the side for the connection parameters that the platform wants.
		/// </summary>
		Task<ControlChannelResponse> RequestConnectionParametersAsync(Side side, IHearingSystemInternal hearingSystem, CancellationToken cancellationToken);
	}
}
