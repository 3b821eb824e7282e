// Stand-in for Android's Android.Content: a Context that gives the Bluetooth system service and
// delivers each broadcast to every receiver whose filter holds its action, with Intent,
// IntentFilter and BroadcastReceiver.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		private readonly BluetoothManager _bluetoothManager = new BluetoothManager();
		private readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver, IntentFilter)>();

		public object GetSystemService(string name)
		{
			// Any name but "bluetooth" gives null here, whereas Android also hands out its other
			// system services by name.
			return name == "bluetooth" ? _bluetoothManager : null;
		}

		/// <summary>
		///     How many receivers are registered now.
		/// </summary>
		public int RegisteredReceivers
		{
			get
			{
				lock (_receivers)
					return _receivers.Count;
			}
		}

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (_receivers)
				_receivers.Add((receiver, filter));
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (_receivers)
			{
				if (_receivers.RemoveAll(r => r.Receiver == receiver) == 0)
					throw new ArgumentException("Receiver not registered: " + receiver);
			}
		}

		/// <summary>
		/// Receivers run synchronously on the sending thread before this returns. Android instead
		/// queues the broadcast and calls receivers later on the main thread, so here a bond or
		/// connect call has already run every receiver by the time it returns.
		/// </summary>
		public void SendBroadcast(Intent intent)
		{
			List<BroadcastReceiver> receivers;
			lock (_receivers)
				receivers = _receivers.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();

			foreach (var receiver in receivers)
				receiver.OnReceive(this, intent);
		}
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class Intent : Java.Lang.Object
	{
		private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

		public Intent(string action)
		{
			Action = action;
		}

		public string Action { get; }

		public Intent PutExtra(string name, int value)
		{
			_extras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, Java.Lang.Object value)
		{
			_extras[name] = value;
			return this;
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			return _extras.TryGetValue(name, out var value) && value is int number ? number : defaultValue;
		}

		public Java.Lang.Object GetParcelableExtra(string name)
		{
			return _extras.GetValueOrDefault(name) as Java.Lang.Object;
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		private readonly List<string> _actions = new List<string>();

		public IntentFilter(string action)
		{
			AddAction(action);
		}

		public void AddAction(string action)
		{
			_actions.Add(action);
		}

		public bool HasAction(string action)
		{
			return _actions.Contains(action);
		}
	}
}
