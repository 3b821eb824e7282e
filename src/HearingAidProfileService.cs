using Android.App;
using Android.Bluetooth;
using RENBEVIA.Foundation.Bluetooth.GapAccess;

namespace RENBEVIA.Foundation.Bluetooth.Droid.Services
{
    /// <summary>
    /// Asks the adapter for the hearing-aid profile proxy once, on creation; the listener then
    /// follows the proxy's connect and disconnect.
    /// </summary>
    internal class HearingAidProfileService : IHearingAidProfileService
    {
        private readonly BluetoothProfileServiceListener _listener = new BluetoothProfileServiceListener();

        public HearingAidProfileService()
        {
            var bluetoothManager = Application.Context.GetSystemService("bluetooth") as BluetoothManager;
            bluetoothManager?.Adapter?.GetProfileProxy(Application.Context, _listener, ProfileType.HearingAid);
        }

        public bool IsProxyConnected => _listener.IsProxyConnected;
    }
}
