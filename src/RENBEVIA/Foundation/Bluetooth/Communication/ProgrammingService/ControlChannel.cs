using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.Tracking;
using RENBEVIA.Foundation.Bluetooth.Utils;
using RENBEVIA.Foundation.Logger;
using RENBEVIA.Foundation.Shared.Abstractions.Models;
using RENBEVIA.Plugin.BLE.Abstractions.Contracts;
using IDevice = RENBEVIA.Foundation.Bluetooth.Device.IDevice;

namespace RENBEVIA.Foundation.Bluetooth.Communication.ProgrammingService
{
	/// <summary>
	///     The control channel is a GATT service of the hearing aid. Its version characteristic holds
	///     the major and minor version. A request is written to its control characteristic as the
	///     command id, a request id and the payload; the characteristic then holds the reply: the
	///     request id and the result code.
	/// </summary>
	public abstract class ControlChannel : IControlChannel
	{
		public static readonly Guid ServiceId = new Guid("5e1c0f3a-8b27-4d6e-a9c4-0f2b7d3e6a10");
		public static readonly Guid VersionCharacteristicId = new Guid("5e1c0f3a-8b27-4d6e-a9c4-0f2b7d3e6a11");
		public static readonly Guid ControlCharacteristicId = new Guid("5e1c0f3a-8b27-4d6e-a9c4-0f2b7d3e6a12");

		private readonly IRandomIdGenerator _randomIdGenerator;
		private readonly ConcurrentDictionary<Side, Version> _versions = new ConcurrentDictionary<Side, Version>();

		/// <summary>
		///     Create new control channel.
		/// </summary>
		protected ControlChannel(ITrackHelper trackHelper, IRandomIdGenerator randomIdGenerator)
		{
			_randomIdGenerator = randomIdGenerator;
		}

		/// <inheritdoc />
		public async Task<ControlChannelResponse> RequestConnectionParametersAsync(Side side, IHearingSystemInternal hearingSystem, CancellationToken cancellationToken)
		{
			var device = hearingSystem.GetDevice(side);
			var version = await GetCharacteristicAsync(device, VersionCharacteristicId);
			var data = version == null ? null : await version.ReadAsync(cancellationToken);
			_versions[side] = data?.Length >= 2 ? new Version(data[0], data[1]) : new Version(0, 0);
			Log.Message($"Control channel version {_versions[side]}.", device?.ToString());

			return await RequestConnectionParametersNativeAsync(side, hearingSystem, cancellationToken);
		}

		/// <summary>
		///     Requests the connection parameters that the platform wants.
		/// </summary>
		protected abstract Task<ControlChannelResponse> RequestConnectionParametersNativeAsync(Side side, IHearingSystemInternal hearingSystem, CancellationToken cancellationToken);

		/// <summary>
		///     The control channel version last read from the device of the side; 0.0 before.
		/// </summary>
		protected Version GetVersion(Side side)
		{
			return _versions.TryGetValue(side, out var version) ? version : new Version(0, 0);
		}

		/// <summary>
		///     Writes the command to the device of the side and reads its reply.
		/// </summary>
		protected async Task<ControlChannelResponse> RequestPriorityAsync(Side side, IHearingSystemInternal hearingSystem, ControlCommands command, CancellationToken cancellationToken)
		{
			var device = hearingSystem.GetDevice(side);
			try
			{
				var characteristic = await GetCharacteristicAsync(device, ControlCharacteristicId);
				if (characteristic == null)
					return ControlChannelResponse.NotAvailable;

				var requestId = _randomIdGenerator.NextId();
				await characteristic.WriteAsync(new[] { (byte)command.Id, requestId }.Concat(command.Payload).ToArray(), cancellationToken);
				var reply = await characteristic.ReadAsync(cancellationToken);
				var response = reply?.Length >= 2 && reply[0] == requestId ? (ControlChannelResponse)reply[1] : ControlChannelResponse.InvalidResponse;
				Log.Message($"{command.Id} {Convert.ToHexString(command.Payload)}: {response}", device.ToString());
				return response;
			}
			catch (OperationCanceledException)
			{
				return ControlChannelResponse.Cancelled;
			}
			catch (Exception ex)
			{
				Log.Exception(ex, null, LogChannels.Bluetooth, device?.ToString());
				return ControlChannelResponse.NotAvailable;
			}
		}

		private static async Task<ICharacteristic> GetCharacteristicAsync(IDevice device, Guid id)
		{
			var service = device?.Services.FirstOrDefault(s => s.Id.Equals(ServiceId));
			return service == null ? null : await service.GetCharacteristicAsync(id);
		}
	}
}
