/*
 * Checks how the control channel asks a right hearing aid for connection parameters. With major
 * version 1 it steps through up to three interval requests while the device answers
 * GAP_INCORRECT_AFC_PARAMETERS; otherwise it sends one request and returns the device's answer.
 * The helper builds a connected device whose control characteristic answers each write through a
 * callback, so every request is recorded and answered with the next scripted response.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Bluetooth.Communication.ProgrammingService;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Shared.Abstractions.Models;
using Xunit;
using static RENBEVIA.Foundation.Bluetooth.Communication.ProgrammingService.ControlChannelResponse;

namespace Tests
{
	public class ControlChannelTests
	{
		/// <summary>
		///     Asks a connected right hearing aid of the control channel version for connection
		///     parameters; it gives the answers in turn and keeps the requests written to it.
		/// </summary>
		private static async Task<(ControlChannelResponse, List<byte[]>)> RequestAsync(byte majorVersion, params ControlChannelResponse[] answers)
		{
			var locator = World.Init();
			var nativeDevice = World.InRange("7a:00:00:00:00:01");
			nativeDevice.ServiceIds.Add(ControlChannel.ServiceId);
			// Only the first byte, the major version, varies between cases; the second byte is
			// always 3 here.
			nativeDevice.Characteristics[ControlChannel.VersionCharacteristicId] = new byte[] { majorVersion, 3 };
			nativeDevice.Characteristics[ControlChannel.ControlCharacteristicId] = new byte[0];
			var requests = new List<byte[]>();
			// Each write is stored and answered with two bytes: the request's second byte echoed
			// back, then the scripted answer at this request's position. A request beyond the
			// scripted answers would throw IndexOutOfRangeException.
			nativeDevice.WriteReplies[ControlChannel.ControlCharacteristicId] = request =>
			{
				requests.Add(request);
				return new[] { request[1], (byte)answers[requests.Count - 1] };
			};
			var device = locator.CoreDevice(nativeDevice);
			// The side is set to Right to match the Side.Right named in the request below.
			device.Side = Side.Right;
			await device.ConnectAsync(CancellationToken.None, false);

			var response = await locator.Resolve<IControlChannel>().RequestConnectionParametersAsync(Side.Right, new HearingSystem(device), CancellationToken.None);
			return (response, requests);
		}

		[Fact]
		public async Task Version1StepsFromTheBigToTheSmallIntervalWhileTheDeviceRejects()
		{
			// Two rejections and then a success should give three requests, each with
			// ConnectionControl as its first byte.
			var (response, requests) = await RequestAsync(1, GAP_INCORRECT_AFC_PARAMETERS, GAP_INCORRECT_AFC_PARAMETERS, Success);

			Assert.Equal(Success, response);
			Assert.All(requests, r => Assert.Equal((byte)ControlCommands.CommandId.ConnectionControl, r[0]));
			// Skip(2) drops the command byte and the second byte, leaving four parameter bytes.
			// The first two of these fall from 16 24, through 8 16, to 6 10, while the last two
			// stay at 0 30.
			Assert.Equal(new[] { "16 24 0 30", "8 16 0 30", "6 10 0 30" }, requests.Select(r => string.Join(" ", r.Skip(2))));
		}

		[Theory]
		[InlineData(1, Success, ControlCommands.CommandId.ConnectionControl)]
		[InlineData(1, (ControlChannelResponse)7, ControlCommands.CommandId.ConnectionControl)]
		[InlineData(2, GAP_INCORRECT_AFC_PARAMETERS, ControlCommands.CommandId.ConnectionPriority)]
		public async Task OneRequestAnswersWhenTheBigIntervalIsNotRejectedOrTheVersionIsNot1(byte majorVersion, ControlChannelResponse answer, ControlCommands.CommandId command)
		{
			var (response, requests) = await RequestAsync(majorVersion, answer);

			Assert.Equal(answer, response);
			Assert.Equal((byte)command, Assert.Single(requests)[0]);
		}
	}
}
