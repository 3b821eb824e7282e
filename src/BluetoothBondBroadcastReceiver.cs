using Android.Bluetooth;
using Android.Content;
using System.Threading.Tasks;

namespace RENBEVIA.Foundation.Bluetooth.Droid.Services
{
    /// <summary>
    /// Completes the given task with true once a bond-state broadcast reports the given device Bonded;
    /// other states and devices leave it pending, so the caller needs its own timeout or cancellation.
    /// </summary>
    internal class BluetoothBondBroadcastReceiver : BroadcastReceiver
    {
        private readonly TaskCompletionSource<bool> _taskCompletionSource;
        private readonly BluetoothDevice _device;

        public BluetoothBondBroadcastReceiver(TaskCompletionSource<bool> taskCompletionSource, BluetoothDevice device)
        {
            _taskCompletionSource = taskCompletionSource;
            _device = device;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // A missing extra reads as -1, which never equals Bonded.
            var state = intent.GetIntExtra(BluetoothDevice.ExtraBondState, -1);
            var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
            if ((int)Bond.Bonded == state && device?.Address == _device.Address)
            {
                // TrySetResult, because repeated Bonded broadcasts would make SetResult throw.
                _taskCompletionSource.TrySetResult(true);
            }
        }
    }
}
