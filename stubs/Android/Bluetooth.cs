// Stand-in for Android's Android.Bluetooth and for the radio around it. The adapter holds the
// remote devices in range; each device says what it advertises (raw packets), whether it accepts a
// bond or a connection, its GATT service ids, and its characteristic values with an optional reply
// to a write. Bonding, connecting and disconnecting broadcast Android's intents on
// Application.Context.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android.Bluetooth
{
	public enum Bond
	{
		None = 10,
		Bonding = 11,
		Bonded = 12,
	}

	public enum ProfileType
	{
		HearingAid = 21,
	}

	public interface IBluetoothProfile
	{
	}

	public interface IBluetoothProfileServiceListener
	{
		void OnServiceConnected(ProfileType profile, IBluetoothProfile proxy);

		void OnServiceDisconnected(ProfileType profile);
	}

	public class BluetoothManager : Java.Lang.Object
	{
		public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();
	}

	public class BluetoothHearingAid : Java.Lang.Object, IBluetoothProfile
	{
	}

	public class BluetoothAdapter : Java.Lang.Object
	{
		private readonly List<IBluetoothProfileServiceListener> _hearingAidListeners = new List<IBluetoothProfileServiceListener>();
		private readonly BluetoothHearingAid _hearingAid = new BluetoothHearingAid();

		/// <summary>
		///     The adapter of Application.Context.
		/// </summary>
		public static BluetoothAdapter DefaultAdapter => ((BluetoothManager)Application.Context.GetSystemService("bluetooth")).Adapter;

		public bool IsEnabled { get; private set; } = true;

		/// <summary>
		///     The remote devices in range of the radio.
		/// </summary>
		public List<BluetoothDevice> DevicesInRange { get; } = new List<BluetoothDevice>();

		public ICollection<BluetoothDevice> BondedDevices => DevicesInRange.Where(d => d.BondState == Bond.Bonded).ToList();

		public bool Enable()
		{
			return SetEnabled(true);
		}

		public bool Disable()
		{
			return SetEnabled(false);
		}

		/// <summary>
		///     The listener gets the proxy while the adapter is on, and loses it while it is off.
		/// </summary>
		public bool GetProfileProxy(Context context, IBluetoothProfileServiceListener listener, ProfileType profile)
		{
			_hearingAidListeners.Add(listener);
			if (IsEnabled)
				listener.OnServiceConnected(profile, _hearingAid);
			return true;
		}

		private bool SetEnabled(bool enabled)
		{
			if (IsEnabled == enabled)
				return true;

			IsEnabled = enabled;
			foreach (var listener in _hearingAidListeners.ToList())
			{
				if (enabled)
					listener.OnServiceConnected(ProfileType.HearingAid, _hearingAid);
				else
					listener.OnServiceDisconnected(ProfileType.HearingAid);
			}

			return true;
		}
	}

	public class BluetoothDevice : Java.Lang.Object
	{
		public const string ActionAclConnected = "android.bluetooth.device.action.ACL_CONNECTED";
		public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
		public const string ActionAclDisconnectRequested = "android.bluetooth.device.action.ACL_DISCONNECT_REQUESTED";
		public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
		public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";
		public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

		public BluetoothDevice(string address, string name)
		{
			Address = address;
			Name = name;
		}

		public string Address { get; }

		public string Name { get; }

		public Bond BondState { get; set; } = Bond.None;

		public int Rssi { get; set; } = -60;

		/// <summary>
		///     Raw advertisement packets: records of a length byte, a type byte and data.
		/// </summary>
		public List<byte[]> Advertisements { get; } = new List<byte[]>();

		/// <summary>
		///     A device that does not accept a bond never answers a bond request.
		/// </summary>
		public bool AcceptsBond { get; set; } = true;

		public bool AcceptsConnection { get; set; } = true;

		public bool IsConnected { get; private set; }

		public List<Guid> ServiceIds { get; } = new List<Guid>();

		public Dictionary<Guid, byte[]> Characteristics { get; } = new Dictionary<Guid, byte[]>();

		/// <summary>
		///     The value a characteristic takes after a write, made from the written bytes; without
		///     one it takes the written bytes.
		/// </summary>
		public Dictionary<Guid, Func<byte[], byte[]>> WriteReplies { get; } = new Dictionary<Guid, Func<byte[], byte[]>>();

		public bool CreateBond()
		{
			if (AcceptsBond)
			{
				SetBondState(Bond.Bonding);
				SetBondState(Bond.Bonded);
			}

			return AcceptsBond;
		}

		/// <summary>
		///     Opens the link (Android's connectGatt): true when the device accepts it.
		/// </summary>
		public bool Connect()
		{
			if (AcceptsConnection && !IsConnected)
			{
				IsConnected = true;
				Application.Context.SendBroadcast(new Intent(ActionAclConnected).PutExtra(ExtraDevice, this));
			}

			return AcceptsConnection;
		}

		public void Disconnect()
		{
			if (IsConnected)
			{
				IsConnected = false;
				Application.Context.SendBroadcast(new Intent(ActionAclDisconnected).PutExtra(ExtraDevice, this));
			}
		}

		/// <summary>
		///     Hidden from the API, as on Android, and reached through reflection.
		/// </summary>
		private bool removeBond()
		{
			SetBondState(Bond.None);
			return true;
		}

		private void SetBondState(Bond state)
		{
			BondState = state;
			Application.Context.SendBroadcast(new Intent(ActionBondStateChanged).PutExtra(ExtraBondState, (int)state).PutExtra(ExtraDevice, this));
		}
	}
}
