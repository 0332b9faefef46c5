/*
 * Loads each command-line path as a radio extension assembly, logging it, and starts
 * WiCenterDaemon as a service; if Start returns false it logs an error and returns 1. It then
 * blocks until Enter or Ctrl+C, stops the daemon and returns 0.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using TalriTro.Log;
using TalriTro.WindowsAPI;
using TalriTro.WiCenterSDK;

namespace TalriTro.WiCenterService
{
	/// <summary>
	/// Starts WiCenterDaemon with the radio extension assemblies named on the command line and
	/// runs it until Enter or Ctrl+C.
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			List<Assembly> radioAssemblies = new List<Assembly>();
			foreach (string path in args)
			{
				Logging.Add(String.Format("WiCenterService: loading radio extension {0}", path), MessageLevel.Normal);
				radioAssemblies.Add(Assembly.LoadFrom(path));
			}

			if (!WiCenterDaemon.Start(radioAssemblies, NotifyHandleType.Service, IntPtr.Zero, "WiCenterService"))
			{
				Logging.Add("WiCenterService: the daemon failed to start", MessageLevel.Error);
				return 1;
			}

			ManualResetEvent stopRequested = new ManualResetEvent(false);
			// Setting Cancel keeps Ctrl+C from ending the process, so Main goes on to
			// WiCenterDaemon.Stop.
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopRequested.Set(); };
			// A background thread, so a pending ReadLine does not keep the process alive once Main
			// returns.
			new Thread(() => { Console.ReadLine(); stopRequested.Set(); }) { IsBackground = true }.Start();

			Console.WriteLine("WiCenterService is running. Press Enter to stop.");
			stopRequested.WaitOne();

			WiCenterDaemon.Stop();
			Logging.Add("WiCenterService: stopped", MessageLevel.Normal);
			return 0;
		}
	}
}
