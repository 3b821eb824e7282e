using System;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Plugin.BLE.Abstractions.EventArgs;

namespace RENBEVIA.Foundation.Bluetooth.GapAccess
{
	/// <summary>
	///     Platform hooks of the connection: error codes, GATT handling and ACL notices.
	/// </summary>
	public interface INativeConnectionService
	{
		bool PossiblyRequiresGattRefresh { get; }

		SupportState AutoConnectSupported { get; set; }

		/// <summary>
		///     Raised with the device id when a device's ACL link connects, after StartAclChanges.
		/// </summary>
		event EventHandler<Guid> AclConnected;

		void AddErrorDescription(DeviceErrorEventArgs errorEventArgs);

		bool CanReadDeviceName();

		void CloseGatt(IDevice device);

		void ForceDisconnect(IDevice device);

		bool IgnoreConnectionLostCode(int errorCode);

		bool IgnoreErrorCode(int errorCode);

		void StartAclChanges();
	}
}
