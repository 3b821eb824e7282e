using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Bluetooth.Converter;
using RENBEVIA.Foundation.Logger;

namespace RENBEVIA.Foundation.Bluetooth.GapAccess
{
	/// <summary>
	///     Serializes GAP operations (bond, connect) on a device: one semaphore per device id.
	/// </summary>
	public static class GapSemaphore
	{
		private static readonly ConcurrentDictionary<Guid, SemaphoreSlim> _semaphores = new ConcurrentDictionary<Guid, SemaphoreSlim>();

		/// <summary>
		///     Waits until the device is free for the caller.
		/// </summary>
		public static async Task WaitAsync(Guid id, CancellationToken cancellationToken, string caller)
		{
			Log.Message($"{caller} waits for GAP access.", id.ToAddress(), LogChannels.Bluetooth);
			await _semaphores.GetOrAdd(id, _ => new SemaphoreSlim(1, 1)).WaitAsync(cancellationToken);
		}

		/// <summary>
		///     Frees the device after WaitAsync.
		/// </summary>
		public static void Release(Guid id, string caller)
		{
			Log.Message($"{caller} releases GAP access.", id.ToAddress(), LogChannels.Bluetooth);
			_semaphores[id].Release();
		}
	}
}
