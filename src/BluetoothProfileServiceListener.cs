/*
 * Receives a Bluetooth profile proxy from Android and exposes it along with a connected flag and a
 * task that completes when the proxy arrives. ServiceConnectedChanged reports true on connect and
 * false on disconnect. A disconnect replaces the task source, so code waiting for the next
 * connection must read ProxyConnectedTaskCompletionSource again.
 */
using System;
using System.Threading.Tasks;
using Android.Bluetooth;
using RENBEVIA.Foundation.Logger;

namespace RENBEVIA.Foundation.Bluetooth.Droid.Services
{
    internal class BluetoothProfileServiceListener : Java.Lang.Object, IBluetoothProfileServiceListener
    {
        public IBluetoothProfile BluetoothHearingAid { get; private set; }

        public event EventHandler<bool> ServiceConnectedChanged;

        public bool IsProxyConnected { get; private set; }

        public TaskCompletionSource<bool> ProxyConnectedTaskCompletionSource { get; private set; }

        public BluetoothProfileServiceListener()
        {
            this.ProxyConnectedTaskCompletionSource = new TaskCompletionSource<bool>();
            this.BluetoothHearingAid = null;
        }

        public void OnServiceConnected(ProfileType profile, IBluetoothProfile proxy)
        {
            try
            {
                Log.Message("[ASHA] Bluetooth profile service listener connected.");
                this.BluetoothHearingAid = proxy;
                this.IsProxyConnected = true;
                // TrySetResult does not throw when the source has already completed, for example
                // on a second connect before any disconnect.
                this.ProxyConnectedTaskCompletionSource.TrySetResult(true);
                this.ServiceConnectedChanged?.Invoke(this, true);
            }
            catch (Exception e)
            {
                Log.Exception(e);
                this.IsProxyConnected = false;
                // This only takes effect if the exception happened before the result was set
                // above; otherwise waiters have already received true.
                this.ProxyConnectedTaskCompletionSource.TrySetResult(false);
            }
        }

        public void OnServiceDisconnected(ProfileType profile)
        {
            Log.Message("[ASHA] Bluetooth profile service listener disconnected.");
            this.IsProxyConnected = false;
            // A new, uncompleted source makes later waiters block until the next
            // OnServiceConnected. BluetoothHearingAid is left holding the previous proxy.
            this.ProxyConnectedTaskCompletionSource = new TaskCompletionSource<bool>();
            this.ServiceConnectedChanged?.Invoke(this, false);
        }
    }
}
