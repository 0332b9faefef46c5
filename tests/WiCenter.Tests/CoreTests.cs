/*
 * Runs core types in this process without a service: MAC addresses, timestamps of the wireless
 * protocol, mapping of device-table entries to adapters, adapter and hardware managers,
 * certificates read from the registry, the legacy agent queue, and ordering of the auto-connect
 * list. xUnit builds a new CoreTests for each test, so the constructor and Dispose reset the
 * static replication endpoint to Unknown before and after every test. Tests that need server
 * behaviour switch to the Server endpoint themselves. Work that runs on other threads is polled
 * with Wait.For.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32;
using TalriTro.Certificates;
using TalriTro.Replication;
using TalriTro.WiCenter.Core;
using TalriTro.WiCenter.Core.Interfaces;
using TalriTro.WiCenterAPI;
using TalriTro.WiCenterSDK;
using TalriTro.WindowsAPI;
using Xunit;

namespace WiCenter.Tests
{
	public class CoreTests : IDisposable
	{
		public CoreTests()
		{
			// Sets the endpoint before every test. This lets
			// AdapterManagerIsInertOnAnUnknownEndpointAndWhenDisposed rely on Unknown without
			// setting it.
			ReplicationManager.RegisterEndPoint(ReplicationEndPoint.Unknown);
		}

		public void Dispose()
		{
			// Stops any replication a test started and resets the endpoint to Unknown, so no test
			// inherits the Server endpoint.
			ReplicationManager.StopReplication();
			ReplicationManager.RegisterEndPoint(ReplicationEndPoint.Unknown);
		}

		[Fact]
		public void MacAddressConvertsComparesAndCreates()
		{
			// Seven bytes are given, but the string shows only the first six. The number has
			// 0xFFFF in its top 16 bits, yet ToUInt64 gives 0x001143A62555. So only the low 48
			// bits count, and the two addresses compare equal.
			MacAddress fromBytes = new MacAddress(new byte[] { 0x00, 0x11, 0x43, 0xA6, 0x25, 0x55, 0x99 });
			MacAddress fromNumber = new MacAddress(0xFFFF001143A62555UL);

			Assert.Equal("00:11:43:A6:25:55", fromBytes.ToString());
			Assert.True(fromBytes == fromNumber);
			Assert.False(fromBytes != fromNumber);
			Assert.Equal(0x001143A62555UL, fromNumber.ToUInt64());
			Assert.True(new MacAddress(0x001143A62556UL) != fromBytes);
			// Five bytes are too few for an address and must throw ArgumentException.
			Assert.Throws<ArgumentException>(() => new MacAddress(new byte[5]));
			Assert.True(MacAddress.Empty.IsEmpty);
			// The all-ones 48-bit address is invalid. Fifty addresses from Create are checked to
			// never be invalid.
			Assert.True(new MacAddress(0xFFFFFFFFFFFFUL).IsInvalid);
			for (int i = 0; i < 50; i++)
				Assert.False(MacAddress.Create().IsInvalid);
		}

		[Fact]
		public void SetConnectionStateStampsTimesAndClearsSignal()
		{
			TestWirelessProtocol radio = new TestWirelessProtocol();
			radio.DeviceAddress = new MacAddress(0x001143A62555UL);
			// ToString gives the address until a Name is set, and the name after that.
			Assert.Equal("00:11:43:A6:25:55", radio.ToString());
			radio.Name = "Office";
			Assert.Equal("Office", radio.ToString());

			// Connectable stamps LastSeen.
			radio.SetConnectionState(WirelessProtocolConnectionState.Connectable);
			DateTime seen = radio.LastSeen;
			Assert.NotEqual(DateTime.MinValue, seen);

			// Connected stamps LastConnected and LastSeen with the same time.
			radio.SetConnectionState(WirelessProtocolConnectionState.Connected);
			DateTime connected = radio.LastConnected;
			Assert.True(connected >= seen);
			Assert.Equal(connected, radio.LastSeen);

			// The 20 ms pause makes any new stamp a later time. Setting Connected a second time
			// must keep LastConnected, so repeating a state does not stamp again.
			Thread.Sleep(20);
			radio.SetConnectionState(WirelessProtocolConnectionState.Connected);
			Assert.Equal(connected, radio.LastConnected);

			radio.Signal = SignalStrength.Good;
			radio.LastError = WirelessRadioErrorState.ConnectionError;
			// NotConnected resets Signal to NoSignal and LastError to None. It also stamps
			// LastConnected again, which is later than before because of the pause.
			radio.SetConnectionState(WirelessProtocolConnectionState.NotConnected);
			Assert.Equal(SignalStrength.NoSignal, radio.Signal);
			Assert.Equal(WirelessRadioErrorState.None, radio.LastError);
			Assert.True(radio.LastConnected > connected);
			Assert.Equal(WirelessProtocolConnectionState.NotConnected, radio.ConnectionState);
		}

		[Theory]
		[InlineData(HardwarePresent.Present, HardwareEnabled.Enabled, SystemDeviceType.PCI, AdapterAvailability.PresentEnabled, PhysicalAdapterType.Pci)]
		[InlineData(HardwarePresent.Present, HardwareEnabled.Disabled, SystemDeviceType.USB, AdapterAvailability.PresentDisabled, PhysicalAdapterType.Usb)]
		[InlineData(HardwarePresent.NotPresent, HardwareEnabled.Enabled, SystemDeviceType.CompactFlash, AdapterAvailability.NotPresent, PhysicalAdapterType.CompactFlash)]
		[InlineData(HardwarePresent.Present, HardwareEnabled.Enabled, SystemDeviceType.Unknown, AdapterAvailability.PresentEnabled, PhysicalAdapterType.Unknown)]
		public void SetAdapterPropertiesMapsTheDevice(HardwarePresent present, HardwareEnabled enabled, SystemDeviceType type, AdapterAvailability availability, PhysicalAdapterType adapterType)
		{
			SystemDevice device = TestAdapterManager.Device(@"\\?\pci#adapter");
			device.DeviceAvailibility = present;
			device.DeviceEnabled = enabled;
			device.DeviceType = type;
			Adapter adapter = new Adapter();

			adapter.SetAdapterProperties(device);

			Assert.Equal(availability, adapter.Availability);
			Assert.Equal(present == HardwarePresent.Present, adapter.IsPresent);
			Assert.Equal(adapterType, adapter.AdapterType);
			Assert.Equal(device.DevicePath, adapter.AdapterDevicePath);
			Assert.Equal(TestAdapterManager.DeviceInterface, adapter.DeviceInterface);
			// "Tests" is the manufacturer that TestAdapterManager.Device puts on its entry.
			Assert.Equal("Tests", adapter.Manufacturer);
			// A null device must throw ArgumentNullException.
			Assert.Throws<ArgumentNullException>(() => adapter.SetAdapterProperties(null));
		}

		[Fact]
		public void AdapterConnectsThroughItsFirstProtocol()
		{
			Adapter adapter = new Adapter();
			TestWirelessProtocol radio = new TestWirelessProtocol();
			// An adapter with no protocols returns Failed instead of throwing.
			Assert.Equal(ConnectionResult.Failed, adapter.Connect(radio));

			TestAdapterProtocol first = new TestAdapterProtocol();
			TestAdapterProtocol second = new TestAdapterProtocol();
			adapter.Protocols.Add(first);
			adapter.Protocols.Add(second);

			// Two protocols are added, and the connection must go only through the first one. The
			// second one records nothing.
			Assert.Equal(ConnectionResult.Success, adapter.Connect(radio));
			Assert.Equal(new WirelessProtocol[] { radio }, first.Connected);
			Assert.Empty(second.Connected);
			// A TestPlainWirelessProtocol must throw ArgumentException instead of returning
			// Failed.
			Assert.Throws<ArgumentException>(() => adapter.Connect(new TestPlainWirelessProtocol()));
		}

		[Fact]
		public void AdapterManagerOnTheServiceReachesEnabledProtocols()
		{
			ReplicationManager.RegisterEndPoint(ReplicationEndPoint.Server);
			// FindOrCreate, under the Server endpoint, gives the manager whose protocol calls are
			// checked. Of the two protocols, only the first has StartManagement called and is
			// marked present.
			TestAdapterManager manager = (TestAdapterManager)ReplicationManager.FindOrCreate(typeof(TestAdapterManager));
			TestAdapterProtocol enabled = new TestAdapterProtocol();
			TestAdapterProtocol disabled = new TestAdapterProtocol();
			enabled.StartManagement();
			enabled.IsPresent = true;
			manager.HandleAdapterProtocolCreation(enabled);
			manager.HandleAdapterProtocolCreation(disabled);
			Adapter adapter = new Adapter();
			adapter.Protocols.Add(enabled);
			adapter.Protocols.Add(disabled);
			manager.Adapters.Add(adapter);

			// Search and cancel must each reach only the enabled protocol, once. The protocol that
			// was never started sees no calls.
			Assert.Equal(WiCenterResultCode.Success, manager.InitiateRemoteDeviceSearch());
			Assert.Equal(1, enabled.Searches);
			Assert.Equal(0, disabled.Searches);
			Assert.True(enabled.IsDiscoveryInProgress);
			Assert.Equal(WiCenterResultCode.Success, manager.CancelRemoteDeviceSearch());
			Assert.Equal(1, enabled.Cancels);
			Assert.Equal(0, disabled.Cancels);

			// The protocol that was never started counts as Disabled. Only the present one is
			// counted and listed as present.
			Assert.Equal(new AdapterProtocol[] { disabled }, manager.GetAdapterProtocols(AdapterProtocolInitializationState.Disabled));
			Assert.Equal(1, manager.NumberOfPresentAdapterProtocols);
			Assert.Equal(new AdapterProtocol[] { enabled }, manager.PresentAdapterProtocols);

			// Each radio is created with a different authentication state. The manager must set
			// the protocol as the radio's parent and file each radio by its state. The Favorite
			// radio is not counted among the authenticated ones.
			TestWirelessProtocol authenticated = new TestWirelessProtocol();
			authenticated.SetAuthenticationState(WirelessRadioAuthentication.Authenticated);
			TestWirelessProtocol favorite = new TestWirelessProtocol();
			favorite.SetAuthenticationState(WirelessRadioAuthentication.Favorite);
			manager.HandleWirelessRadioCreation(authenticated, enabled);
			manager.HandleWirelessRadioCreation(favorite, enabled);
			Assert.Same(enabled, authenticated.ParentAdapterProtocol);
			Assert.Equal(1, manager.NumberOfAuthenticatedWirelessProtocols);
			Assert.Equal(new WirelessProtocol[] { favorite }, manager.GetWirelessProtocols(WirelessRadioAuthentication.Favorite));

			DiscoveryInitiatedArgs relayed = null;
			// The manager must raise its own event with the protocol that started discovery and a
			// completion time of 1000 ms.
			manager.DiscoveryInitiatedEvent += (sender, e) => relayed = e;
			enabled.RaiseDiscoveryInitiated();
			Assert.Same(enabled, relayed.Protocol);
			Assert.Equal(1000, relayed.TimeToComplete_ms);
		}

		[Fact]
		public void AdapterManagerIsInertOnAnUnknownEndpointAndWhenDisposed()
		{
			TestAdapterManager manager = new TestAdapterManager();
			TestAdapterProtocol protocol = new TestAdapterProtocol();
			protocol.StartManagement();
			manager.HandleAdapterProtocolCreation(protocol);

			// With the Unknown endpoint from the constructor, the search returns OperationFailed.
			Assert.Equal(WiCenterResultCode.OperationFailed, manager.InitiateRemoteDeviceSearch());
			// After the endpoint becomes Server, the disposed manager still returns
			// OperationFailed and has called no protocol. Dispose also empties its protocol list.
			ReplicationManager.RegisterEndPoint(ReplicationEndPoint.Server);
			manager.Dispose();
			Assert.Equal(WiCenterResultCode.OperationFailed, manager.InitiateRemoteDeviceSearch());
			Assert.Equal(0, protocol.Searches);
			Assert.Equal(0, manager.AdapterProtocols.Count);
		}

		[Fact]
		public void LocalManagerFindsManagersSearchesAndConnects()
		{
			ReplicationManager.RegisterEndPoint(ReplicationEndPoint.Server);
			HardwareManager hardware = new HardwareManager();
			TestAdapterManager manager = (TestAdapterManager)ReplicationManager.FindOrCreate(typeof(TestAdapterManager));
			TestAdapterProtocol protocol = new TestAdapterProtocol();
			protocol.StartManagement();
			manager.HandleAdapterProtocolCreation(protocol);
			hardware.AdapterManagers.Add(manager);

			// The manager must be found both by the IAutoConnectableManager interface and by its
			// own class. String matches no manager and gives null.
			Assert.Same(manager, hardware.GetAdapterManager(typeof(IAutoConnectableManager)));
			Assert.Same(manager, hardware.GetAdapterManager<TestAdapterManager>());
			Assert.Null(hardware.GetAdapterManager(typeof(IDisposable).Assembly.GetType("System.String")));

			// The search is polled because it reaches the protocol asynchronously. ConnectToDevice
			// is checked at once, so it is expected to finish before it returns.
			hardware.InitiateRemoteDeviceSearch();
			Assert.True(Wait.For(() => protocol.Searches == 1));

			TestWirelessProtocol radio = new TestWirelessProtocol();
			hardware.ConnectToDevice(radio);
			Assert.Equal(1, radio.Connects);
			// A null radio throws ArgumentNullException, and a TestPlainWirelessProtocol throws
			// ArgumentException.
			Assert.Throws<ArgumentNullException>(() => hardware.ConnectToDevice(null));
			Assert.Throws<ArgumentException>(() => hardware.ConnectToDevice(new TestPlainWirelessProtocol()));
		}

		[Fact]
		public void CertificateIsMissingWithoutValueAndInvalidWithOne()
		{
			const string path = "SOFTWARE\\TalriTro\\Certificates\\WiCenter";
			TestAdapterProtocol protocol = new TestAdapterProtocol();
			// Needs write access to HKEY_LOCAL_MACHINE. The false argument makes DeleteValue
			// ignore a value that is absent, so every run starts with no certificate.
			Registry.LocalMachine.CreateSubKey(path).DeleteValue("Certificate", false);
			try
			{
				CertificateManager.GetCertificate(protocol, CertificateRadioConstant.Wireless);
				Assert.Equal(LicenseState.Missing, protocol.License.State);

				// Four arbitrary bytes must be read as an Invalid license with no restrictions.
				// The finally block deletes the value again.
				Registry.LocalMachine.CreateSubKey(path).SetValue("Certificate", new byte[] { 1, 2, 3, 4 });
				CertificateManager.GetCertificate(protocol, CertificateRadioConstant.Wireless);
				Assert.Equal(LicenseState.Invalid, protocol.License.State);
				Assert.False(protocol.License.HasRestrictions);
			}
			finally
			{
				Registry.LocalMachine.CreateSubKey(path).DeleteValue("Certificate", false);
			}
		}

		[Theory]
		[InlineData(CertificateError.Expired, LicenseState.Expired, true)]
		[InlineData(CertificateError.Unknown, LicenseState.Missing, false)]
		[InlineData(CertificateError.InvalidCertificate, LicenseState.Invalid, false)]
		public void InitializeCertificateMapsTheResult(CertificateError result, LicenseState state, bool expired)
		{
			HardwareRestrictionsServer restrictions = new HardwareRestrictionsServer();
			AccessInfo_t accessInfo = new AccessInfo_t();
			accessInfo.RequestResult = result;

			CertificateManager.InitializeCertificate(restrictions, accessInfo);

			Assert.Equal(state, restrictions.State);
			Assert.Equal(expired, restrictions.IsExpired);
			Assert.Equal(result, restrictions.CertErrorCode);
		}

		class RecordingAgent : IWiCenterAgent
		{
			/// <summary>
			/// Static and locked because the legacy queue calls InitializeWiCenterAgent from
			/// another thread.
			/// </summary>
			public static readonly List<RecordingAgent> Initialized = new List<RecordingAgent>();
			public ulong DeviceIdentifier { get { return 0; } }
			public WiCenterAgentType WiCenterAgent { get { return WiCenterAgentType.Legacy; } }
			public bool WiCenterAgentPopulated { get { return false; } }
			public System.Drawing.Bitmap DeviceImage { get { return null; } }
			public bool DeviceImageFound { get { return false; } }
			public void InitializeWiCenterAgent() { lock (Initialized) Initialized.Add(this); }
		}

		class LegacyRequest : WiCenterAgentLegacyRequest
		{
			public LegacyRequest(IWiCenterAgent agent) : base(agent) { }
		}

		[Fact]
		public void LegacyRequestsAreDrainedInOrder()
		{
			RecordingAgent first = new RecordingAgent();
			RecordingAgent second = new RecordingAgent();
			// Adding a request before Start must throw. So must a second Start, and a Stop after
			// Stop.
			Assert.Throws<Exception>(() => WiCenterAgentLegacy.AddWiCenterAgentLegacyRequest(new LegacyRequest(first)));

			WiCenterAgentLegacy.Start();
			try
			{
				Assert.Throws<Exception>(() => WiCenterAgentLegacy.Start());
				// A request with a null agent must be taken without error and initialize nothing.
				// The count reaching 2 after first and second shows that it was skipped.
				WiCenterAgentLegacy.AddWiCenterAgentLegacyRequest(new LegacyRequest(null));
				WiCenterAgentLegacy.AddWiCenterAgentLegacyRequest(new LegacyRequest(first));
				WiCenterAgentLegacy.AddWiCenterAgentLegacyRequest(new LegacyRequest(second));
				Assert.True(Wait.For(() => RecordingAgent.Initialized.Count == 2));
				WiCenterAgentLegacy.AddWiCenterAgentLegacyRequest(new LegacyRequest(first));
				Assert.True(Wait.For(() => RecordingAgent.Initialized.Count == 3));
				// Requests must be drained in the order they were added, and the same agent can be
				// queued again.
				Assert.Equal(new[] { first, second, first }, RecordingAgent.Initialized);
			}
			finally
			{
				WiCenterAgentLegacy.Stop();
			}
			Assert.Throws<Exception>(() => WiCenterAgentLegacy.Stop());
		}

		[Fact]
		public void SwapRadiosAndReOrderAutoListGiveTheDocumentedOrders()
		{
			AutoConnectManagerServer autoConnect = new AutoConnectManagerServer();
			TestWirelessProtocol a = new TestWirelessProtocol("A", DeviceFamily.AccessPoint);
			TestWirelessProtocol b = new TestWirelessProtocol("B", DeviceFamily.AccessPoint);
			TestWirelessProtocol c = new TestWirelessProtocol("C", DeviceFamily.AccessPoint);
			TestWirelessProtocol d = new TestWirelessProtocol("D", DeviceFamily.AccessPoint);
			foreach (WirelessProtocol radio in new[] { a, b, c, d })
				autoConnect.AddRadio(radio);

			// From a, b, c, d, swapping d and b exchanges positions 1 and 3 and gives a, d, c, b.
			// Swapping a and b must then leave that order unchanged.
			autoConnect.SwapRadios(d, b);
			Assert.Equal(new WirelessProtocol[] { a, d, c, b }, autoConnect.RadioList.ToArray());
			autoConnect.SwapRadios(a, b);
			Assert.Equal(new WirelessProtocol[] { a, d, c, b }, autoConnect.RadioList.ToArray());

			autoConnect.RemoveRadio(d);
			autoConnect.RemoveRadio(b);
			// RemoveRadio and AddRadio give a, c, b: a radio added again goes to the end.
			autoConnect.AddRadio(b);
			Assert.Equal(new WirelessProtocol[] { a, c, b }, autoConnect.RadioList.ToArray());
			// The result b, c, a matches b and a filling the slots 0 and 2 that they held, in the
			// order given, while c stays in slot 1.
			autoConnect.ReOrderAutoList(new List<WirelessProtocol> { b, a });
			Assert.Equal(new WirelessProtocol[] { b, c, a }, autoConnect.RadioList.ToArray());

			// d is no longer in the list. The call runs on a task with a 15 s limit so that a hang
			// fails the test instead of stalling the run, and the order must stay b, c, a, with c
			// left in place too.
			System.Threading.Tasks.Task reorder = System.Threading.Tasks.Task.Run(() => autoConnect.ReOrderAutoList(new List<WirelessProtocol> { d, c }));
			Assert.True(reorder.Wait(15000), "ReOrderAutoList did not return for a radio that is not in the list");
			Assert.Equal(new WirelessProtocol[] { b, c, a }, autoConnect.RadioList.ToArray());
		}
	}
}
