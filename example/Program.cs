// The host app's part: puts simulated hearing aids in range of the Android stand-in, starts the
// library with Bluetooth.Init and uses the services that it registers.
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Android.Bluetooth;
using RENBEVIA.Foundation.Bluetooth.Abstractions;
using RENBEVIA.Foundation.Bluetooth.Adapter;
using RENBEVIA.Foundation.Bluetooth.Communication.ProgrammingService;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.Discovery;
using RENBEVIA.Foundation.Bluetooth.Droid;
using RENBEVIA.Foundation.Locator.Basic;
using RENBEVIA.Foundation.Shared.Abstractions.Models;

var radio = BluetoothAdapter.DefaultAdapter;
radio.DevicesInRange.Add(HearingAid("7a:10:00:00:00:01", "Left aid", 0, "QB-1001"));
radio.DevicesInRange.Add(HearingAid("7a:10:00:00:00:02", "Right aid", 1, "QB-1002"));
radio.Disable();

var locator = new BasicLocator();
Bluetooth.Init(locator, locator);
var adapter = locator.Resolve<IAdapter>();
Console.WriteLine($"Bluetooth on: {adapter.IsOn}");
locator.Resolve<IAdapterService>().EnableBluetooth();
Console.WriteLine($"Bluetooth on: {adapter.IsOn}");

var discovery = locator.Resolve<IDiscoveryService>();
var hearingAids = await discovery.FindHearingAidsAsync(new CancellationTokenSource(2000).Token);
foreach (var hearingAid in hearingAids.OrderBy(h => h.Side))
	Console.WriteLine($"Found {hearingAid}: {hearingAid.Platform} {hearingAid.Brand} {hearingAid.SerialNumber} {hearingAid.Side} {hearingAid.HiType}");

var device = hearingAids.First();
Console.WriteLine($"Bonded {device}: {await locator.Resolve<IBondingService>().BondAsync(device, CancellationToken.None)}");
Console.WriteLine($"Paired devices: {discovery.GetNumberOfSystemPairedDevices()}");

var controlChannel = locator.Resolve<IControlChannel>();
var response = await controlChannel.RequestConnectionParametersAsync(Side.Left, new HearingSystem(hearingAids.ToArray()), CancellationToken.None);
Console.WriteLine($"Connection parameters of the left aid: {response}");

// A hearing aid that advertises ASHA service data and the maker's data: brand Quabetix, platform
// D12, the side (0 left, 1 right), HiType RIC, streaming, and the serial number. Its control channel
// has version 1.0 and accepts a connection interval of at most 8.
static BluetoothDevice HearingAid(string address, string name, byte side, string serialNumber)
{
	var device = new BluetoothDevice(address, name);
	device.ServiceIds.Add(ControlChannel.ServiceId);
	device.Characteristics[ControlChannel.VersionCharacteristicId] = new byte[] { 1, 0 };
	device.Characteristics[ControlChannel.ControlCharacteristicId] = new byte[0];
	device.WriteReplies[ControlChannel.ControlCharacteristicId] = request =>
	{
		Console.WriteLine($"{name} receives {Convert.ToHexString(request)}");
		return new[] { request[1], (byte)(request[2] > 8 ? ControlChannelResponse.GAP_INCORRECT_AFC_PARAMETERS : ControlChannelResponse.Success) };
	};
	var makerData = new byte[] { 0x51, 0x0F, 12, side, 2, 1 }.Concat(Encoding.ASCII.GetBytes(serialNumber)).ToArray();
	device.Advertisements.Add(new byte[] { 3, 0x16, 0xF0, 0xFD, (byte)(makerData.Length + 1), 0xFF }.Concat(makerData).ToArray());
	return device;
}
