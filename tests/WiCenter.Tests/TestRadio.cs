/*
 * Provides the radio extension that the daemon loads in the tests. It holds a manager for two
 * device interfaces, an adapter protocol that connects radios at once and records them, and remote
 * radio types with and without IConnectable. When the replication end point is the client, the
 * overrides call the base class; otherwise they set states directly and report success. Tests run
 * one at a time, as the shared static daemon requires, and Wait polls a condition for work the
 * daemon finishes in the background.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalriTro.Replication;
using TalriTro.WiCenter.Core;
using TalriTro.WiCenter.Core.Interfaces;
using TalriTro.WindowsAPI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WiCenter.Tests
{
	/// <summary>
	/// The tests' radio extension (the caller's part): a manager of two device interfaces that plugs
	/// one device of it into the device stand-in when the service makes it.
	/// </summary>
	public class TestAdapterManager : AdapterManager, IAutoConnectableManager
	{
		/// <summary>
		/// The manager reports both GUIDs as supported, and new devices are plugged on the first
		/// one.
		/// </summary>
		public static readonly Guid DeviceInterface = new Guid("5B0F3A4C-7D21-4C6B-9E59-1F2A3B4C5D6E");
		public static readonly Guid SecondInterface = new Guid("5B0F3A4C-7D21-4C6B-9E59-1F2A3B4C5D6F");
		public const string DevicePath = @"\\?\usb#vid_0001&pid_0001#test#{5b0f3a4c}";

		/// <summary>
		/// Set only by InitializeDelegates; tests call these to add radios to, or remove them from,
		/// the auto-connect list.
		/// </summary>
		public AutoConnectAddRadio AddRadio;
		public AutoConnectRemoveRadio RemoveRadio;

		public TestAdapterManager()
		{
		}

		public TestAdapterManager(bool managed)
		{
			// Plugs the device at DevicePath only when this lookup returns null, so building the
			// manager again does not plug it twice.
			if (SetupApi.GetSystemDevice(DeviceInterface, DevicePath, HardwarePresent.NotPresent) == null)
				SetupApi.PlugDevice(Device(DevicePath));
		}

		/// <summary>
		/// Builds an enabled USB device on the first interface. The instance id comes from the path
		/// length, so the 41-character DevicePath gives USB\TEST\41.
		/// </summary>
		public static SystemDevice Device(string path)
		{
			return new SystemDevice { DeviceInterfaceGuid = DeviceInterface, DevicePath = path, DeviceInstanceId = "USB\\TEST\\" + path.Length, DeviceDescription = "Test radio", Manufacturer = "Tests", DeviceType = SystemDeviceType.USB, DeviceEnabled = HardwareEnabled.Enabled };
		}

		public override Guid[] GetSupportedDevices()
		{
			return new Guid[] { DeviceInterface, SecondInterface };
		}

		public override bool HandleAdapterCreation(Adapter adapter, ref List<AdapterProtocol> protocols)
		{
			// An adapter that already carries protocols gets them back unchanged, and no new
			// protocol is made.
			if (adapter.Protocols.Count > 0)
			{
				protocols.AddRange(adapter.Protocols);
				return true;
			}

			TestAdapterProtocol protocol = new TestAdapterProtocol();
			protocol.SystemName = adapter.AdapterDevicePath;
			// The address is a fixed base plus the number of adapters already listed, so with one
			// adapter listed it is base plus one.
			protocol.DeviceAddress = new MacAddress(0x001143A62555UL + (ulong)Adapters.Count);
			protocols.Add(protocol);
			// Management starts only for a present, enabled adapter; the protocol otherwise stays
			// as constructed.
			if (adapter.Availability == AdapterAvailability.PresentEnabled)
				protocol.StartManagement();
			return true;
		}

		public override WiCenterResultCode StartManagement()
		{
			if (ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Client)
				return base.StartManagement();
			// On the server, starting only calls HandleStartManagement and reports success.
			HandleStartManagement();
			return WiCenterResultCode.Success;
		}

		public override WiCenterResultCode StopManagement()
		{
			if (ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Client)
				return base.StopManagement();
			// Stops the adapters' management before marking the manager Stopped. The
			// ManageAdapters test expects this to disable existing protocols.
			StopAdaptersManagement();
			ManagerState = AdapterManagerState.Stopped;
			return WiCenterResultCode.Success;
		}

		public void InitializeDelegates(AutoConnectAddRadio addRadioDelegate, AutoConnectRemoveRadio removeRadioDelegate)
		{
			AddRadio = addRadioDelegate;
			RemoveRadio = removeRadioDelegate;
		}
	}

	/// <summary>The extension's adapter protocol: discoverable, connectable and auto-connectable.</summary>
	public class TestAdapterProtocol : AdapterProtocol, IDiscoverable, IConnectable, IAutoConnectableProtocol
	{
		/// <summary>
		/// Tests read these counters. Stops is raised with Interlocked.Increment, while Searches
		/// and Cancels use a plain increment.
		/// </summary>
		public int Searches;
		public int Cancels;
		public int Stops;
		/// <summary>
		/// Radios passed to Connect. Writes lock the list itself.
		/// </summary>
		public readonly List<WirelessProtocol> Connected = new List<WirelessProtocol>();

		private bool Client
		{
			get { return ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Client; }
		}

		public override WiCenterResultCode StartManagement()
		{
			if (Client)
				return base.StartManagement();
			InitializationState = AdapterProtocolInitializationState.Enabled;
			return WiCenterResultCode.Success;
		}

		public override WiCenterResultCode StopManagement()
		{
			if (Client)
				return base.StopManagement();
			Interlocked.Increment(ref Stops);
			SetInitializationStateDisabled();
			return WiCenterResultCode.Success;
		}

		public override ConnectionResult Connect(WirelessProtocol wirelessProtocol)
		{
			if (Client)
				return base.Connect(wirelessProtocol);
			// The radio is recorded and marked connected before Connect returns, so a test that
			// waits on the radio's state then finds it in this list.
			lock (Connected)
				Connected.Add(wirelessProtocol);
			wirelessProtocol.SetConnectionState(WirelessProtocolConnectionState.Connected);
			return ConnectionResult.Success;
		}

		public override WiCenterResultCode Disconnect(WirelessProtocol wirelessProtocol)
		{
			if (Client)
				return base.Disconnect(wirelessProtocol);
			wirelessProtocol.SetConnectionState(WirelessProtocolConnectionState.NotConnected);
			return WiCenterResultCode.Success;
		}

		/// <summary>Finds one access point the first time, as a search of the hardware would.</summary>
		public WiCenterResultCode InitiateRemoteDeviceSearch()
		{
			Searches++;
			SetActivityState(AdapterProtocolActivityState.DiscoveryInProgress);
			// A Found access point is created only when the parent manager has no radios at all,
			// so repeated searches add at most one. With no parent manager, nothing is created.
			if (ParentManager != null && ParentManager.WirelessProtocols.Count == 0)
				ParentManager.HandleWirelessRadioCreation(new TestWirelessProtocol("Found", DeviceFamily.AccessPoint), this);
			return WiCenterResultCode.Success;
		}

		public WiCenterResultCode CancelRemoteDeviceSearch()
		{
			Cancels++;
			RemoveActivityState(AdapterProtocolActivityState.DiscoveryInProgress);
			return WiCenterResultCode.Success;
		}

		public TimeSpan DiscoveryTime
		{
			get { return TimeSpan.FromSeconds(10); }
		}

		/// <summary>What the extension does when its hardware reports a discovery.</summary>
		public void ReportDiscovery(bool started)
		{
			// true sends the initiated event with DiscoveryTime of ten seconds; false sends the
			// completed event.
			if (started)
				SendDiscoveryInitiatedEvent(DiscoveryTime);
			else
				SendDiscoveryCompletedEvent();
		}

		/// <summary>Raises the discovery event itself, as a protocol on the service would.</summary>
		public void RaiseDiscoveryInitiated()
		{
			RaiseEvent(Events.DiscoveryInitiatedEvent, new DiscoveryInitiatedArgs(1000, this));
		}

		/// <summary>
		/// The explicit IConnectable members do nothing and succeed. They are separate from the
		/// Connect override that takes a radio.
		/// </summary>
		ConnectionResult IConnectable.Connect() { return ConnectionResult.Success; }
		ConnectionResult IConnectable.CancelConnect() { return ConnectionResult.Success; }
		ConnectionResult IConnectable.RepairConnection() { return ConnectionResult.Success; }
		ConnectionResult IConnectable.Connect(Adapter adapter) { return ConnectionResult.Success; }
		ConnectionResult IConnectable.Connect(RemoteDeviceTask task) { return ConnectionResult.Success; }
		ConnectionResult IConnectable.Connect(Adapter adapter, RemoteDeviceTask task) { return ConnectionResult.Success; }

		/// <summary>
		/// Fixed auto-connect answers: always eligible and willing, low cost and fast, with
		/// TestWirelessProtocol as the radio type.
		/// </summary>
		public bool AutoConnectionPossible { get { return true; } }
		public bool ParticipateInAutoConnect { get { return true; } }
		public AutoConnectCostRating Cost { get { return AutoConnectCostRating.Low; } }
		public AutoConnectSpeedRating Speed { get { return AutoConnectSpeedRating.Fast; } }
		public Type WirelessProtocolType { get { return typeof(TestWirelessProtocol); } }
	}

	/// <summary>The extension's connectable remote radio.</summary>
	public class TestWirelessProtocol : WirelessProtocol, IConnectable
	{
		/// <summary>
		/// Counts calls to the parameterless Connect only.
		/// </summary>
		public int Connects;

		public TestWirelessProtocol()
		{
		}

		public TestWirelessProtocol(string name, DeviceFamily family)
		{
			Name = name;
			FamilyType = family;
		}

		public override void UnAuthenticate()
		{
			// On the server this only resets the state, which the DeleteDevice checks read as
			// Unauthenticated.
			if (ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Client)
				base.UnAuthenticate();
			else
				AuthenticationState = WirelessRadioAuthentication.Unauthenticated;
		}

		public ConnectionResult Connect() { Connects++; return ConnectionResult.Success; }
		public ConnectionResult CancelConnect() { return ConnectionResult.Success; }
		public ConnectionResult RepairConnection() { return ConnectionResult.Success; }
		public ConnectionResult Connect(Adapter adapter) { return ConnectionResult.Success; }
		public ConnectionResult Connect(RemoteDeviceTask task) { return ConnectionResult.Success; }
		public ConnectionResult Connect(Adapter adapter, RemoteDeviceTask task) { return ConnectionResult.Success; }
	}

	/// <summary>A remote radio that cannot connect.</summary>
	public class TestPlainWirelessProtocol : WirelessProtocol
	{
	}

	static class Wait
	{
		/// <summary>
		/// Checks the condition, then sleeps 20 ms between checks until it holds or the deadline
		/// passes, so the 10000 ms default allows roughly 500 checks. It returns true at once if
		/// the condition already holds and false on timeout.
		/// </summary>
		public static bool For(Func<bool> condition, int milliseconds = 10000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Thread.Sleep(20);
			}
			return true;
		}
	}
}
