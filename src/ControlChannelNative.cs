/*
 * Requests a higher connection priority for one side of a hearing system over the control channel.
 * The request is chosen by that side's protocol version.
 */
using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Bluetooth.Communication.ProgrammingService;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.Tracking;
using RENBEVIA.Foundation.Bluetooth.Utils;
using RENBEVIA.Foundation.Shared.Abstractions.Models;

namespace RENBEVIA.Foundation.Bluetooth.Droid.Services
{
    internal class ControlChannelNative : ControlChannel
    {
        public ControlChannelNative(ITrackHelper trackHelper, IRandomIdGenerator randomGenerator)
            : base(trackHelper, randomGenerator)
        {
        }

        /// <summary>
        /// These expression-bodied properties build a new ControlCommands and byte array on every
        /// access, so no request instance is shared between calls.
        /// </summary>
        private static ControlCommands BigConnectionIntervalRequest =>
            new ControlCommands(ControlCommands.CommandId.ConnectionControl, new byte[] {16, 24, 0, 30});

        private static ControlCommands MediumConnectionIntervalRequest =>
            new ControlCommands(ControlCommands.CommandId.ConnectionControl, new byte[] {8, 16, 0, 30});

        private static ControlCommands SmallConnectionIntervalRequest =>
            new ControlCommands(ControlCommands.CommandId.ConnectionControl, new byte[] {6, 10, 0, 30});

        protected override async Task<ControlChannelResponse> RequestConnectionParametersNativeAsync(Side side,
            IHearingSystemInternal hearingSystem, CancellationToken cancellationToken)
        {
            // For major version 1, three ConnectionControl payloads are tried in order. The next
            // one is sent only when the device answers GAP_INCORRECT_AFC_PARAMETERS; any other
            // response, success or error, is returned at once. For example, if big is rejected and
            // medium is accepted, medium's response is returned and small is never sent.
            if (GetVersion(side).Major == 1)
            {
                var bigTryResult = await RequestPriorityAsync(side, hearingSystem, BigConnectionIntervalRequest, cancellationToken);
                if (bigTryResult != ControlChannelResponse.GAP_INCORRECT_AFC_PARAMETERS)
                {
                    return bigTryResult;
                }

                var mediumTryResult = await RequestPriorityAsync(side, hearingSystem, MediumConnectionIntervalRequest, cancellationToken);
                if (mediumTryResult != ControlChannelResponse.GAP_INCORRECT_AFC_PARAMETERS)
                {
                    return mediumTryResult;
                }

                // The last attempt's response is returned whatever it is, even another
                // GAP_INCORRECT_AFC_PARAMETERS.
                return await RequestPriorityAsync(side, hearingSystem, SmallConnectionIntervalRequest, cancellationToken);
            }

            // Any major version other than 1 sends a single predefined high-priority update with
            // no fallback.
            return await RequestPriorityAsync(side, hearingSystem, ControlCommands.ConnectionPriorityUpdateHighRequest, cancellationToken);
        }
    }
}
