/*
 * Turns Android Bluetooth broadcasts into a callback. Each broadcast that has an action and a
 * device with an address is logged. An ACL-connected broadcast also hands the device address,
 * converted by Settings.ToGuid, to the delegate given to the constructor.
 */
using System;
using Android.Bluetooth;
using Android.Content;
using RENBEVIA.Foundation.Bluetooth.Utils;
using RENBEVIA.Foundation.Logger;

namespace RENBEVIA.Foundation.Bluetooth.Droid.Services
{
    internal class AclBluetoothReceiver : BroadcastReceiver
    {
        private readonly Action<Guid> _aclConnected;

        public AclBluetoothReceiver(Action<Guid> aclConnected)
        {
            _aclConnected = aclConnected;
        }

        /// <summary>
        ///     Receives Bluetooth ACL state changes
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="intent">Broadcast Intent</param>
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                var action = intent.Action;
                var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                // Broadcasts without an action or a device address are dropped silently, so the
                // Guid conversion never receives a null address.
                if (action == null || device?.Address == null)
                {
                    return;
                }

                Log.Message($"{action} invoked for {device.Name}", device.Address, LogChannels.Bluetooth);

                // The comparison ignores case. Other actions are only logged.
                if (action.Equals(BluetoothDevice.ActionAclConnected, StringComparison.InvariantCultureIgnoreCase))
                {
                    _aclConnected(Settings.ToGuid(device.Address));
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by the callback, is logged and swallowed, so
                // OnReceive never throws back to its caller.
                Log.Exception(ex);
            }
        }
    }
}
