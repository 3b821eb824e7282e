using RENBEVIA.Plugin.BLE.Abstractions.Contracts;

namespace RENBEVIA.Foundation.Bluetooth.Droid.Services
{
    /// <inheritdoc />
    internal class Adapter : RENBEVIA.Foundation.Bluetooth.Adapter.Adapter
    {
        /// <inheritdoc />
        public Adapter(IBluetoothLE bluetoothLe)
            : base(bluetoothLe)
        {
        }
    }
}
