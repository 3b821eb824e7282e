/*
 * Wires the Android Bluetooth implementation into a service collection. Shared base setup runs
 * first, then the Android modules for protocol, general, lifecycle, logging, persistency and task
 * helpers, and then each Android service is registered as a singleton for its interface.
 */
using System;
using Android.App;
using RENBEVIA.Foundation.Bluetooth.Adapter;
using RENBEVIA.Foundation.Bluetooth.Communication.ProgrammingService;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.Discovery;
using RENBEVIA.Foundation.Bluetooth.Droid.Services;
using RENBEVIA.Foundation.Bluetooth.GapAccess;
using RENBEVIA.Foundation.Locator.Basic;
using IAdapter = RENBEVIA.Foundation.Bluetooth.Abstractions.IAdapter;

namespace RENBEVIA.Foundation.Bluetooth.Droid
{
    public static class Bluetooth
    {
        /// <summary>
        /// Kept for existing callers: the activity is ignored and the call is forwarded unchanged.
        /// </summary>
        [Obsolete("Use overload without activity parameter")]
        public static void Init(IBasicServiceCollection serviceCollection, IBasicLocator locator, Activity activity)
        {
            Init(serviceCollection, locator);
        }

        public static void Init(IBasicServiceCollection serviceCollection, IBasicLocator locator)
        {
            // The base setup runs before any Android-specific registration in this method.
            BluetoothBase.InitBase(serviceCollection, locator);

            FapiProtocol.Droid.FapiProtocol.Init(serviceCollection);

            General.Droid.General.Init(serviceCollection, locator);
            LifeCycle.Droid.LifeCycle.Init(serviceCollection, locator);
            Logger.Droid.Logger.Init(serviceCollection, locator);
            Persistency.Droid.Persistency.Init(serviceCollection, locator);
            TaskExtension.Droid.TaskExtension.Init(serviceCollection, locator);

            serviceCollection.RegisterSingleton<IAdapterService, AdapterService>();
            serviceCollection.RegisterSingleton<IBondingService, BondingService>();
            serviceCollection.RegisterSingleton<IDiscoveryService, DiscoveryService>();
            serviceCollection.RegisterSingleton<INativeConnectionService, NativeConnectionService>();
            // Resolving IControlChannel yields the subclass whose connection priority request
            // depends on the protocol version.
            serviceCollection.RegisterSingleton<IControlChannel, ControlChannelNative>();
            // IAdapter is aliased to the abstractions interface. Services.Adapter is qualified
            // because the RENBEVIA.Foundation.Bluetooth.Adapter namespace is also imported.
            serviceCollection.RegisterSingleton<IAdapter, Services.Adapter>();
            serviceCollection.RegisterSingleton<IMtuService, MtuService>();
            serviceCollection.RegisterSingleton<IHearingAidProfileService, HearingAidProfileService>();
        }
    }
}
