/*
 * Runs the WiCenter service core through static steps. Start raises the thread-pool minimums,
 * loads the radio assemblies, starts the hardware watcher and the replication server, and creates
 * the three managers through replication. Only then does it subscribe to power events; Stop undoes
 * these steps. Started becomes true only when every step succeeds, and Cleanup leaves the manager
 * properties null. Power events drive EnterSuspendMode and LeaveSuspendMode, which stop or restart
 * adapter protocol management and pause or resume auto connect.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using TalriTro;
using TalriTro.Log;
using TalriTro.Replication;
using TalriTro.WindowsAPI;
using TalriTro.WiCenter.Core;

namespace TalriTro.WiCenterSDK
{
    public static class WiCenterDaemon
    {
        /// <summary>
        /// Set by EnterSuspendMode and cleared by LeaveSuspendMode. A second suspend event before a
        /// resume does nothing, and so does a resume with no suspend before it.
        /// </summary>
        private static bool suspendMode;

        static bool started;
        /// <summary>
        /// Shared with Server.Start through RadioAssemblies, which returns this list itself rather
        /// than a copy. LoadRadioAssemblies fills it and UnloadRadioAssemblies empties it.
        /// </summary>
        static List<Assembly> ExtensionAssemblies;
        static List<ApplicationContext> _applicationList;
        static WiCenterLocalHardwareManager _hardwareManager;
        static RemoteDeviceManager _deviceManager;
        static AutoConnectManagerServer _networkautoconnectManager;

        static WiCenterDaemon()
        {
            suspendMode = false;

            started = false;
            ExtensionAssemblies = new List<Assembly>();
            _applicationList = new List<ApplicationContext>();
            _hardwareManager = null;
            _deviceManager = null;
            _networkautoconnectManager = null;
        }

        public static bool Started
        {
            get { return WiCenterDaemon.started; }
        }

        public static RemoteDeviceManager RemoteDeviceManager
        {
            get { return WiCenterDaemon._deviceManager; }
        }

        public static WiCenterLocalHardwareManager HardwareManager
        {
            get { return WiCenterDaemon._hardwareManager; }
        }

        public static AutoConnectManagerServer NetworkAutoConnectManager
        {
            get { return WiCenterDaemon._networkautoconnectManager; }
        }

        public static Int32 ApplicationCount
        {
            get { return WiCenterDaemon._applicationList.Count; }
        }

        public static Boolean Start(List<Assembly> assemblyList, NotifyHandleType handleType, IntPtr handle, String name)
        {
            if (!WiCenterDaemon.started)
            {
                Logging.Add("WiCenterDaemon is now starting...", MessageLevel.Normal);

                Logging.Add(String.Format("Handle Type: {0}", handleType), MessageLevel.Normal);
                Logging.Add(String.Format("Handle Ptr : {0}", handle.ToInt32()), MessageLevel.Normal);
                Logging.Add(String.Format("Name       : {0}", name), MessageLevel.Normal);

                Int32 WorkerThreadCount = 0;
                Int32 IoThreadCount = 0;

                ThreadPool.GetMinThreads(out WorkerThreadCount, out IoThreadCount);
                Logging.Add(String.Format("Minimum threads available: {0}:{1}", WorkerThreadCount, IoThreadCount), MessageLevel.Normal);
                // SetMinThreads(4, 4) sets both values. With 8 worker and 2 IO threads reported,
                // the worker minimum also becomes 4. The values are read again so the log shows
                // what actually took effect.
                if ((WorkerThreadCount < 4) || (IoThreadCount < 4))
                {
                    Logging.Add("Requesting the minimum amount of threads availabe to be raised to 4", MessageLevel.Normal);
                    ThreadPool.SetMinThreads(4, 4);
                    ThreadPool.GetMinThreads(out WorkerThreadCount, out IoThreadCount);
                    Logging.Add(String.Format("Minimum threads available: {0}:{1}", WorkerThreadCount, IoThreadCount), MessageLevel.Normal);
                }

                // Each step runs only if the one before it succeeded. The first failure logs an
                // error and falls through to the shared undo below.
                if (LoadRadioAssemblies(assemblyList))
                {
                    if (HardwareWatcher.StartHardwareWatcher(handleType, handle, name))
                    {
                        if (Server.Start())
                        {
                            if (InitializeManagers())
                            {
                                // Attached only after the managers exist, because the suspend
                                // methods use HardwareManager and NetworkAutoConnectManager. Stop
                                // detaches it before anything else.
                                HardwareWatcher.OnPowerEvent += new EventHandler<PowerEventArgs>(HardwareWatcher_OnPowerEvent);

                                PersistentReplication.StoreAllPersistantValues();

                                WiCenterDaemon.started = true;

                                Logging.Add("WiCenterDaemon has successfully started.", MessageLevel.Normal);
                                return true;
                            }
                            else
                                Logging.Add("WiCenterDaemon failed to initialize the managers", MessageLevel.Error);
                        }
                        else
                            Logging.Add("WiCenterDaemon failed to start the server part", MessageLevel.Error);
                    }
                    else
                        Logging.Add("WiCenterDaemon failed to start the Hardware Watcher", MessageLevel.Error);
                }
                else
                    Logging.Add("WiCenterDaemon failed to load radio assemblies", MessageLevel.Error);

                // A failed step undoes the ones before it, in Stop's order, so a later Start
                // begins afresh.
                UnloadRadioAssemblies();
                Server.Stop();
                HardwareWatcher.StopHardwareWatcher();
                Cleanup();
            }
            else
                Logging.Add("Cannot Start WiCenterDaemon - It's already Started", MessageLevel.Warning);

            return false;
        }

        public static Boolean Stop()
        {
            // Steps run in order: power handler, assemblies, server, hardware watcher, managers.
            // If UnloadRadioAssemblies or Server.Stop reports failure, started stays true and
            // false is returned, with the power handler already detached.
            if (started)
            {
                Logging.Add("WiCenterDaemon is stopping...", MessageLevel.Normal);

                HardwareWatcher.OnPowerEvent -= HardwareWatcher_OnPowerEvent;

                if (UnloadRadioAssemblies())
                {
                    if (Server.Stop())
                    {
                        HardwareWatcher.StopHardwareWatcher();
                        Cleanup();
                        started = false;
                    
                        Logging.Add("WiCenterDaemon has successfully been stopped.", MessageLevel.Normal);
                        return true;
                    }
                    else
                        Logging.Add("WiCenterDaemon Server failed to Stop", MessageLevel.Warning);
                }
                else
                    Logging.Add("WiCenter Daemon Failed to unload radio assemblies", MessageLevel.Warning);
            }
            else
                Logging.Add("WiCenterDaemon failed to stop - It wasn't started", MessageLevel.Warning);

            return false;
        }

        /// <summary>
        /// The managers are whatever ReplicationManager.FindOrCreate returns for each type. The
        /// as-casts yield null on a type mismatch, and the HardwareManager call below would then
        /// throw into the catch. Adapter managers are initialized before auto connect starts.
        /// </summary>
        static Boolean InitializeManagers()
        {
            Logging.Add("Initializing the WiCenterDaemon Managers...", MessageLevel.Normal);

            try
            {
                _deviceManager = ReplicationManager.FindOrCreate(typeof(RemoteDeviceManager)) as RemoteDeviceManager;
                _hardwareManager = ReplicationManager.FindOrCreate(typeof(WiCenterLocalHardwareManager)) as WiCenterLocalHardwareManager;
                _networkautoconnectManager = ReplicationManager.FindOrCreate(typeof(AutoConnectManagerServer)) as AutoConnectManagerServer;

                HardwareManager.InitializeAdapterManagers();

                //Now start server things...
                NetworkAutoConnectManager.Start();

                return true;
            }
            catch (Exception e)
            {
                // Any exception makes Start fail. Start then disposes the managers already
                // assigned.
                Logging.Add(e);
            }

            return false;
        }

        /// <summary>
        /// Disposes the managers in the order hardware, device, auto connect. Each field is nulled
        /// even when it was already null, so a second call does nothing more.
        /// </summary>
        static void Cleanup()
        {
            if (_hardwareManager != null)
                _hardwareManager.Dispose();
            _hardwareManager = null;

            if (_deviceManager != null)
                _deviceManager.Dispose();
            _deviceManager = null;

            if (_networkautoconnectManager != null)
                _networkautoconnectManager.Dispose();
            _networkautoconnectManager = null;
        }

        /// <summary>
        /// Stops management only on Enabled protocols and then pauses auto connect. A failure in
        /// one protocol is logged and the rest still run.
        /// </summary>
        static void EnterSuspendMode()
        {
            if (suspendMode == false)
            {
                suspendMode = true;
                Logging.Add("WiCenterDaemon.EnterSuspendMode: Starting...", MessageLevel.Normal);

                try
                {
                    HardwareManager.AdapterProtocols.Lock();

                    foreach (AdapterProtocol protocol in HardwareManager.AdapterProtocols)
                    {

                        // Protocols in any other initialization state are left running.
                        if (protocol.InitializationState == AdapterProtocolInitializationState.Enabled)
                        {
                            try
                            {
                                protocol.StopManagement();
                            }
                            catch (Exception e)
                            {
                                Logging.Add(e);
                            }
                        }
                    }
                }
                finally
                {
                    HardwareManager.AdapterProtocols.UnLock();
                }

                // Auto connect is paused after the loop, however many protocols stopped
                // successfully.
                NetworkAutoConnectManager.PauseIndefinately();
                Logging.Add("WiCenterDaemon.EnterSuspendMode: Completed.", MessageLevel.Normal);
            }
        }

        /// <summary>
        /// Restarts only protocols that are present and Disabled. An adapter removed while asleep
        /// stays stopped.
        /// </summary>
        static void LeaveSuspendMode()
        {
            if (suspendMode)
            {
                suspendMode = false;
                Logging.Add("WiCenterDaemon.LeaveSuspendMode: Starting...", MessageLevel.Normal);

                try
                {
                    HardwareManager.AdapterProtocols.Lock();

                    foreach (AdapterProtocol protocol in HardwareManager.AdapterProtocols)
                    {
                        if (protocol.IsPresent && protocol.InitializationState == AdapterProtocolInitializationState.Disabled)
                        {
                            try
                            {
                                protocol.StartManagement();
                            }
                            catch (Exception e)
                            {
                                Logging.Add(e);
                            }
                        }
                    }
                }
                finally
                {
                    HardwareManager.AdapterProtocols.UnLock();
                }

                // Auto connect resumes after the restart loop, however many protocols restarted.
                NetworkAutoConnectManager.Resume();

                Logging.Add("WiCenterDaemon.LeaveSuspendMode: Completed.", MessageLevel.Normal);
            }
        }

        /// <summary>
        /// Only clears the list and always returns true, so Stop always goes on to Server.Stop.
        /// </summary>
        static Boolean UnloadRadioAssemblies()
        {
            lock (ExtensionAssemblies)
            {
                ExtensionAssemblies.Clear();
            }

            return true;
        }

        internal static List<Assembly> RadioAssemblies
        {
            get { return ExtensionAssemblies; }
        }

        /// <summary>
        /// Puts the assemblies holding Adapter and RemoteDeviceManager first, then each non-null
        /// caller assembly in order. Duplicates are kept, so passing the Adapter assembly again
        /// lists it twice. A null assemblyList throws a NullReferenceException from the foreach.
        /// Otherwise the method always returns true.
        /// </summary>
        static Boolean LoadRadioAssemblies(List<Assembly> assemblyList)
        {
            lock (ExtensionAssemblies)
            {
                ExtensionAssemblies.Add(Assembly.GetAssembly(typeof(Adapter)));
                ExtensionAssemblies.Add(Assembly.GetAssembly(typeof(RemoteDeviceManager)));

                foreach (Assembly assembly in assemblyList)
                    if (assembly != null)
                        ExtensionAssemblies.Add(assembly);

                foreach (Assembly assembly in ExtensionAssemblies)
                    Logging.Add(String.Format("Loading Assembly: {0}", assembly.ToString()), MessageLevel.Normal);
            }

            return true;
        }

        /// <summary>
        /// Logs any code other than Success at Critical level with its number and name, for example
        /// "[n:OperationFailed]". It throws nothing, and Success is not logged.
        /// </summary>
        internal static void TestResultCode(WiCenterResultCode Code)
        {
            if (Code != WiCenterResultCode.Success)
                Logging.Add(String.Format("WiCenterAPI has encountered a failed result code [{0}:{1}]", (Int32)Code, Code.ToString()), TalriTro.Log.MessageLevel.Critical);
        }

        /// <summary>
        /// PBT_APMSUSPEND or PBT_APMSTANDBY enters suspend, and any of the three resume events
        /// leaves it. Every other power event is only logged. Because of suspendMode, a standby
        /// followed by a suspend stops protocols once.
        /// </summary>
        private static void HardwareWatcher_OnPowerEvent(object sender, PowerEventArgs e)
        {
            Logging.Add(String.Format("WiCenterDaemon.PowerEvent: {0}", e.PowerEvent), MessageLevel.Normal);
            if ((e.PowerEvent == PowerEvents.PBT_APMSUSPEND) || (e.PowerEvent == PowerEvents.PBT_APMSTANDBY))
                EnterSuspendMode();
            else
                if ((e.PowerEvent == PowerEvents.PBT_APMRESUMESTANDBY) || (e.PowerEvent == PowerEvents.PBT_APMRESUMESUSPEND) || (e.PowerEvent == PowerEvents.PBT_APMRESUMEAUTOMATIC))
                    LeaveSuspendMode();
        }
    }
}
