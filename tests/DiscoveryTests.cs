/*
 * Exercises the discovery service with several cases: scans that announce hearing aids through
 * HearingAidFound and read their fields from advertisement records, repeated packets that must not
 * create a device twice, filters that drop devices, searches among bonded devices for stored ids,
 * paired-device counts, and the advertising-data parser on its own. Packets are built from (type,
 * data) records in the length-type-data layout that AdvertisementRecord.Parse reads.
 * CountingDeviceFactory wraps the real DeviceFactory to count how many devices are made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using RENBEVIA.Foundation.Bluetooth.Abstractions.Exceptions;
using RENBEVIA.Foundation.Bluetooth.Adapter;
using RENBEVIA.Foundation.Bluetooth.Device;
using RENBEVIA.Foundation.Bluetooth.Discovery;
using RENBEVIA.Foundation.Bluetooth.Models;
using RENBEVIA.Foundation.Shared.Abstractions;
using RENBEVIA.Foundation.Shared.Abstractions.Models;
using RENBEVIA.Plugin.BLE.Abstractions;
using Xunit;

namespace Tests
{
	public class DiscoveryTests
	{
		private static readonly (int Type, byte[] Data) Asha = (0x16, new byte[] { 0xF0, 0xFD });

		/// <summary>
		/// Each record becomes a length byte that counts the type byte plus the data, then the
		/// type, then the data, and the records are joined in order. For Asha this gives 03 16 F0
		/// FD.
		/// </summary>
		private static byte[] Packet(params (int Type, byte[] Data)[] records)
		{
			return records.SelectMany(r => new[] { (byte)(r.Data.Length + 1), (byte)r.Type }.Concat(r.Data)).ToArray();
		}

		/// <summary>
		/// Builds a type 0xFF record: the company id with its low byte first, then 12, the side,
		/// the hi type, the flags, and the serial number's ASCII bytes. The default company 0x0F51
		/// gives 51 0F.
		/// </summary>
		private static (int, byte[]) Maker(int company = 0x0F51, byte side = 0, HiType hiType = HiType.Ric, byte flags = 1, string serialNumber = "SN1")
		{
			return (0xFF, new byte[] { (byte)company, (byte)(company >> 8), 12, side, (byte)hiType, flags }.Concat(Encoding.ASCII.GetBytes(serialNumber)).ToArray());
		}

		/// <summary>
		/// The name is set to the address, so tests can identify found devices by
		/// PluginDevice.Name; the packets are added to the device's advertisements in the order
		/// given.
		/// </summary>
		private static BluetoothDevice Advertising(string address, params byte[][] packets)
		{
			var device = World.InRange(address, address);
			device.Advertisements.AddRange(packets);
			return device;
		}

		[Fact]
		public async Task AScanFindsHearingAidsWithTheirAdvertisedFields()
		{
			var discovery = World.Init().Resolve<IDiscoveryService>();
			// The maker's data and ASHA come in two packets.
			Advertising("7a:00:00:00:00:01", Packet(Maker(serialNumber: "L-1")), Packet(Asha));
			// The right one refuses the first connection and is read out from a later advertisement.
			var right = Advertising("7a:00:00:00:00:02", Packet(Asha, Maker(0x0F53, 1, HiType.Bte, serialNumber: "R-2")));
			right.AcceptsConnection = false;
			// The discarded task only flips AcceptsConnection to true after about 300 ms.
			_ = Task.Delay(300).ContinueWith(t => right.AcceptsConnection = true);
			var cancellation = new CancellationTokenSource(5000);
			var announced = new List<IDevice>();
			// The handler locks the list so that concurrent raises cannot corrupt it. After the
			// second announcement, the token is set to cancel 300 ms later, which ends the scan.
			discovery.HearingAidFound += (sender, device) =>
			{
				lock (announced)
				{
					announced.Add(device);
					if (announced.Count == 2)
						cancellation.CancelAfter(300);
				}
			};

			// Ordering by side puts the left aid first, matching the expected arrays below.
			var found = (await discovery.FindHearingAidsAsync(cancellation.Token)).OrderBy(d => d.Side).ToList();

			// Every found device must have been announced and every announced device found,
			// compared in side order.
			Assert.Equal(found.OrderBy(d => d.Side), announced.OrderBy(d => d.Side));
			Assert.Equal(new[] { "L-1", "R-2" }, found.Select(d => d.SerialNumber));
			Assert.Equal(new[] { Side.Left, Side.Right }, found.Select(d => d.Side));
			// Company 0x0F51 is expected to map to Quabetix and 0x0F53 to Taltalin.
			Assert.Equal(new[] { Brand.Quabetix, Brand.Taltalin }, found.Select(d => d.Brand));
			Assert.Equal(new[] { HiType.Ric, HiType.Bte }, found.Select(d => d.HiType));
			Assert.All(found, d => Assert.Equal(Platform.D12, d.Platform));
		}

		[Fact]
		public async Task ADeviceAdvertisingManyPacketsAtOnceIsReadOutOnce()
		{
			var locator = World.Init();
			// Registering this factory after World.Init routes the scan's device creation through
			// CountingDeviceFactory.
			locator.RegisterSingleton<IDeviceFactory, CountingDeviceFactory>();
			// Created is static, so it is zeroed before this scan.
			CountingDeviceFactory.Created = 0;
			// One device sends fifty identical packets, and the service must create one device
			// from them, not one per packet.
			Advertising("7a:00:00:00:00:01", Enumerable.Repeat(Packet(Asha, Maker()), 50).ToArray());

			var found = await locator.Resolve<IDiscoveryService>().FindHearingAidsAsync(new CancellationTokenSource(500).Token);

			Assert.Single(found);
			Assert.Equal(1, CountingDeviceFactory.Created);
		}

		[Fact]
		public async Task AScanLeavesOutWhatTheFiltersReject()
		{
			var locator = World.Init();
			var bondingService = Guid.Parse("0a23ae62-c4c2-43d1-87b1-e8c83839a063");
			// This device differs from the kept defaults only in its address, and the tracked
			// "public static address" error checked at the end is expected from it.
			Advertising("20:3a:ef:00:00:01", Packet(Asha, Maker()));
			// Company 0x004C is reported as not from the three makers (see the parser test), so
			// this device is rejected.
			Advertising("7a:00:00:00:00:02", Packet(Asha, Maker(0x004C)));
			// Flags 0 makes DoesNotSupportStreaming true. It is rejected here but kept on the
			// bonded device 06, so this filter applies only to unbonded devices.
			Advertising("7a:00:00:00:00:03", Packet(Asha, Maker(flags: 0)));
			// HiType Cros is rejected.
			Advertising("7a:00:00:00:00:04", Packet(Asha, Maker(hiType: HiType.Cros)));
			// This device has only a type 0x01 record and no maker data; being bonded without the
			// bonding service id, it is left out and never connected, as asserted below.
			var bondedWithoutBondingService = Advertising("7a:00:00:00:00:05", Packet((0x01, new byte[] { 6 })));
			bondedWithoutBondingService.BondState = Bond.Bonded;
			// Kept: bonded, so streaming is not asked; bonded with the bonding service.
			Advertising("7a:00:00:00:00:06", Packet(Asha, Maker(flags: 0))).BondState = Bond.Bonded;
			// Same advertisement as device 05, but with the bonding service id, so it is kept.
			var bondedWithBondingService = Advertising("7a:00:00:00:00:07", Packet((0x01, new byte[] { 6 })));
			bondedWithBondingService.BondState = Bond.Bonded;
			bondedWithBondingService.ServiceIds.Add(bondingService);

			var found = await locator.Resolve<IDiscoveryService>().FindHearingAidsAsync(new CancellationTokenSource(1000).Token);

			// Names equal addresses (see Advertising), so only devices 06 and 07 may remain.
			Assert.Equal(new[] { "7a:00:00:00:00:06", "7a:00:00:00:00:07" }, found.Select(d => d.PluginDevice.Name).OrderBy(n => n));
			Assert.False(bondedWithoutBondingService.IsConnected);
			Assert.Contains(locator.TrackedErrors(), e => e.Contains("public static address"));
		}

		[Fact]
		public async Task StoredHearingAidsAreReadOutFromTheBondedDevicesUntilTheyConnect()
		{
			var discovery = World.Init().Resolve<IDiscoveryService>();
			var left = World.InRange("7a:00:00:00:00:01");
			var right = World.InRange("7a:00:00:00:00:02");
			var other = World.InRange("7a:00:00:00:00:03");
			World.InRange("7a:00:00:00:00:04");
			left.BondState = right.BondState = other.BondState = Bond.Bonded;
			// The right aid refuses connection until the first HearingAidFound is raised, so it
			// has to be read out on a later pass over the bonded devices.
			right.AcceptsConnection = false;
			// Settings.ToGuid turns an address into the Guid that found devices carry as Id.
			var stored = new Dictionary<Side, Guid>
			{
				[Side.Left] = RENBEVIA.Foundation.Bluetooth.Utils.Settings.ToGuid(left.Address),
				[Side.Right] = RENBEVIA.Foundation.Bluetooth.Utils.Settings.ToGuid(right.Address),
			};
			discovery.HearingAidFound += (sender, device) => right.AcceptsConnection = true;

			// Passing stored ids limits the result to those two devices; "other" and the unbonded
			// 04 are not returned.
			var found = await discovery.FindHearingAidsAsync(new CancellationTokenSource(2500).Token, stored);

			Assert.Equal(stored.OrderBy(s => s.Key), found.Select(d => KeyValuePair.Create(d.Side, d.Id)).OrderBy(s => s.Key));

			// An empty dictionary yields every bonded device, three here; the unbonded 04 is not
			// counted.
			var all = await discovery.FindHearingAidsAsync(new CancellationTokenSource(300).Token, new Dictionary<Side, Guid>());
			Assert.Equal(3, all.Count);
		}

		[Fact]
		public async Task PairedDevicesAreCountedAndASearchNeedsTheRadio()
		{
			var locator = World.Init();
			var discovery = locator.Resolve<IDiscoveryService>();
			World.InRange("7a:00:00:00:00:01").BondState = Bond.Bonded;
			World.InRange("7a:00:00:00:00:02");

			// Only the bonded device counts as paired, while the hearing-aid count is expected to
			// be -1 here.
			Assert.Equal(1, discovery.GetNumberOfSystemPairedDevices());
			Assert.Equal(-1, discovery.GetNumberOfSystemPairedHearingAids());
			// AddressConverter.ToAddress turns the Id of the single paired device back into its
			// address.
			Assert.Equal("7a:00:00:00:00:01", RENBEVIA.Foundation.Bluetooth.Converter.AddressConverter.ToAddress(discovery.GetPairedDevices(null).Single().Id));

			locator.Resolve<IAdapterService>().DisableBluetooth();
			// With the radio off, a search throws instead of returning.
			await Assert.ThrowsAsync<BluetoothDisabledException>(() => discovery.FindHearingAidsAsync(CancellationToken.None));
		}

		[Fact]
		public void TheParserReadsTheMakersFormat()
		{
			var parser = new AdvertisingDataParser();
			// Reversing the big-endian bytes puts them least significant first, the order used by
			// UUID records in Bluetooth advertisements.
			var mfi = AdvertisingDataParser.MfiUuid.ToByteArray(true).Reverse().ToArray();
			// The 0x07 record holds sixteen zero bytes before the MFi UUID, so the parser must
			// look past the first 16-byte entry to find it.
			var records = AdvertisementRecord.Parse(Packet(Maker(0x0F52, 1, HiType.Cros, 0, "S-9"), (0x07, new byte[16].Concat(mfi).ToArray())));

			// Company 0x0F52 is expected as Fenlanix; side byte 1 should give Right, and Cros with
			// flags 0 should give CrosSender and no streaming.
			Assert.Equal(ManufacturerInformation.FromQuabetixFenlanixAndTaltalin, parser.GetManufacturerInformation(records));
			Assert.Equal(Brand.Fenlanix, parser.GetBrand(records));
			Assert.Equal(Platform.D12, parser.GetPlatform(records));
			Assert.Equal(Side.Right, parser.GetSide(records));
			Assert.Equal(HiType.Cros, parser.GetHiType(records));
			Assert.Equal(CrosSenderType.CrosSender, parser.GetCrosSenderType(records));
			Assert.True(parser.DoesNotSupportStreaming(records));
			Assert.Equal("S-9", parser.GetSerialNumber(records));
			Assert.Equal(MfiUuidAvailability.IsAvailable, parser.GetMfiUuidAvailability(records));

			// A foreign company id gives NotFromQuabetixFenlanixAndTaltalin, streaming not ruled
			// out, and no MFi UUID. A packet with no maker record gives NotAvailable.
			var others = AdvertisementRecord.Parse(Packet(Maker(0x004C)));
			Assert.Equal(ManufacturerInformation.NotFromQuabetixFenlanixAndTaltalin, parser.GetManufacturerInformation(others));
			Assert.False(parser.DoesNotSupportStreaming(others));
			Assert.Equal(MfiUuidAvailability.IsNotAvailable, parser.GetMfiUuidAvailability(others));
			Assert.Equal(ManufacturerInformation.NotAvailable, parser.GetManufacturerInformation(AdvertisementRecord.Parse(Packet(Asha))));
		}
	}

	/// <summary>
	/// Counts each Create with Interlocked so that concurrent calls are all counted, then delegates
	/// to a real DeviceFactory built on the same IBluetoothLE.
	/// </summary>
	internal class CountingDeviceFactory : IDeviceFactory
	{
		public static int Created;

		private readonly DeviceFactory _deviceFactory;

		public CountingDeviceFactory(RENBEVIA.Plugin.BLE.Abstractions.Contracts.IBluetoothLE bluetoothLe)
		{
			_deviceFactory = new DeviceFactory(bluetoothLe);
		}

		public IDevice Create(RENBEVIA.Plugin.BLE.Abstractions.Contracts.IDevice pluginDevice)
		{
			Interlocked.Increment(ref Created);
			return _deviceFactory.Create(pluginDevice);
		}
	}
}
