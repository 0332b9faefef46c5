/*
 * Runs WiCenterService.exe under mono as a separate process and tests the client API against it.
 * xUnit builds one ServiceProcess for the whole ClientTests class and disposes it after the last
 * test. Each test registers the client through the static WiCenterAPI, then checks that managers,
 * adapters, calls and events cross between client and service. Because that registration is static
 * state shared by all tests, ClientTests.Dispose undoes it after every test.
 * ClientWithoutServiceTests checks registration when no service answers, and checks the list of
 * client radio extensions.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using TalriTro.Replication;
using TalriTro.WiCenter.Core;
using TalriTro.WiCenterAPI;
using Xunit;

namespace WiCenter.Tests
{
	/// <summary>WiCenterService as its own process, with the tests' radio extension.</summary>
	public sealed class ServiceProcess : IDisposable
	{
		private readonly Process _process;

		public ServiceProcess()
		{
			// CodeBase is a file URI; LocalPath turns it into a path, and the service executable
			// is looked for beside the test assembly.
			string directory = Path.GetDirectoryName(new Uri(typeof(ServiceProcess).Assembly.CodeBase).LocalPath);
			// Passes the service executable and this test assembly to mono. Each path is quoted so
			// that a directory with spaces stays one argument.
			ProcessStartInfo start = new ProcessStartInfo("mono", String.Format("\"{0}\" \"{1}\"", Path.Combine(directory, "WiCenterService.exe"), Path.Combine(directory, "WiCenter.Tests.dll")));
			// Redirecting the standard streams requires UseShellExecute to be false.
			start.UseShellExecute = false;
			// Standard input is redirected so that Dispose can write to it.
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;

			// Start-up is detected only from the service's standard error output. The handler is
			// attached before Start and BeginErrorReadLine, so the start line cannot be missed. At
			// end of stream e.Data is null, which the check skips.
			ManualResetEvent started = new ManualResetEvent(false);
			_process = new Process { StartInfo = start };
			_process.ErrorDataReceived += (sender, e) =>
			{
				if (e.Data != null && e.Data.Contains("WiCenterDaemon has successfully started."))
					started.Set();
			};
			_process.Start();
			_process.BeginErrorReadLine();
			// Output is read and discarded so that the child cannot block on a full output pipe.
			_process.BeginOutputReadLine();
			// After 30 s without the start line the assertion fails, and with it the fixture and
			// every test that uses it.
			Assert.True(started.WaitOne(30000), "WiCenterService did not start");
		}

		public void Dispose()
		{
			// Writes an empty line to the service's input. The service then has 20 s to exit
			// before it is killed.
			_process.StandardInput.WriteLine();
			if (!_process.WaitForExit(20000))
				_process.Kill();
		}
	}

	public class ClientTests : IClassFixture<ServiceProcess>, IDisposable
	{
		/// <summary>
		/// Every registration in ClientTests uses this one GUID. This is why the second
		/// RegisterApplication in RegisterHandsOutTheServiceManagers is expected to fail while the
		/// first is still active.
		/// </summary>
		static readonly Guid ApplicationGuid = new Guid("6A1D3F0B-5C2E-4B7A-8D9F-0E1A2B3C4D5F");

		/// <summary>
		/// Runs after each test. It clears a synchronizer that EventsGoThroughTheSynchronizer may
		/// have set, and unregisters if a test left the application registered, so the next
		/// Register starts from NotRegistered.
		/// </summary>
		public void Dispose()
		{
			WiCenterAPI.Synchronizer = null;
			if (WiCenterAPI.State != RegistrationState.NotRegistered)
				WiCenterAPI.UnregisterApplication();
		}

		/// <summary>
		/// Subscribes before calling RegisterApplication, so an ApplicationRegisteredEvent raised
		/// before that call returns is still caught. The finally block removes the handler even
		/// when an assertion fails, so the static event does not keep stale handlers.
		/// </summary>
		static void Register()
		{
			ManualResetEvent registered = new ManualResetEvent(false);
			EventHandler handler = (sender, e) => registered.Set();
			WiCenterAPI.ApplicationRegisteredEvent += handler;
			try
			{
				// Registering the same extension assembly again in later tests should leave one
				// entry, as RadioExtensionsAreKeptOnceAndHandedOutAsACopy checks.
				WiCenterAPI.RegisterClientRadioExtension(typeof(TestAdapterManager).Assembly);
				Assert.Equal(RegistrationResult.Success, WiCenterAPI.RegisterApplication(ApplicationGuid, "WiCenter.Tests"));
				Assert.True(registered.WaitOne(20000), "ApplicationRegisteredEvent did not come");
			}
			finally
			{
				WiCenterAPI.ApplicationRegisteredEvent -= handler;
			}
		}

		static Adapter ServiceAdapter
		{
			// Searches a fresh array copy of the client's adapters for the test device path.
			// Array.Find gives null when no adapter matches, and every read of the property
			// searches again.
			get { return Array.Find(WiCenterAPI.HardwareManager.Adapters.ToArray(), adapter => adapter.AdapterDevicePath == TestAdapterManager.DevicePath); }
		}

		[Fact]
		public void RegisterHandsOutTheServiceManagers()
		{
			// Checks that the service handed out its managers. The test adapter manager must be
			// started and own the test adapter, whose single protocol also appears in the
			// manager's protocol list.
			Register();
			Assert.Equal(RegistrationState.Registered, WiCenterAPI.State);
			Assert.NotNull(WiCenterAPI.DeviceManager);
			Assert.NotNull(WiCenterAPI.AutoConnectionManager);
			TestAdapterManager manager = WiCenterAPI.HardwareManager.GetAdapterManager<TestAdapterManager>();
			Assert.Equal(AdapterManagerState.Started, manager.ManagerState);
			Adapter adapter = ServiceAdapter;
			Assert.Same(manager, adapter.ParentManager);
			Assert.IsType<TestAdapterProtocol>(Assert.Single(adapter.Protocols));
			Assert.Contains(adapter.Protocols[0], manager.AdapterProtocols);
			Assert.Equal(1, WiCenterAPI.AutoConnectionManager.NumberOfRegisteredInterfaces);
			// A second registration with the same GUID while registered must return Failed.
			Assert.Equal(RegistrationResult.Failed, WiCenterAPI.RegisterApplication(ApplicationGuid, "WiCenter.Tests"));

			bool unregistered = false;
			// The flag is checked right after UnregisterApplication returns, without waiting, so
			// the event is expected to be raised before that call returns.
			EventHandler handler = (sender, e) => unregistered = true;
			WiCenterAPI.ApplicationUnregisteredEvent += handler;
			WiCenterAPI.UnregisterApplication();
			WiCenterAPI.ApplicationUnregisteredEvent -= handler;
			Assert.True(unregistered);
			Assert.Equal(RegistrationState.NotRegistered, WiCenterAPI.State);
		}

		[Fact]
		public void CallsFromTheClientReachTheService()
		{
			Register();
			AutoConnectManager autoConnect = WiCenterAPI.AutoConnectionManager;
			// Disabling leaves auto-connect in NotStarted, and enabling moves it to Active. Both
			// are read back through the client.
			autoConnect.DisableAutoConnect();
			Assert.False(autoConnect.Enabled);
			Assert.Equal(AutoConnectManagerState.NotStarted, autoConnect.State);
			autoConnect.EnableAutoConnect();
			Assert.True(autoConnect.Enabled);
			Assert.Equal(AutoConnectManagerState.Active, autoConnect.State);

			DeviceManager devices = WiCenterAPI.DeviceManager;
			// CreateNewDevice takes a type and must return an instance of that type. DeviceManager
			// must list the device until DeleteDevice removes it.
			WirelessProtocol created = devices.CreateNewDevice(typeof(TestWirelessProtocol));
			Assert.IsType<TestWirelessProtocol>(created);
			Assert.Contains(created, devices.WirelessProtocols);
			devices.DeleteDevice(created);
			Assert.DoesNotContain(created, devices.WirelessProtocols);

			TestAdapterManager manager = WiCenterAPI.HardwareManager.GetAdapterManager<TestAdapterManager>();
			AdapterProtocol protocol = ServiceAdapter.Protocols[0];
			// Starting and cancelling a search through the client must show up in the service
			// adapter protocol's IsDiscoveryInProgress.
			Assert.Equal(WiCenterResultCode.Success, manager.InitiateRemoteDeviceSearch());
			Assert.True(protocol.IsDiscoveryInProgress);
			Assert.Equal(WiCenterResultCode.Success, manager.CancelRemoteDeviceSearch());
			Assert.False(protocol.IsDiscoveryInProgress);

			// Switching ManageAdapters off and on takes effect asynchronously, so the state is
			// polled with Wait.For instead of being read at once.
			manager.ManageAdapters = false;
			Assert.True(Wait.For(() => manager.ManagerState == AdapterManagerState.Stopped));
			manager.ManageAdapters = true;
			Assert.True(Wait.For(() => manager.ManagerState == AdapterManagerState.Started));

			// After the restart the manager must hold exactly one wireless protocol, and
			// DeviceManager must know it too.
			WirelessProtocol found = Assert.Single(manager.WirelessProtocols);
			Assert.Contains(found, devices.WirelessProtocols);
			Assert.Equal(WiCenterResultCode.Success, protocol.Disconnect(found));
			// Rejecting the device is expected to pause auto-connect for user interaction. Resume
			// is in a finally block so that a failed assertion does not leave the shared
			// auto-connect manager paused for later tests.
			found.Reject();
			try
			{
				Assert.Equal(AutoConnectManagerState.PausedForUserInteraction, autoConnect.State);
			}
			finally
			{
				autoConnect.Resume();
			}
			Assert.Equal(AutoConnectManagerState.Active, autoConnect.State);
		}

		[Fact]
		public void HardwareManagerFollowsAdaptersAndDiscovery()
		{
			Register();
			HardwareManager hardware = WiCenterAPI.HardwareManager;
			TestAdapterProtocol protocol = (TestAdapterProtocol)ServiceAdapter.Protocols[0];
			Assert.Contains(protocol, hardware.EnabledProtocols);

			object initiatedBy = null;
			object completedBy = null;
			// The handlers record the sender, so the test can check that the reporting protocol
			// itself is passed as the sender.
			hardware.DiscoveryInitiatedEvent += (sender, e) => initiatedBy = sender;
			hardware.DiscoveryCompletedEvent += (sender, e) => completedBy = sender;

			protocol.ReportDiscovery(true);
			Assert.Same(protocol, initiatedBy);
			Assert.True(hardware.DiscoveryInProgress);
			Assert.True(hardware.IsDiscoveryActive(typeof(TestAdapterProtocol)));
			// Discovery counts as active only for the reporting protocol's type. The
			// AdapterProtocol base type gives false.
			Assert.False(hardware.IsDiscoveryActive(typeof(AdapterProtocol)));

			protocol.ReportDiscovery(false);
			Assert.Same(protocol, completedBy);
			Assert.False(hardware.DiscoveryInProgress);
			Assert.False(hardware.IsDiscoveryActive(typeof(TestAdapterProtocol)));

			// After Dispose the hardware manager must raise no discovery events and must no longer
			// track discovery, even when the protocol reports again.
			hardware.Dispose();
			initiatedBy = null;
			protocol.ReportDiscovery(true);
			Assert.Null(initiatedBy);
			Assert.False(hardware.DiscoveryInProgress);
			Assert.False(hardware.IsDiscoveryActive(typeof(TestAdapterProtocol)));
		}

		/// <summary>
		/// Marshals every call: InvokeRequired is always true. BeginInvoke counts the call in
		/// Posted and runs the delegate at once on the calling thread, returning null. Invoke runs
		/// the delegate without counting it.
		/// </summary>
		class RecordingSynchronizer : ISynchronizeInvoke
		{
			public int Posted;
			public bool InvokeRequired { get { return true; } }
			public IAsyncResult BeginInvoke(Delegate method, object[] args) { Posted++; method.DynamicInvoke(args); return null; }
			public object EndInvoke(IAsyncResult result) { return null; }
			public object Invoke(Delegate method, object[] args) { return method.DynamicInvoke(args); }
		}

		[Fact]
		public void EventsGoThroughTheSynchronizer()
		{
			Register();
			RecordingSynchronizer synchronizer = new RecordingSynchronizer();
			WiCenterAPI.Synchronizer = synchronizer;
			bool raised = false;
			WiCenterAPI.HardwareManager.DiscoveryInitiatedEvent += (sender, e) => raised = true;

			((TestAdapterProtocol)ServiceAdapter.Protocols[0]).ReportDiscovery(true);

			Assert.True(raised);
			// One discovery report is expected to cause exactly two BeginInvoke posts. Calls made
			// through Invoke would not raise this count.
			Assert.Equal(2, synchronizer.Posted);
		}
	}

	/// <summary>The client API with no service running.</summary>
	public class ClientWithoutServiceTests
	{
		[Fact]
		public void RegisterWithoutServiceReportsTheLostConnection()
		{
			// Both events are waited on with ManualResetEvent because they may arrive on another
			// thread after RegisterApplication returns.
			ManualResetEvent lost = new ManualResetEvent(false);
			ManualResetEvent unregistered = new ManualResetEvent(false);
			EventHandler onLost = (sender, e) => lost.Set();
			EventHandler onUnregistered = (sender, e) => unregistered.Set();
			WiCenterAPI.ServiceConnectionLostEvent += onLost;
			WiCenterAPI.ApplicationUnregisteredEvent += onUnregistered;
			try
			{
				// Starts this process as the replication server endpoint. Registration is expected
				// to fail outright while it runs and to leave the state at NotRegistered.
				// StopReplication is in a finally block, so the later steps always run with
				// replication stopped.
				ReplicationManager.RegisterEndPoint(ReplicationEndPoint.Server);
				Assert.True(ReplicationManager.StartReplication());
				try
				{
					Assert.Equal(RegistrationResult.Failed, WiCenterAPI.RegisterApplication(Guid.NewGuid(), "WiCenter.Tests"));
					Assert.Equal(RegistrationState.NotRegistered, WiCenterAPI.State);
				}
				finally
				{
					ReplicationManager.StopReplication();
				}

				// With replication stopped, registration first reports Success. Within 20 s the
				// lost-connection and unregistered events must then both arrive, and the state
				// must fall back to NotRegistered.
				Assert.Equal(RegistrationResult.Success, WiCenterAPI.RegisterApplication(Guid.NewGuid(), "WiCenter.Tests"));
				Assert.True(lost.WaitOne(20000));
				Assert.True(unregistered.WaitOne(20000));
				Assert.Equal(RegistrationState.NotRegistered, WiCenterAPI.State);
			}
			finally
			{
				WiCenterAPI.ServiceConnectionLostEvent -= onLost;
				WiCenterAPI.ApplicationUnregisteredEvent -= onUnregistered;
			}
		}

		[Fact]
		public void RadioExtensionsAreKeptOnceAndHandedOutAsACopy()
		{
			Assembly extension = typeof(TestAdapterManager).Assembly;
			WiCenterAPI.RegisterClientRadioExtension(extension);
			// The same assembly is registered three times, once alone and twice in one list, and
			// must be stored once.
			WiCenterAPI.RegisterClientRadioExtensions(new System.Collections.Generic.List<Assembly> { extension, extension });

			Assembly[] assemblies = WiCenterAPI.ClientAssemblies;
			Assert.Single(assemblies, assembly => assembly == extension);
			// Overwriting the entry in the returned array must not remove the extension from the
			// next ClientAssemblies read. This shows that the property returns a copy.
			assemblies[Array.IndexOf(assemblies, extension)] = null;
			Assert.Contains(extension, WiCenterAPI.ClientAssemblies);
		}
	}
}
