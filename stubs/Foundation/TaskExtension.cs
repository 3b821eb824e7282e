// Replacement for the RENBEVIA.Foundation.TaskExtension package: the task helper that races a task
// against a timeout or a cancellation, and the fire-and-forget and safe event extensions.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Locator.Basic;
using RENBEVIA.Foundation.Logger;

namespace RENBEVIA.Foundation.TaskExtension
{
	public interface ITaskHelper
	{
		/// <summary>
		///     After timeout milliseconds the source completes with false; the token's cancel cancels it.
		/// </summary>
		IList<CancellationTokenRegistration> RegisterCancellation(TaskCompletionSource<bool> taskCompletionSource, CancellationToken cancellationToken, int timeout, string name);

		/// <summary>
		///     The result of the first to finish.
		/// </summary>
		Task<bool> WhenAny(Task<bool> task, TaskCompletionSource<bool> taskCompletionSource);

		void DisposeRegistrations(IList<CancellationTokenRegistration> registrations);
	}

	public class TaskHelper : ITaskHelper
	{
		public IList<CancellationTokenRegistration> RegisterCancellation(TaskCompletionSource<bool> taskCompletionSource, CancellationToken cancellationToken, int timeout, string name)
		{
			var timeoutSource = new CancellationTokenSource(timeout);
			return new List<CancellationTokenRegistration>
			{
				timeoutSource.Token.Register(() =>
				{
					Log.Message($"{name} timed out after {timeout} ms.");
					taskCompletionSource.TrySetResult(false);
				}),
				cancellationToken.Register(() => taskCompletionSource.TrySetCanceled(cancellationToken)),
			};
		}

		public async Task<bool> WhenAny(Task<bool> task, TaskCompletionSource<bool> taskCompletionSource)
		{
			return await await Task.WhenAny(task, taskCompletionSource.Task);
		}

		public void DisposeRegistrations(IList<CancellationTokenRegistration> registrations)
		{
			foreach (var registration in registrations ?? Array.Empty<CancellationTokenRegistration>())
				registration.Dispose();
		}
	}

	public static class TaskExtensions
	{
		/// <summary>
		///     Lets the task run on; a fault is logged.
		/// </summary>
		public static void AsFireAndForget(this Task task)
		{
			task.ContinueWith(t => Log.Exception(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
		}

		/// <summary>
		///     Raises the event on the thread pool; a subscriber's exception is logged.
		/// </summary>
		public static Task InvokeAsyncSafe<T>(this EventHandler<T> handler, object sender, T args)
		{
			return Task.Run(() =>
			{
				try
				{
					handler(sender, args);
				}
				catch (Exception e)
				{
					Log.Exception(e);
				}
			});
		}
	}
}

namespace RENBEVIA.Foundation.TaskExtension.Droid
{
	public static class TaskExtension
	{
		public static void Init(IBasicServiceCollection serviceCollection, IBasicLocator locator)
		{
			serviceCollection.RegisterSingleton<ITaskHelper, TaskHelper>();
		}
	}
}
