/*
 * Loads the radio extension assemblies named on the command line, registers with the WiCenter
 * service and waits up to 30 seconds for its answer, then prints what the hardware, device and
 * auto-connect managers hold. The run counts as registered only when RegisterApplication returns
 * Success and ApplicationRegisteredEvent fires before the wait ends. Otherwise it prints an error
 * and returns 1. After printing, it switches auto-connect off and on, printing its state each
 * time, then unregisters and returns 0.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using TalriTro.WiCenter.Core;
using TalriTro.WiCenterAPI;

namespace TalriTro.WiCenterClientExample
{
	/// <summary>
	/// Registers with the running WiCenter service, prints what the service holds, switches
	/// auto-connect off and on again, then unregisters.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// Fixed identity passed with the application name to RegisterApplication.
		/// </summary>
		static readonly Guid ApplicationGuid = new Guid("0C7E5D2A-3B1F-4E8C-9A6D-2F4B8E1C7A35");

		static int Main(string[] args)
		{
			// Each argument is an assembly path; a path Assembly.LoadFrom cannot load throws and
			// ends the program before any registration.
			List<Assembly> radioExtensions = new List<Assembly>();
			foreach (string path in args)
				radioExtensions.Add(Assembly.LoadFrom(path));
			WiCenterAPI.WiCenterAPI.RegisterClientRadioExtensions(radioExtensions);

			bool registered = false;
			ManualResetEvent answered = new ManualResetEvent(false);
			// Both handlers are attached before RegisterApplication so an answer raised during the
			// call still sets the event. Only this handler sets registered, so a lost connection
			// ends the wait but still counts as failure.
			WiCenterAPI.WiCenterAPI.ApplicationRegisteredEvent += (sender, e) => { registered = true; answered.Set(); };
			WiCenterAPI.WiCenterAPI.ServiceConnectionLostEvent += (sender, e) => answered.Set();

			// Short-circuits in order: a non-Success result, no event within 30000 ms, or a
			// wake-up from the lost connection each give exit code 1.
			if (WiCenterAPI.WiCenterAPI.RegisterApplication(ApplicationGuid, "WiCenterClientExample") != RegistrationResult.Success || !answered.WaitOne(30000) || !registered)
			{
				Console.WriteLine("The WiCenter service could not be reached.");
				return 1;
			}

			HardwareManager hardware = WiCenterAPI.WiCenterAPI.HardwareManager;
			foreach (AdapterManager manager in hardware.AdapterManagers)
				Console.WriteLine("Adapter manager: {0} ({1}, ManageAdapters {2})", manager.GetType().Name, manager.ManagerState, manager.ManageAdapters);
			foreach (Adapter adapter in hardware.Adapters)
				Console.WriteLine("Adapter: {0} {1} ({2})", adapter.AdapterDescription, adapter.AdapterDevicePath, adapter.Availability);
			foreach (AdapterProtocol protocol in hardware.AdapterProtocols)
				Console.WriteLine("Adapter protocol: {0} {1} ({2})", protocol.GetType().Name, protocol, protocol.InitializationState);
			foreach (AdapterProtocol protocol in hardware.EnabledProtocols)
				Console.WriteLine("Enabled protocol: {0}", protocol);

			DeviceManager devices = WiCenterAPI.WiCenterAPI.DeviceManager;
			foreach (WirelessDevice device in devices.WirelessDevices)
				Console.WriteLine("Wireless device: {0} ({1} protocols)", device.DeviceType, device.WirelessProtocols.Count);
			foreach (WirelessProtocol protocol in devices.WirelessProtocols)
				Console.WriteLine("Wireless protocol: {0} ({1}, {2})", protocol, protocol.ConnectionState, protocol.AuthenticationState);

			AutoConnectManager autoConnect = WiCenterAPI.WiCenterAPI.AutoConnectionManager;
			PrintAutoConnect(autoConnect);
			foreach (WirelessProtocol radio in autoConnect.RadioList)
				Console.WriteLine("Auto-connect radio: {0}", radio);

			// The state is printed after each call so the output shows what DisableAutoConnect and
			// then EnableAutoConnect changed.
			autoConnect.DisableAutoConnect();
			Console.WriteLine("Auto-connect disabled:");
			PrintAutoConnect(autoConnect);
			autoConnect.EnableAutoConnect();
			Console.WriteLine("Auto-connect enabled:");
			PrintAutoConnect(autoConnect);

			WiCenterAPI.WiCenterAPI.UnregisterApplication();
			Console.WriteLine("Unregistered: {0}", WiCenterAPI.WiCenterAPI.State);
			return 0;
		}

		static void PrintAutoConnect(AutoConnectManager autoConnect)
		{
			Console.WriteLine("Auto-connect: Enabled {0}, State {1}, {2} registered interfaces", autoConnect.Enabled, autoConnect.State, autoConnect.NumberOfRegisteredInterfaces);
		}
	}
}
