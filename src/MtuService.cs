using RENBEVIA.Foundation.Bluetooth.GapAccess;

namespace RENBEVIA.Foundation.Bluetooth.Droid.Services
{
    /// <summary>
    /// Android MTU service; nothing is negotiated here.
    /// </summary>
    internal class MtuService : IMtuService
    {
    }
}
