/*
 * Runs hearing-aid discovery in one of two modes chosen by FindHearingAidsNativeAsync: it either
 * re-reads already bonded devices once per second, or runs a BLE scan whose advertisements are
 * filtered in OnDeviceDiscovered. Each advertisement passes a serialized chain of checks before a
 * surviving device is added to DevicesToReadOut and read out on a background task. Those checks
 * are ignore, blacklist by address and manufacturer, blacklist by accumulated records, then watch.
 * BlackList, WatchList and DevicesToReadOut are shared by the handler and those tasks, and
 * ScanAsync clears them at the start of each scan. A scan ends only when its cancellation token
 * fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RENBEVIA.Foundation.Bluetooth.Converter;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.Discovery;
using RENBEVIA.Foundation.Bluetooth.GapAccess;
using RENBEVIA.Foundation.Bluetooth.Models;
using RENBEVIA.Foundation.Bluetooth.Tracking;
using RENBEVIA.Foundation.Bluetooth.Utils;
using RENBEVIA.Foundation.Logger;
using RENBEVIA.Foundation.Shared.Abstractions;
using RENBEVIA.Foundation.Shared.Abstractions.Models;
using RENBEVIA.Foundation.TaskExtension;
using RENBEVIA.Plugin.BLE.Abstractions;
using RENBEVIA.Plugin.BLE.Abstractions.Contracts;
using RENBEVIA.Plugin.BLE.Abstractions.EventArgs;
using IDevice = RENBEVIA.Foundation.Bluetooth.Device.IDevice;
using IPluginDevice = RENBEVIA.Plugin.BLE.Abstractions.Contracts.IDevice;

namespace RENBEVIA.Foundation.Bluetooth.Droid.Services
{
    internal class DiscoveryService : DiscoveryServiceBase
    {
        private readonly IAdapter _adapter;
        private readonly IAdvertisingDataParser _advertisingDataParser;
        private readonly IDeviceFactory _deviceFactory;
        private readonly ITrackHelper _trackHelper;
        /// <summary>
        /// One-slot mutex. The discovery handler holds it synchronously for its whole run, and the
        /// read-out task takes it asynchronously only to add to BlackList, so advertisements are
        /// evaluated one at a time.
        /// </summary>
        private readonly SemaphoreSlim _deviceDiscoverySemaphoreSlim = new SemaphoreSlim(1, 1);

        public DiscoveryService(IBluetoothLE bluetoothLe,
                                IAdvertisingDataParser advertisingDataParser,
                                ITrackHelper trackHelper,
                                INativeConnectionService nativeConnectionService,
                                IHearingAidProfileService hearingAidProfileService,
                                IDeviceFactory deviceFactory)
            : base(bluetoothLe, nativeConnectionService, hearingAidProfileService)
        {
            _advertisingDataParser = advertisingDataParser;
            _trackHelper = trackHelper;
            _deviceFactory = deviceFactory;
            _adapter = bluetoothLe.Adapter;
            BlackList = new HashSet<IPluginDevice>();
            WatchList = new HashSet<IPluginDevice>();
        }

        /// <summary>
        /// Devices whose RSSI is below this value go on the watch list instead of being read out;
        /// with -200, a reading of -210 would be watched and -60 would pass.
        /// </summary>
        private int RssiThreshold { get; } = -200;

        /// <summary>
        /// Assigned to the adapter's ScanTimeout before each scan; ScanAsync itself waits for
        /// cancellation rather than for the scan to end.
        /// </summary>
        private int ScanTimeout { get; } = 250_000_000;

        /// <summary>
        /// Devices rejected during the current scan. CanBeIgnored compares their Id values, so
        /// later advertisements from them are dropped until the next ScanAsync clears the set.
        /// </summary>
        private HashSet<IPluginDevice> BlackList { get; }

        /// <summary>
        /// Devices deferred by NeedToBeWatched. Unlike BlackList, this set is not consulted by
        /// CanBeIgnored, so a watched device is evaluated again on each new advertisement;
        /// membership only suppresses the repeated detailed log line.
        /// </summary>
        private HashSet<IPluginDevice> WatchList { get; }

        protected internal override async Task FindHearingAidsNativeAsync(CancellationToken cancellationToken,
                                                                          Dictionary<Side, Guid> guids = null)
        {
            // Only whether the dictionary is present matters here; a non-null one selects the
            // bonded-device path and its contents are not read.
            if (guids != null)
            {
                await FindBondedHearingAidsAsync(cancellationToken);
            }
            else
            {
                await ScanAsync(cancellationToken);
            }
        }

        protected internal override int GetNumberOfSystemPairedDevicesNative()
        {
            return _adapter.GetPairedDevices().Count;
        }

        protected internal override int GetNumberOfSystemPairedHearingAidsNative()
        {
            return -1; // not possible to determine
        }

        protected internal override List<IDevice> GetPairedDevicesNative(Guid[] services)
        {
            var pluginDevices = _adapter.GetPairedDevices();

            // Every paired device the adapter reports is wrapped by the device factory.
            return pluginDevices.Select(device => _deviceFactory.Create(device)).ToList();
        }

        /// <summary>
        /// Returns true when an advertisement needs no further work: the device is missing, already
        /// rejected, already available, or already queued. The queued check stops a second read-out
        /// from starting while one is pending.
        /// </summary>
        private bool CanBeIgnored(DeviceEventArgs e)
        {
            if (e?.Device == null)
            {
                return true;
            }

            if (BlackList.Select(b => b.Id).Contains(e.Device.Id))
            {
                return true;
            }

            if (AvailableDevices.Select(b => b.Id).Contains(e.Device.Id))
            {
                return true;
            }

            if (DevicesToReadOut.Select(b => b.Id).Contains(e.Device.Id))
            {
                return true;
            }

            return false;
        }

        private async Task FindBondedHearingAidsAsync(CancellationToken cancellationToken)
        {
            Log.Message("Finding bonded hearing aids.", Header);

            try
            {
                var pairedDevices = GetPairedDevicesNative(null);

                var devices = new List<IDevice>();
                foreach (var pairedDevice in pairedDevices)
                {
                    // An empty StoredGuids keeps every paired device; otherwise only devices whose
                    // Id is among the stored values are kept.
                    if (StoredGuids.Any() && !StoredGuids.ContainsValue(pairedDevice.Id))
                    {
                        Log.Message("Is none of the stored device(s).", pairedDevice.ToString());
                        continue;
                    }

                    // A device with a public static address is reported but, unlike in the scan
                    // path, is still kept for read-out.
                    if (IsPublicStaticAddress(pairedDevice.Id))
                    {
                        TrackAddressIssue(pairedDevice.Id,
                                          "Bonded device has Bluetooth public static address instead of random address. (Android bug)");
                    }

                    devices.Add(pairedDevice);
                }

                Log.Message($"Found {devices.Count} bonded devices.", Header);

                // Polls until cancellation. Each pass reads out only the devices not yet in
                // AvailableDevices, so a device whose read-out did not make it available is
                // retried a second later.
                while (!cancellationToken.IsCancellationRequested)
                {
                    foreach (var device in devices)
                    {
                        if (AvailableDevices.Any(d => d.Id.Equals(device.Id)))
                        {
                            Log.Message("Has already been read out.", device.ToString());
                            continue;
                        }

                        await ReadDeviceInformationOfPairedDeviceAsync(device, cancellationToken);
                    }

                    // On cancellation Task.Delay throws OperationCanceledException, which the
                    // first catch turns into a normal return.
                    await Task.Delay(1000, cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Catch cancel as the task returns
            }
            catch (Exception e)
            {
                // Other failures are logged and swallowed, whereas ScanAsync rethrows.
                Log.Exception(e);
            }
        }

        private IDiscoveredDevice GetDiscoveredDevice(DeviceEventArgs e)
        {
            // Keeps one DiscoveredDevice per Id. Later advertisements add their records to it, so
            // the parser checks below see the records gathered from every packet so far, not just
            // the latest one.
            var discoveredDevice = DiscoveredDevices.FirstOrDefault(d => d.Id.Equals(e.Device.Id));

            if (discoveredDevice == null)
            {
                discoveredDevice = new DiscoveredDevice(e.Device);
                DiscoveredDevices.Add(discoveredDevice);
            }
            else
            {
                discoveredDevice.AddAdvertisementRecord(e.Device.AdvertisementRecords);
            }

            return discoveredDevice;
        }

        private bool IsDeviceBonded(Guid id)
        {
            // Paired devices are fetched again on every call, and the id is compared against each
            // of them.
            List<IDevice> devices = GetPairedDevicesNative(new[] { Guid.Parse("0a23ae62-c4c2-43d1-87b1-e8c83839a063") });
            return devices.Any() && devices.Any(pairedDevice => id.Equals(pairedDevice.Id));
        }

        private bool IsNotOnWatchListYet(IPluginDevice device)
        {
            return !WatchList.Select(b => b.Id).Contains(device.Id);
        }

        /// <summary>
        /// Some hearing systems (e.g. pairing; not bonding) advertise with
        /// a static address like '20:3A:EF:44:55:66' (Public Static Address)
        /// instead of a RANDOM address like '97:3A:EF:44:55:66' (4 - 6; Random Static / Random Private).
        /// This seems to be an Android bug:
        /// https://issuetracker.google.com/issues/175172076
        /// </summary>
        private bool IsPublicStaticAddress(Guid id)
        {
            // The prefixes are lowercase, so a match relies on ToAddress returning lowercase hex;
            // "20:3a:ef:44:55:66" matches, while "97:3a:ef:44:55:66" does not.
            string address = id.ToAddress();
            return address.StartsWith("20:3a:ef") ||
                   address.StartsWith("21:3a:ef") ||
                   address.StartsWith("22:3a:ef");
        }

        /// <summary>
        /// Checks run in order and the first hit blacklists the device: public static address, then
        /// foreign manufacturer, then missing streaming support.
        /// </summary>
        private bool MustBeBlackListed(IPluginDevice device, bool bonded)
        {
            if (IsPublicStaticAddress(device.Id))
            {
                TrackAddressIssue(device.Id,
                                  "Device advertises with Bluetooth public static address instead of random address. (Android bug)");
                Log.Message($"[Discovered]  Ignore {device.Name} - Public Static Address occurred. Advertising = " +
                            _advertisingDataParser.ToString(device.AdvertisementRecords));
                BlackList.Add(device);
                return true;
            }

            ManufacturerInformation manufacturerInformation =
                _advertisingDataParser.GetManufacturerInformation(device.AdvertisementRecords);

            if (manufacturerInformation ==
                ManufacturerInformation.NotFromQuabetixFenlanixAndTaltalin)
            {
                Log.Message($"[Discovered]  Ignore {device.Name} - Manufacturer is available but other than RENBEVIA. Advertising = " +
                            _advertisingDataParser.ToString(device.AdvertisementRecords));
                BlackList.Add(device);
                return true;
            }

            bool streamingIsNotSupported = _advertisingDataParser.DoesNotSupportStreaming(device.AdvertisementRecords);
            // The streaming check applies only to unbonded devices, so a bonded device without
            // streaming support still passes.
            if (!bonded && streamingIsNotSupported)
            {
                Log.Message(
                    $"[Discovered] [{device.Id.ToAddress()}] Ignore {device.Name} - Device does not support streaming (e.g. lower price points). Advertising = " +
                    _advertisingDataParser.ToString(device.AdvertisementRecords), device.Id.ToAddress());
                BlackList.Add(device);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the records accumulated in GetDiscoveredDevice, so a device can pass on one packet
        /// and be rejected once more records arrive.
        /// </summary>
        private bool MustBeBlackListed(IDiscoveredDevice discoveredDevice)
        {
            bool advertisesAsHearingAid = _advertisingDataParser.AdvertisesAsHearingAid(discoveredDevice);

            // A hearing-aid advertiser whose sender type is CrosSender is rejected before any
            // record-type check.
            if (advertisesAsHearingAid &&
                _advertisingDataParser.GetCrosSenderType(discoveredDevice.AdvertisementRecords) == CrosSenderType.CrosSender)
            {
                Log.Message($"[Discovered] [{discoveredDevice.Id.ToAddress()}] Ignore {discoveredDevice.Device.Name}  - Is Cros Sender according to Hi Type. Advertising = " +
                            _advertisingDataParser.ToString(discoveredDevice.AdvertisementRecords));
                BlackList.Add(discoveredDevice.Device);
                return true;
            }

            bool containsMfiUuid = discoveredDevice.AdvertisementRecords.Any(advertisementRecord => advertisementRecord.Type == AdvertisementRecordType.ServiceData);
            // Any ServiceData record keeps the device, whatever the checks that follow would say.
            if (containsMfiUuid)
            {
                return false;
            }

            bool containsMfiManufacturerInformation = discoveredDevice.AdvertisementRecords.Any(advertisementRecord => advertisementRecord.Type == AdvertisementRecordType.CompleteLocalName);
            // Without ServiceData, a device is rejected if its records include a CompleteLocalName
            // and its MFI UUID is reported unavailable; a device with neither record type passes.
            if (containsMfiManufacturerInformation &&
                _advertisingDataParser.GetMfiUuidAvailability(discoveredDevice.AdvertisementRecords) ==
                MfiUuidAvailability.IsNotAvailable)
            {
                Log.Message($"[Discovered] [{discoveredDevice.Id.ToAddress()}] Ignore {discoveredDevice.Device.Name} - Is Cros Sender as MFI UUID is empty. Advertising = " +
                            _advertisingDataParser.ToString(discoveredDevice.AdvertisementRecords));
                BlackList.Add(discoveredDevice.Device);
                return true;
            }

            return false;
        }

        private bool NeedToBeWatched(IPluginDevice device, bool bonded, bool advertisingAsHearingAid)
        {
            // After adding to WatchList the method returns true, and the caller skips read-out for
            // this advertisement; the device is not blacklisted, though.
            if (device.Rssi < RssiThreshold)
            {
                WatchList.Add(device);
                return true;
            }

            // Bonded devices and hearing-aid advertisers pass this check; only unbonded devices
            // that do not advertise as hearing aids are held back.
            if (!bonded && !advertisingAsHearingAid)
            {
                WatchList.Add(device);
                return true;
            }

            return false;
        }

        private void OnDeviceDiscovered(object sender, DeviceEventArgs e)
        {
            try
            {
                // The synchronous wait blocks the advertisement callback until a previous
                // invocation finishes; the finally block releases the semaphore on every path,
                // including the early returns.
                _deviceDiscoverySemaphoreSlim.Wait();

                if (CanBeIgnored(e))
                {
                    return;
                }

                // Bonded state is computed once here and reused by the blacklist check, the watch
                // check and both log lines.
                bool bonded = IsDeviceBonded(e.Device.Id);
                if (MustBeBlackListed(e.Device, bonded))
                {
                    return;
                }

                IDiscoveredDevice discoveredDevice = GetDiscoveredDevice(e);
                if (MustBeBlackListed(discoveredDevice))
                {
                    return;
                }

                var manufacturerInfo =
                    _advertisingDataParser.GetManufacturerInformation(discoveredDevice.AdvertisementRecords);
                bool isAdvertisingHearingAid = _advertisingDataParser.AdvertisesAsHearingAid(discoveredDevice);
                var crosSenderType = _advertisingDataParser.GetCrosSenderType(discoveredDevice.AdvertisementRecords);
                var mfiUuidAvailability = _advertisingDataParser.GetMfiUuidAvailability(discoveredDevice.AdvertisementRecords);

                if (IsNotOnWatchListYet(discoveredDevice.Device))
                {
                    Log.Message($"[Discovered] [{discoveredDevice.Id.ToAddress()}] {discoveredDevice.Device.Name} " +
                                $"Bonded = {bonded}, " +
                                $"ManufacturerInfo = {manufacturerInfo}, " +
                                $"CrosSenderType = {crosSenderType}, " +
                                $"MfiUuidAvailability = {mfiUuidAvailability}, " +
                                $"RSSI = {discoveredDevice.Device.Rssi}, " +
                                $"State = {discoveredDevice.Device.State}, " +
                                $"Advertising = {_advertisingDataParser.ToString(discoveredDevice.AdvertisementRecords)}");
                }

                if (NeedToBeWatched(discoveredDevice.Device, bonded, isAdvertisingHearingAid))
                {
                    return;
                }

                // The device is added before the read-out starts so that CanBeIgnored drops its
                // further advertisements while the background task runs.
                DevicesToReadOut.Add(discoveredDevice.Device);

                // The read-out is not awaited, so the handler releases the semaphore and returns
                // while it proceeds. If FindHearingAidsToken is already cancelled, the task does
                // not run.
                Task.Run(async () =>
                {
                    var device = _deviceFactory.Create(discoveredDevice.Device);
                    device.Platform = _advertisingDataParser.GetPlatform(discoveredDevice.AdvertisementRecords);
                    device.Brand = _advertisingDataParser.GetBrand(discoveredDevice.AdvertisementRecords);
                    device.SerialNumber = _advertisingDataParser.GetSerialNumber(discoveredDevice.AdvertisementRecords);
                    device.Side = _advertisingDataParser.GetSide(discoveredDevice.AdvertisementRecords);
                    device.HiType = _advertisingDataParser.GetHiType(discoveredDevice.AdvertisementRecords);
                    device.CrosSenderType = crosSenderType;

                    Log.Message($"Checking {discoveredDevice.Device.Name} " +
                                $"Bonded = {bonded}, " +
                                $"AdvertisingHearingAid = {isAdvertisingHearingAid}, " +
                                $"Platform = {device.Platform}, " +
                                $"Brand = {device.Brand}, " +
                                $"SerialNumber = {device.SerialNumber}, " +
                                $"Side = {device.Side}, " +
                                $"HiType = {device.HiType}; " +
                                $"ManufacturerInfo = {manufacturerInfo}, " +
                                $"CrosSenderTypeFromHiType = {crosSenderType}, " +
                                $"mfiUuidAvailability = {mfiUuidAvailability}, " +
                                $"RSSI = {discoveredDevice.Device.Rssi}, " +
                                $"State = {discoveredDevice.Device.State}, " +
                                $"Advertising = {_advertisingDataParser.ToString(discoveredDevice.AdvertisementRecords)}",
                        discoveredDevice.Id.ToAddress());

                    // Hearing-aid advertisers are read out directly. Other devices are first
                    // connected and checked for a service whose Id is the fixed GUID also used by
                    // IsDeviceBonded.
                    if (isAdvertisingHearingAid)
                    {
                        await ReadDeviceInformation(device, FindHearingAidsToken);
                    }
                    else
                    {
                        // A failed connection removes the device from DevicesToReadOut, so a later
                        // advertisement can start another attempt.
                        bool connectionEstablished = await device.ConnectAsync(default, false);
                        if (!connectionEstablished)
                        {
                            DevicesToReadOut.Remove(discoveredDevice.Device);
                            return;
                        }

                        var foundBondingService =
                            device.Services.Any(service => service.Id.Equals(Guid.Parse("0a23ae62-c4c2-43d1-87b1-e8c83839a063")));
                        if (!foundBondingService)
                        {
                            Log.Message(
                                $"{discoveredDevice.Device.Name} Ignore - does not have bonding device.",
                                discoveredDevice.Device.ToString());
                            // BlackList is shared with the handler, so the add is done under the
                            // semaphore; the device is then dropped from DevicesToReadOut and
                            // disconnected.
                            await _deviceDiscoverySemaphoreSlim.WaitAsync();
                            BlackList.Add(discoveredDevice.Device);
                            _deviceDiscoverySemaphoreSlim.Release();
                            DevicesToReadOut.Remove(discoveredDevice.Device);
                            await device.DisconnectAsync(default);
                            return;
                        }

                        await ReadDeviceInformation(device, FindHearingAidsToken);
                    }
                }, FindHearingAidsToken);
            }
            catch (Exception ex)
            {
                // Failures in the checks are logged together with the device description when the
                // event carries one.
                Log.Exception(ex, null, LogChannels.Default, e?.Device?.ToString());
            }
            finally
            {
                _deviceDiscoverySemaphoreSlim.Release();
            }
        }

        private Action OnScanCancelled(TaskCompletionSource<bool> scanTcs)
        {
            // Callback registered on the scan token. It stops scanning on the thread pool and only
            // then completes scanTcs, which is what ScanAsync awaits, so ScanAsync returns after
            // the stop request finishes.
            return () =>
            {
                Task.Run(async () =>
                {
                    Log.Message("Stop Scanning for BLE Devices.", Header);

                    await _adapter.StopScanningForDevicesAsync();
                    scanTcs.TrySetResult(true);
                });
            };
        }

        private async Task ScanAsync(CancellationToken cancellationToken)
        {
            try
            {
                Log.Message("Start scanning for BLE devices.", Header);

                // When searching concurrently, the App are problematic. There were duplicated devices
                // Every loop, we set to 0
                DevicesToReadOut.Clear();
                // Clearing both sets gives devices that were rejected or deferred in a previous
                // scan a fresh evaluation.
                BlackList.Clear();
                WatchList.Clear();

                // The handler is subscribed before scanning starts so no early advertisement is
                // missed; the finally block unsubscribes it on every exit.
                _adapter.DeviceAdvertised += OnDeviceDiscovered;

                var scanTcs = new TaskCompletionSource<bool>();
                // If the token is already cancelled, Register runs the callback immediately, so
                // scanTcs still completes.
                var registration = cancellationToken.Register(OnScanCancelled(scanTcs));

                _adapter.ScanTimeout = ScanTimeout;

                // The start call is not awaited; its completion does not end ScanAsync, only
                // scanTcs completing does.
                _adapter.StartScanningForDevicesAsync(cancellationToken: cancellationToken).AsFireAndForget();
                await scanTcs.Task;

                await registration.DisposeAsync();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                // The exception is logged and rethrown to the caller after the finally block
                // removes the handler.
                throw;
            }
            finally
            {
                // stop receiving event handling of device discovery
                _adapter.DeviceAdvertised -= OnDeviceDiscovered;
            }
        }

        private void TrackAddressIssue(Guid id, string errorMessage)
        {
            Log.Error(errorMessage, id.ToString());
            // Each address issue is both logged as an error and reported to the tracking helper
            // under the device id.
            _trackHelper.TrackAddressError(id, errorMessage);
        }
    }
}
