/*
 * Runs WiCenterDaemon inside the test process with this test assembly as its radio extension. It
 * checks how the daemon starts and stops, follows device plug and unplug events and power events,
 * carries out auto-connect commands and keeps track of remote devices. Each test calls Start, then
 * reaches the extension's manager, adapters and protocols through the daemon's HardwareManager.
 * The daemon and the device layer are static and shared, so Dispose stops the daemon and removes
 * the second device after every test, and the assembly attribute in TestRadio.cs keeps tests from
 * running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Win32;
using TalriTro.Replication;
using TalriTro.WiCenter.Core;
using TalriTro.WiCenterSDK;
using TalriTro.WindowsAPI;
using Xunit;

namespace WiCenter.Tests
{
	/// <summary>WiCenterDaemon in this process, with the tests' radio extension and the device stand-in.</summary>
	public class DaemonTests : IDisposable
	{
		/// <summary>
		/// Path of a second adapter that several tests plug in; Dispose unplugs it so it does not
		/// carry into the next test.
		/// </summary>
		const string SecondPath = @"\\?\usb#vid_0001&pid_0002#test#{5b0f3a4c}";

		/// <summary>
		/// xUnit calls Dispose after each test, so every test starts with the daemon stopped and
		/// without the second device.
		/// </summary>
		public void Dispose()
		{
			if (WiCenterDaemon.Started)
				WiCenterDaemon.Stop();
			// Runs whether or not the test plugged this path.
			SetupApi.UnplugDevice(SecondPath);
		}

		/// <summary>
		/// Loads only this test assembly as a radio extension. The result tells whether this call
		/// did the start, so a second call while the daemon is running returns false.
		/// </summary>
		static bool Start()
		{
			return WiCenterDaemon.Start(new List<Assembly> { typeof(TestAdapterManager).Assembly }, NotifyHandleType.Service, IntPtr.Zero, "WiCenter.Tests");
		}

		/// <summary>
		/// Valid only while the daemon runs, because Stop sets HardwareManager to null.
		/// </summary>
		static TestAdapterManager Manager
		{
			get { return WiCenterDaemon.HardwareManager.GetAdapterManager<TestAdapterManager>(); }
		}

		/// <summary>
		/// Copies the adapter list to an array and returns the first adapter whose device path
		/// matches, cast to AdapterServer. Array.Find returns null when nothing matches, which the
		/// ManageAdapters test uses to show that a device was not adapted.
		/// </summary>
		static AdapterServer FindAdapter(string path)
		{
			return (AdapterServer)Array.Find(WiCenterDaemon.HardwareManager.Adapters.ToArray(), adapter => adapter.AdapterDevicePath == path);
		}

		/// <summary>
		/// Assumes the adapter at DevicePath exists and has at least one protocol; otherwise the
		/// lookup or the index throws.
		/// </summary>
		static TestAdapterProtocol FirstProtocol
		{
			get { return (TestAdapterProtocol)FindAdapter(TestAdapterManager.DevicePath).Protocols[0]; }
		}

		[Fact]
		public void StartMakesTheManagersAndAdaptsThePresentDevice()
		{
			// With nothing started, Stop reports false.
			Assert.False(WiCenterDaemon.Stop());
			// While this process is registered as a replication server, Start is expected to
			// refuse. Replication is stopped in finally so that later starts in this test are not
			// blocked.
			ReplicationManager.RegisterEndPoint(ReplicationEndPoint.Server);
			Assert.True(ReplicationManager.StartReplication());
			try
			{
				Assert.False(Start());
			}
			finally
			{
				ReplicationManager.StopReplication();
			}

			// The Region value written here is expected to reach the manager, and is checked below
			// as Japan. It is deleted in finally so it does not reach other tests.
			RegistryKey service = Registry.LocalMachine.CreateSubKey(@"Software\TalriTro\WiCenterService");
			service.SetValue("Region", (int)RegionIdentifier.Japan);
			try
			{
				Assert.True(Start());
			}
			finally
			{
				service.DeleteValue("Region", false);
			}

			Assert.True(WiCenterDaemon.Started);
			// Three radio assemblies are expected even though Start passes one.
			Assert.Equal(3, WiCenterDaemon.RadioAssemblies.Count);
			Assert.NotNull(WiCenterDaemon.RemoteDeviceManager);
			Assert.NotNull(WiCenterDaemon.NetworkAutoConnectManager);
			TestAdapterManager manager = Manager;
			Assert.Equal(RegionIdentifier.Japan, manager.Region);
			Assert.Equal(1, WiCenterDaemon.NetworkAutoConnectManager.NumberOfRegisteredInterfaces);
			// AddRadio is assigned only in InitializeDelegates, so a non-null value shows the
			// auto-connect side registered its callbacks with the manager.
			Assert.NotNull(manager.AddRadio);
			Assert.Equal(AdapterManagerState.Started, manager.ManagerState);

			// The device at DevicePath must be adapted as present and enabled, be owned by this
			// manager, and have exactly one enabled protocol that appears in both the global and
			// the manager's protocol lists.
			AdapterServer adapter = FindAdapter(TestAdapterManager.DevicePath);
			Assert.Equal(AdapterAvailability.PresentEnabled, adapter.Availability);
			Assert.Same(manager, adapter.ParentManager);
			Assert.Contains(adapter, manager.Adapters);
			AdapterProtocol protocol = Assert.Single(adapter.Protocols);
			Assert.Contains(protocol, WiCenterDaemon.HardwareManager.AdapterProtocols);
			Assert.Contains(protocol, manager.AdapterProtocols);
			Assert.Same(adapter, protocol.ParentAdapter);
			Assert.Equal(AdapterProtocolInitializationState.Enabled, protocol.InitializationState);

			// A second Start while running returns false. Stop then returns true and sets all
			// three managers the daemon exposes to null.
			Assert.False(Start());
			Assert.True(WiCenterDaemon.Stop());
			Assert.False(WiCenterDaemon.Started);
			Assert.Null(WiCenterDaemon.HardwareManager);
			Assert.Null(WiCenterDaemon.RemoteDeviceManager);
			Assert.Null(WiCenterDaemon.NetworkAutoConnectManager);
		}

		[Fact]
		public void HardwareEventsFollowTheDevice()
		{
			Assert.True(Start());
			// Taken before plugging so the end of the test can check that only the second device
			// added an adapter.
			int adapters = WiCenterDaemon.HardwareManager.Adapters.Count;
			// The adapter is expected to exist as soon as PlugDevice returns, with one enabled
			// protocol.
			SetupApi.PlugDevice(TestAdapterManager.Device(SecondPath));
			AdapterServer adapter = FindAdapter(SecondPath);
			TestAdapterProtocol protocol = (TestAdapterProtocol)Assert.Single(adapter.Protocols);
			Assert.Equal(AdapterProtocolInitializationState.Enabled, protocol.InitializationState);
			// A connected access point radio under the second device's protocol, so that
			// unplugging can be seen to drop its connection.
			TestWirelessProtocol radio = new TestWirelessProtocol("AP", DeviceFamily.AccessPoint);
			radio.SetConnectionState(WirelessProtocolConnectionState.Connected);
			Manager.HandleWirelessRadioCreation(radio, protocol);

			// After the unplug, the adapter and protocol objects are kept but marked not present.
			// The protocol is disabled and the radio is set to NotConnected.
			SetupApi.UnplugDevice(SecondPath);
			Assert.Equal(AdapterAvailability.NotPresent, adapter.Availability);
			Assert.False(adapter.IsPresent);
			Assert.Equal(AdapterAvailability.NotPresent, protocol.Availability);
			Assert.False(protocol.IsPresent);
			Assert.Equal(AdapterProtocolInitializationState.Disabled, protocol.InitializationState);
			Assert.Equal(WirelessProtocolConnectionState.NotConnected, radio.ConnectionState);

			// A failed query-remove for the same path brings the adapter back to present and
			// enabled, and re-enables its protocol.
			HardwareWatcher.RaiseDeviceEvent(TestAdapterManager.DeviceInterface, SecondPath, NotifyDeviceEvent.DeviceQueryRemoveFailed);
			Assert.Equal(AdapterAvailability.PresentEnabled, adapter.Availability);
			Assert.True(protocol.IsPresent);
			Assert.Equal(AdapterProtocolInitializationState.Enabled, protocol.InitializationState);

			// A remove-complete for a path that no adapter has must change nothing. The count
			// stays at the earlier count plus one, and both devices stay enabled.
			HardwareWatcher.RaiseDeviceEvent(TestAdapterManager.DeviceInterface, @"\\?\usb#unknown", NotifyDeviceEvent.DeviceRemoveComplete);
			Assert.Equal(adapters + 1, WiCenterDaemon.HardwareManager.Adapters.Count);
			Assert.Equal(AdapterAvailability.PresentEnabled, adapter.Availability);
			Assert.Equal(AdapterProtocolInitializationState.Enabled, FirstProtocol.InitializationState);
		}

		[Fact]
		public void PowerEventsSuspendAndResume()
		{
			Assert.True(Start());
			TestAdapterProtocol protocol = FirstProtocol;
			AutoConnectManagerServer autoConnect = WiCenterDaemon.NetworkAutoConnectManager;
			try
			{
				// Suspend disables the protocol and pauses auto-connect indefinitely. After
				// suspend and standby together, the protocol has been stopped exactly once.
				HardwareWatcher.RaisePowerEvent(PowerEvents.PBT_APMSUSPEND);
				Assert.Equal(AdapterProtocolInitializationState.Disabled, protocol.InitializationState);
				Assert.Equal(AutoConnectManagerState.PausedIndefinately, autoConnect.State);
				HardwareWatcher.RaisePowerEvent(PowerEvents.PBT_APMSTANDBY);
				Assert.Equal(1, protocol.Stops);
			}
			finally
			{
				// Resume runs in finally, so a failed assertion still leaves the shared daemon
				// running for Dispose.
				HardwareWatcher.RaisePowerEvent(PowerEvents.PBT_APMRESUMEAUTOMATIC);
			}
			Assert.Equal(AdapterProtocolInitializationState.Enabled, protocol.InitializationState);
			Assert.Equal(AutoConnectManagerState.Active, autoConnect.State);
		}

		[Fact]
		public void AutoConnectConnectsRadiosAndFollowsItsCommands()
		{
			Assert.True(Start());
			TestAdapterManager manager = Manager;
			TestAdapterProtocol protocol = FirstProtocol;
			AutoConnectManagerServer autoConnect = WiCenterDaemon.NetworkAutoConnectManager;
			// AddRadio throws a plain Exception for a radio without IConnectable and for an
			// audio-family radio.
			TestPlainWirelessProtocol plain = new TestPlainWirelessProtocol();
			plain.FamilyType = DeviceFamily.AccessPoint;
			Assert.Throws<Exception>(() => autoConnect.AddRadio(plain));
			Assert.Throws<Exception>(() => autoConnect.AddRadio(new TestWirelessProtocol("Headset", DeviceFamily.Audio)));

			// Disabling auto-connect moves it to NotStarted, and enabling it returns it to Active.
			autoConnect.DisableAutoConnect();
			Assert.False(autoConnect.Enabled);
			Assert.Equal(AutoConnectManagerState.NotStarted, autoConnect.State);
			autoConnect.EnableAutoConnect();
			Assert.True(autoConnect.Enabled);
			Assert.Equal(AutoConnectManagerState.Active, autoConnect.State);

			TestWirelessProtocol radio = new TestWirelessProtocol("AP", DeviceFamily.AccessPoint);
			// The radio is made connectable and added twice through the manager's delegate, but
			// the list holds it once. Connecting happens in the background, so Wait.For polls for
			// up to ten seconds before the protocol's Connected list is checked.
			manager.HandleWirelessRadioCreation(radio, protocol);
			radio.SetConnectionState(WirelessProtocolConnectionState.Connectable);
			manager.AddRadio(radio);
			manager.AddRadio(radio);
			Assert.Single(autoConnect.RadioList);
			Assert.True(Wait.For(() => radio.ConnectionState == WirelessProtocolConnectionState.Connected));
			Assert.Contains(radio, protocol.Connected);

			// Pause and Resume switch the state between PausedIndefinately and Active.
			autoConnect.PauseIndefinately();
			Assert.Equal(AutoConnectManagerState.PausedIndefinately, autoConnect.State);
			autoConnect.Resume();
			Assert.Equal(AutoConnectManagerState.Active, autoConnect.State);

			// SwapRadios puts second ahead of radio. Removing radio through the manager's delegate
			// then leaves only second.
			TestWirelessProtocol second = new TestWirelessProtocol("AP2", DeviceFamily.AccessPoint);
			autoConnect.AddRadio(second);
			autoConnect.SwapRadios(second, radio);
			Assert.Equal(new WirelessProtocol[] { second, radio }, autoConnect.RadioList.ToArray());
			manager.RemoveRadio(radio);
			Assert.Equal(new WirelessProtocol[] { second }, autoConnect.RadioList.ToArray());
		}

		[Fact]
		public void RemoteDeviceManagerFollowsTheManagersAndDeletes()
		{
			Assert.True(Start());
			TestAdapterManager manager = Manager;
			RemoteDeviceManager devices = WiCenterDaemon.RemoteDeviceManager;
			TestWirelessProtocol radio = new TestWirelessProtocol("Phone", DeviceFamily.Computers);
			// The remote device manager follows the extension manager's radio list when radios are
			// added and removed. The radio is created again for the steps below.
			manager.HandleWirelessRadioCreation(radio, FirstProtocol);
			Assert.Contains(radio, devices.WirelessProtocols);
			manager.WirelessProtocols.Remove(radio);
			Assert.DoesNotContain(radio, devices.WirelessProtocols);
			manager.HandleWirelessRadioCreation(radio, FirstProtocol);

			// One device groups two radios of the same name, both authenticated and connected.
			// Each filter below must return that one device or nothing.
			WirelessDevice device = new WirelessDevice();
			device.WirelessProtocols.Add(radio);
			TestWirelessProtocol sameDevice = new TestWirelessProtocol("Phone", DeviceFamily.Computers);
			device.WirelessProtocols.Add(sameDevice);
			devices.WirelessDevices.Add(device);
			foreach (TestWirelessProtocol protocol in new[] { radio, sameDevice })
			{
				protocol.SetAuthenticationState(WirelessRadioAuthentication.Authenticated);
				protocol.SetConnectionState(WirelessProtocolConnectionState.Connected);
			}
			Assert.Single(devices.GetDevices<WirelessDevice>());
			Assert.Single(devices.GetDevices<WirelessDevice>("Phone"));
			Assert.Empty(devices.GetDevices<WirelessDevice>("Printer"));
			Assert.Single(devices.GetDevices<WirelessDevice>(WirelessProtocolConnectionState.Connected));
			Assert.Empty(devices.GetDevices<WirelessDevice>(WirelessProtocolConnectionState.Connectable));
			Assert.Single(devices.GetDevices<WirelessDevice>(WirelessRadioAuthentication.Authenticated));
			Assert.Empty(devices.GetDevices<WirelessDevice>(WirelessRadioAuthentication.Favorite));
			Assert.Single(devices.GetDevices<WirelessDevice>(DeviceFamily.Computers));
			Assert.Empty(devices.GetDevices<WirelessDevice>(DeviceFamily.AccessPoint));

			// This radio has MarkedForDeleteion set. DeleteDevice is expected to unauthenticate it
			// but neither destroy it nor drop it from the list.
			TestWirelessProtocol kept = new TestWirelessProtocol("Kept", DeviceFamily.Computers);
			kept.SetAuthenticationState(WirelessRadioAuthentication.Authenticated);
			kept.MarkedForDeleteion = true;
			manager.HandleWirelessRadioCreation(kept, FirstProtocol);

			// Deleting radio unauthenticates and destroys it, removes it from both radio lists,
			// and removes it from its device, which leaves sameDevice.
			devices.DeleteDevice(radio);
			Assert.Equal(WirelessRadioAuthentication.Unauthenticated, radio.AuthenticationState);
			Assert.True(radio.Destroyed);
			Assert.DoesNotContain(radio, devices.WirelessProtocols);
			Assert.DoesNotContain(radio, manager.WirelessProtocols);
			Assert.Equal(new WirelessProtocol[] { sameDevice }, device.WirelessProtocols.ToArray());

			devices.DeleteDevice(kept);
			Assert.Equal(WirelessRadioAuthentication.Unauthenticated, kept.AuthenticationState);
			Assert.False(kept.Destroyed);
			Assert.Contains(kept, devices.WirelessProtocols);

			// CreateNewDevice must return an instance of the requested type and list it.
			WirelessProtocol created = devices.CreateNewDevice(typeof(TestWirelessProtocol));
			Assert.IsType<TestWirelessProtocol>(created);
			Assert.Contains(created, devices.WirelessProtocols);
		}

		[Fact]
		public void ManageAdaptersStopsAndRestartsTheManager()
		{
			Assert.True(Start());
			TestAdapterManager manager = Manager;
			// With ManageAdapters off, the manager stops, its existing protocol is disabled, and a
			// device plugged on either supported interface is not adapted.
			manager.ManageAdapters = false;
			Assert.Equal(AdapterManagerState.Stopped, manager.ManagerState);
			Assert.Equal(AdapterProtocolInitializationState.Disabled, FirstProtocol.InitializationState);
			Assert.False(manager.IsInitialized);
			SetupApi.PlugDevice(TestAdapterManager.Device(SecondPath));
			Assert.Null(FindAdapter(SecondPath));
			// Same path, but under the manager's other supported interface.
			SystemDevice ofSecondInterface = TestAdapterManager.Device(SecondPath);
			ofSecondInterface.DeviceInterfaceGuid = TestAdapterManager.SecondInterface;
			SetupApi.PlugDevice(ofSecondInterface);
			Assert.Null(FindAdapter(SecondPath));

			// Turning ManageAdapters back on restarts the manager, re-enables the protocol and
			// adapts the device that arrived while it was stopped.
			manager.ManageAdapters = true;
			Assert.Equal(AdapterManagerState.Started, manager.ManagerState);
			Assert.Equal(AdapterProtocolInitializationState.Enabled, FirstProtocol.InitializationState);
			Assert.True(manager.IsInitialized);
			Assert.NotNull(FindAdapter(SecondPath));
		}

		[Fact]
		public void AdapterServerChangesTheDeviceState()
		{
			Assert.True(Start());
			AdapterServer adapter = FindAdapter(TestAdapterManager.DevicePath);

			// Disabling and enabling through the adapter changes the enabled state the device
			// layer reports for the path. An AdapterServer with no device returns OperationFailed.
			Assert.Equal(WiCenterResultCode.Success, adapter.DisableHardware());
			Assert.Equal(HardwareEnabled.Disabled, SetupApi.GetSystemDevice(TestAdapterManager.DeviceInterface, TestAdapterManager.DevicePath, HardwarePresent.PresentOnly).DeviceEnabled);
			Assert.Equal(WiCenterResultCode.Success, adapter.EnableHardware());
			Assert.Equal(HardwareEnabled.Enabled, SetupApi.GetSystemDevice(TestAdapterManager.DeviceInterface, TestAdapterManager.DevicePath, HardwarePresent.PresentOnly).DeviceEnabled);
			Assert.Equal(WiCenterResultCode.OperationFailed, new AdapterServer().EnableHardware());
		}

		[Fact]
		public void DisabledAutoConnectStaysDisabledAfterARestart()
		{
			Assert.True(Start());
			// The disabled setting must survive Stop and the next Start. The finally block
			// re-enables it so it does not carry into other tests.
			WiCenterDaemon.NetworkAutoConnectManager.DisableAutoConnect();
			Assert.True(WiCenterDaemon.Stop());
			Assert.True(Start());
			try
			{
				Assert.False(WiCenterDaemon.NetworkAutoConnectManager.Enabled);
				Assert.Equal(AutoConnectManagerState.NotStarted, WiCenterDaemon.NetworkAutoConnectManager.State);
			}
			finally
			{
				WiCenterDaemon.NetworkAutoConnectManager.EnableAutoConnect();
			}
		}
	}
}
