/*
 * Supplies platform-specific connection behaviour: text labels for numeric connection error codes,
 * decisions about which codes to ignore, closing or force-disconnecting a device's GATT, and ACL
 * connection notifications. StartAclChanges registers a broadcast receiver once with the
 * application context. The receiver's callback raises AclConnected with the device id, so nothing
 * is raised before that call. The GATT methods act only on devices whose plugin device is the
 * concrete plugin Device type.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.GapAccess;
using RENBEVIA.Foundation.Bluetooth.Utils;
using RENBEVIA.Foundation.Logger;
using RENBEVIA.Foundation.TaskExtension;
using RENBEVIA.Plugin.BLE;
using RENBEVIA.Plugin.BLE.Abstractions.EventArgs;
using Log = RENBEVIA.Foundation.Logger.Log;

namespace RENBEVIA.Foundation.Bluetooth.Droid.Services
{
    internal class NativeConnectionService : INativeConnectionService
    {
        private AclBluetoothReceiver _aclReceiver;
        private bool _aclStarted;

        /// <summary>
        /// Always true here; callers that consult it are told a GATT refresh may be needed.
        /// </summary>
        public bool PossiblyRequiresGattRefresh { get; } = true;

        public void AddErrorDescription(DeviceErrorEventArgs errorEventArgs)
        {
            // The Settings codes are checked before the switch, so they take precedence over any
            // numeric case. The label is written into the event args in place; for example, 133
            // yields "GATT_ERROR" and an unlisted code such as 300 yields "Not specified".
            if (errorEventArgs.ErrorCode == Settings.AdapterErrorCode)
            {
                errorEventArgs.ErrorMessage = "ADAPTER_OFF";
            }
            else if (errorEventArgs.ErrorCode == Settings.MissedConnectionLostEventErrorCode)
            {
                errorEventArgs.ErrorMessage = "MISSED_CONNECTION_LOST_EVENT";
            }
            else
            {
                switch (errorEventArgs.ErrorCode)
                {
                    case 0:
                        errorEventArgs.ErrorMessage = "CON_SUCCESS";
                        break;
                    case 34:
                        errorEventArgs.ErrorMessage = "CONN_LMP_TIMEOUT";
                        break;
                    case 62:
                        errorEventArgs.ErrorMessage = "CONN_FAIL_ESTABLISH";
                        break;
                    case 133:
                        errorEventArgs.ErrorMessage = "GATT_ERROR";
                        break;
                    case 256:
                        errorEventArgs.ErrorMessage = "CONN_CANCEL";
                        break;
                    case 4:
                        errorEventArgs.ErrorMessage = "CONN_NO_RESOURCES";
                        break;
                    case 6:
                        errorEventArgs.ErrorMessage = "AUTOCONNECT_NOT_SUPPORTED?";
                        break;
                    case 8:
                        errorEventArgs.ErrorMessage = "CONN_TIMEOUT";
                        break;
                    case 19:
                        errorEventArgs.ErrorMessage = "CONN_TERMINATE_PEER_USER";
                        break;
                    case 22:
                        errorEventArgs.ErrorMessage = "CONN_TERMINATE_LOCAL_HOST";
                        break;
                    default:
                        errorEventArgs.ErrorMessage = "Not specified";
                        break;
                }
            }
        }

        public SupportState AutoConnectSupported { get; set; }

        public bool CanReadDeviceName()
        {
            return true;
        }

        public void CloseGatt(IDevice device)
        {
            try
            {
                // Auto-connect is cleared even when the plugin device is not the concrete type and
                // nothing gets closed; exceptions are logged, not rethrown.
                device.AutoConnectActive = false;
                Log.Message("Closing Gatt.", device.ToString());

                if (device.PluginDevice is RENBEVIA.Plugin.BLE.Device pluginDevice)
                {
                    pluginDevice.CloseGatt();
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, null, LogChannels.Default, device.ToString());
            }
        }

        public void ForceDisconnect(IDevice device)
        {
            try
            {
                Log.Message("Forcing Disconnect.", device.ToString());

                if (device.PluginDevice is RENBEVIA.Plugin.BLE.Device pluginDevice)
                {
                    // Disconnect is issued before the GATT is closed, and exceptions from either
                    // are logged rather than rethrown.
                    pluginDevice.Disconnect();
                    pluginDevice.CloseGatt();
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, null, LogChannels.Default, device.ToString());
            }
        }

        public bool IgnoreConnectionLostCode(int errorCode)
        {
            // A lost connection with any of these codes is ignored. Code 8 is ignored here but not
            // by IgnoreErrorCode, which instead ignores 133 and 257; of the numeric codes, only 0
            // is in both.
            return errorCode == Settings.AdapterErrorCode ||
                   errorCode == Settings.MissedConnectionLostEventErrorCode ||
                   errorCode == 0 || // CON_SUCCESS
                   errorCode == 8; // CONN_TIMEOUT
        }

        public bool IgnoreErrorCode(int errorCode)
        {
            switch (errorCode)
            {
                case 133: // GATT_ERROR
                case 257: // UNK_CONN_ID_OR_TIMEOUT
                case 0: // CON_SUCCESS
                    return true;

                default:
                    return false;
            }
        }

        public void StartAclChanges()
        {
            // The flag makes repeated calls register a single receiver.
            if (_aclStarted)
            {
                return;
            }

            // Setup all needed methods for ACL
            _aclReceiver = new AclBluetoothReceiver(OnAclConnected);
            // The filter covers connect, disconnect and disconnect-request actions, while the
            // receiver is given only the connected callback.
            var aclFilter = new IntentFilter(BluetoothDevice.ActionAclConnected);
            aclFilter.AddAction(BluetoothDevice.ActionAclDisconnected);
            aclFilter.AddAction(BluetoothDevice.ActionAclDisconnectRequested);
            Application.Context.RegisterReceiver(_aclReceiver, aclFilter);
            _aclStarted = true;
        }

        private void OnAclConnected(Guid id)
        {
            // With no subscribers nothing happens; otherwise handlers are invoked through
            // InvokeAsyncSafe with the device id.
            AclConnected?.InvokeAsyncSafe(this, id);
        }

        public event EventHandler<Guid> AclConnected;
    }
}
