/*
 * Discovers local hardware adapters for each AdapterManager type that ReplicationManager reports,
 * and keeps them current through hardware notifications. For every interface Guid a managing
 * manager supports, present devices are enumerated into AdapterServer objects, then a notification
 * handle is registered and mapped to that manager in adapterManagerRegistrations. Arrival events
 * use that map to create or refresh adapters; all other events are passed to the adapter with the
 * matching device path. Adapter protocol and wireless protocol lists are first copied from each
 * manager and then kept in step through ListUpdated handlers, and a ManageAdapters change starts
 * or stops a manager. The registration map is always locked on the dictionary object itself, and
 * Dispose releases every handle and then sets the map to null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using TalriTro;
using TalriTro.WiCenter;
using TalriTro.WiCenter.Core;
using TalriTro.WindowsAPI;
using TalriTro.Log;

using TalriTro.Replication;

namespace TalriTro.WiCenterSDK
{
    /// <summary>Manages the local adapters and the adapter managers that handle them</summary>
    [ReplicationServerItemAttribute]
    [ReplicationSingleInstanceAttribute]
    public sealed class WiCenterLocalHardwareManager : LocalManager
    {
        /// <summary>
        /// Set only by a disposing call to Dispose; the hardware and list event handlers test it so
        /// that events arriving after disposal do nothing.
        /// </summary>
        private bool _alreadyDisposed = false;
        
        /// <summary>Registrations (key = RegistrationHandle (from HardwareWatcher.RegisterDeviceInterface) and Value = AdapterManager)</summary>
        private Dictionary<IntPtr, AdapterManager> adapterManagerRegistrations = new Dictionary<IntPtr, AdapterManager>();

        /// <summary>Constructor</summary>
        internal WiCenterLocalHardwareManager()
            : base()
        {
        }

        //NOTE: Not thread safe, because Dispose should never be called from different threads simutaneously
        protected override void Dispose(bool isDisposing)
        {
            // Once a disposing call has run, later calls return here, so each handle is
            // unregistered once and base.Dispose is not called again.
            if (_alreadyDisposed) return;

            // A call with isDisposing false leaves the map untouched and only runs base.Dispose; a
            // later disposing call can still release the handles.
            if (isDisposing)
            {
                _alreadyDisposed = true;
                if (this.adapterManagerRegistrations!=null)
                {
                    // The same lock object is used wherever the map is read or changed, so no
                    // registration is added or removed while the handles are being released.
                    Monitor.Enter(adapterManagerRegistrations);
                    try
                    {
                        foreach (KeyValuePair<System.IntPtr, AdapterManager> pair in adapterManagerRegistrations)
                        {
                            // Each key is a handle returned by RegisterDeviceInterface in
                            // InitializeAdapterManager; this releases that registration.
                            TalriTro.WindowsAPI.HardwareWatcher.UnregisterDeviceInterface(pair.Key);
                        }
                        adapterManagerRegistrations.Clear();
                    }
                    finally
                    {
                        Monitor.Exit(adapterManagerRegistrations);
                    }
                    // Set to null only after the lock is released; HardwareWatcherEvent copies the
                    // field to a local and returns when it is null, so a racing event sees either
                    // the emptied map or null.
                    adapterManagerRegistrations=null;
                }
            }
            base.Dispose(isDisposing);
        }

        /// <summary>Finds a local Adapter that has the specified device path. Returns null if not found</summary>
        private AdapterServer FindAdapter(string adapterPath)
        {
            AdapterServer foundAdapter = null;
            String devicePathFormatted = String.Empty;
            if (!String.IsNullOrEmpty(adapterPath))
            {
                devicePathFormatted = adapterPath.ToLower();
                try
                {
                    // The Adapters lock is held for the whole walk and released in finally, so an
                    // exception from an adapter property cannot leave the list locked.
                    base.Adapters.Lock();
                    foreach (AdapterServer anAdapter in base.Adapters)
                    {
                        if ((!String.IsNullOrEmpty(anAdapter.AdapterDevicePath)) && (anAdapter.AdapterDevicePath.ToLower() == devicePathFormatted))
                        {
                            foundAdapter = anAdapter;
                            break;
                        }
                    }
                }
                finally
                {
                    base.Adapters.UnLock();
                }
            }
            return (foundAdapter);
        }

        /// <summary>Looks for an existing Adapter, or if not found, creates a new Adapter</summary>
        /// <returns>The Adapter found or created</returns>
        private Adapter FindOrCreateAdapter(AdapterManager adapterManager, SystemDevice systemDevice)
        {
            // Passed by ref to HandleAdapterCreation, which may fill or replace it; a null result
            // is handled below.
            List<AdapterProtocol> adapterProtocols = new List<AdapterProtocol>();
            AdapterServer currentAdapter=null;

            // Reusing the adapter with the same device path means a device that arrives again
            // refreshes its existing AdapterServer instead of adding a second one.
            currentAdapter=FindAdapter(systemDevice.DevicePath);
            if (currentAdapter==null)
            {
                // The new adapter joins Adapters before the manager is asked, so it stays in the
                // list even when ManageAdapters is false or the manager declines it.
                currentAdapter = new AdapterServer();
                base.Adapters.Add(currentAdapter);
            }

            // Parent and properties are reset on every call, for found and new adapters alike,
            // from the current SystemDevice.
            currentAdapter.ParentManager=adapterManager;
            currentAdapter.SetAdapterProperties(systemDevice);
            // Only a managing manager can create protocols; otherwise the adapter is returned with
            // just its properties updated.
            if(adapterManager.ManageAdapters)
            {
                // On true with a non-empty list, the adapter joins the manager's Adapters once; on
                // true with a null or empty list nothing further is added.
                if (adapterManager.HandleAdapterCreation(currentAdapter, ref adapterProtocols))
                {
                    if ((adapterProtocols != null) && (adapterProtocols.Count > 0))
                    {
                        //Add to Adapter Manager
                        if (!adapterManager.Adapters.Contains(currentAdapter))
                            adapterManager.Adapters.Add(currentAdapter);

                        // Each protocol is registered here and attached to the adapter before
                        // HandleAdapterProtocolCreation is called, and the Contains check keeps
                        // repeated arrivals from adding duplicates.
                        foreach(AdapterProtocol adapterProtocol in adapterProtocols)
                        {
                            //Add to local hardware manager
                            if (!base.AdapterProtocols.Contains(adapterProtocol))
                                base.AdapterProtocols.Add(adapterProtocol);
                            currentAdapter.AddAdapterProtocol(adapterProtocol);
                            adapterManager.HandleAdapterProtocolCreation(adapterProtocol);
                        }
                    }
                }
                else if (!currentAdapter.IsPresent)
                {
                    // A declined adapter that is no longer present loses its parent manager; a
                    // declined but present adapter keeps the one set above.
                    currentAdapter.ParentManager = null;
                }
            }
            return (currentAdapter);
        }

        /// <summary>Call from WiCenterDaemon to cause the managers to check the system for adapters of their type, etc.</summary>
        internal void InitializeAdapterManagers()
        {
            // Entry point for startup; must run before any hardware events can arrive, since it is
            // what registers the notification handles.
            Logging.Add("HardwareManager.InitializeAdapterManagers: Starting..", MessageLevel.Debug);

            // The registry value is read once and the same region is given to every manager found
            // below.
            RegionIdentifier currentRegion = CurrentRegion;
            Logging.Add(String.Format("HardwareManager.InitializeAdapterManagers: CurrentRegion: {0}", currentRegion), MessageLevel.Debug);
            // Each type is handled in its own try block, so a failure for one manager type is
            // logged and the rest are still processed.
            foreach (Type adapterManagerType in ReplicationManager.GetDerivedTypes(typeof(AdapterManager)))
            {
                AdapterManager adapterManager = null;
                Logging.Add(String.Format("HardwareManager.InitializeAdapterManagers: AdapterManagerType: {0}", adapterManagerType), MessageLevel.Debug);
                try
                {
                    // Non-managing managers only get their region and handlers here; they search
                    // for devices later, when their ManageAdapters property turns true.
                    adapterManager = FindOrCreateAdapterManager(adapterManagerType);
                    adapterManager.Region = currentRegion;
                    if (adapterManager.ManageAdapters)
                    {
                        // Auto-connect set-up, StartManagement and device enumeration run in the
                        // same order as in adapterManager_OnCachedPropertyUpdate.
                        WiCenterDaemon.NetworkAutoConnectManager.InitializeAutoConnectManager(adapterManager);
                        adapterManager.StartManagement();
                        InitializeAdapterManager(adapterManager);
                        
                    }
                }
                catch (Exception exception)
                {
                    Logging.Add(exception.Message, MessageLevel.Exception);
                }
            }
        }

        /// <summary>Uninitializes an AdapterManager</summary>
        private void UninitializeAdapterManager(AdapterManager adapterManager)
        {
            // Does nothing for a manager that was never initialized or was already uninitialized.
            if (!adapterManager.IsInitialized) return;

            // The lock is held across the unregister calls, so a concurrent
            // InitializeAdapterManager cannot add a handle for this manager in the middle of the
            // walk.
            Monitor.Enter(adapterManagerRegistrations);
            try
            {
                // A manager holds a handle for each interface Guid it reported. The walk is over a
                // copy, because removing an entry invalidates the dictionary enumerator.
                foreach (KeyValuePair<System.IntPtr, AdapterManager> pair in new List<KeyValuePair<System.IntPtr, AdapterManager>>(adapterManagerRegistrations))
                {
                    if (pair.Value==adapterManager)
                    {
                        TalriTro.WindowsAPI.HardwareWatcher.UnregisterDeviceInterface(pair.Key);
                        adapterManagerRegistrations.Remove(pair.Key);
                    }
                }
            }
            finally
            {
                Monitor.Exit(adapterManagerRegistrations);
            }
            // Cleared so that a later ManageAdapters change to true runs InitializeAdapterManager
            // again and re-registers.
            adapterManager.IsInitialized=false;
        }

        /// <summary>Initializes an AdapterManager</summary>
        private void InitializeAdapterManager(AdapterManager adapterManager)
        {
            IntPtr registrationHandle;
            List<SystemDevice> systemDevices = null;

            // Both InitializeAdapterManagers and the property handler call this; the flag stops a
            // second enumeration and a second set of registrations.
            if (adapterManager.IsInitialized)  return;

            Logging.Add(String.Format("HardwareManager.InitializeAdapterManager: Initializing {0}...", adapterManager.GetType()), MessageLevel.Debug);
            // For each Guid, present devices are turned into adapters first and only then is the
            // Guid registered for hardware events.
            foreach (Guid deviceInterfaceGuid in adapterManager.GetSupportedDevices())
            {
                try
                {
                    Logging.Add(String.Format("HardwareManager.InitializeAdapterManager: Search for devices with interface Guid: {0}", deviceInterfaceGuid), MessageLevel.Debug);
                    // Only devices currently present are returned, so unplugged devices create no
                    // adapter here.
                    systemDevices = SetupApi.GetSystemDevices(deviceInterfaceGuid, HardwarePresent.PresentOnly);
                    Logging.Add(String.Format("HardwareManager.InitializeAdapterManager: Found {0} devices which match the specified device interface guid", systemDevices.Count), MessageLevel.Debug);

                    foreach (SystemDevice systemDevice in systemDevices)
                    {
                        Logging.Add(String.Format("HardwareManager.InitializeAdapterManager: Found Device: {0}", systemDevice.DeviceDescription), MessageLevel.Debug);
                        Logging.Add(String.Format("DevicePath         : {0}", systemDevice.DevicePath), MessageLevel.Debug);
                        Logging.Add(String.Format("DeviceInstanceId   : {0}", systemDevice.DeviceInstanceId), MessageLevel.Debug);
                        Logging.Add(String.Format("DeviceAvailibility : {0}", systemDevice.DeviceAvailibility), MessageLevel.Debug);

                        FindOrCreateAdapter(adapterManager, systemDevice);
                    }

                    Logging.Add(String.Format("HardwareManager.InitializeAdapterManager: Registering Device Interface Guid for Hardware Events: {0}...", deviceInterfaceGuid), MessageLevel.Debug);
                    registrationHandle=TalriTro.WindowsAPI.HardwareWatcher.RegisterDeviceInterface(deviceInterfaceGuid, new HardwareWatcherEventDelegate(this.HardwareWatcherEvent));
                    // A zero handle means registration failed: the Guid is logged and skipped, but
                    // adapters created above for it remain.
                    if (registrationHandle==IntPtr.Zero)
                    {
                        Logging.Add(String.Format("Failed to register for Device Interface: {0}", deviceInterfaceGuid.ToString()), MessageLevel.Exception);
                        continue;
                    }
                    Monitor.Enter(adapterManagerRegistrations);
                    try
                    {
                        // Dictionary.Add throws on a duplicate handle; the outer catch logs it and
                        // moves on to the next Guid.
                        adapterManagerRegistrations.Add(registrationHandle, adapterManager);
                    }
                    finally
                    {
                        Monitor.Exit(adapterManagerRegistrations);
                    }
                }
                catch (Exception exception)
                {
                    // A failure for one Guid does not stop the remaining Guids.
                    Logging.Add(exception);
                }
            }
            // Set even when some Guids failed, so those Guids are not retried unless the manager
            // is uninitialized first.
            adapterManager.IsInitialized = true;
        }

        /// <summary>Looks for an existing AdapterManager and if it is not found it will create it.</summary>
        /// <param name="derivedAdapterManagerType">Type of manager to look/create for</param>
        /// <returns>The AdapterManager of the type that was found or that has been created</returns>
        private AdapterManager FindOrCreateAdapterManager(Type derivedAdapterManagerType)
        {
            // Argument checks run before any lookup, so a null or non-AdapterManager type never
            // reaches ReplicationManager or Activator.
            if (derivedAdapterManagerType==null) throw new ArgumentNullException("derivedAdapterManagerType");
            if (!(typeof(AdapterManager).IsAssignableFrom(derivedAdapterManagerType)))  throw new ArgumentException("derivedAdapterManagerType is not a Valid AdapterManager derived type.");

            AdapterManager foundAdapterManager = null;

            // An existing replicated instance of the type is reused; only when none is found is
            // one created, with a single true argument, and added to AdapterManagers.
            foundAdapterManager = ReplicationManager.GetItem(derivedAdapterManagerType) as AdapterManager;
            if (foundAdapterManager == null)
            {
                Logging.Add(String.Format("AdapterManager was not found in our replicated list, creating: {0}", derivedAdapterManagerType), MessageLevel.Debug);
                foundAdapterManager = Activator.CreateInstance(derivedAdapterManagerType, new object[] { true }) as AdapterManager;
                base.AdapterManagers.Add(foundAdapterManager);
            }

            // Each call adds one more subscription, and InitializeAdapterManagers makes one call
            // per manager type.
            foundAdapterManager.OnCachedPropertyUpdate += new EventHandler<PropertyUpdateEventArgs>(adapterManager_OnCachedPropertyUpdate);
            InitializeAdapterManagerObjects(foundAdapterManager);
            return (foundAdapterManager);
        }

        /// <summary>Initalizes objects owned by the adapterManager.</summary>
        private void InitializeAdapterManagerObjects(AdapterManager adapterManager)
        {
            //Set up current Adapter Protocols
            try
            {
                // Existing contents are copied under the list lock first; the ListUpdated
                // subscriptions below then carry later additions and removals.
                adapterManager.AdapterProtocols.Lock();
                foreach (AdapterProtocol aAdapterProtocol in adapterManager.AdapterProtocols)
                {
                    // AddAdapterProtocol skips protocols already in the list, so copying again is
                    // harmless.
                    WiCenterDaemon.HardwareManager.AddAdapterProtocol(aAdapterProtocol);
                }
            }
            finally
            {
                adapterManager.AdapterProtocols.UnLock();
            }

            //Set up current WirelessProtocols
            try
            {
                adapterManager.WirelessProtocols.Lock();
                foreach (WirelessProtocol aWirelessProtocol in adapterManager.WirelessProtocols)
                {
                    // RemoteDeviceManager.AddWirelessProtocol also skips protocols it already
                    // holds.
                    WiCenterDaemon.RemoteDeviceManager.AddWirelessProtocol(aWirelessProtocol);
                }
            }
            finally
            {
                adapterManager.WirelessProtocols.UnLock();
            }

            //Register for Adapter and WirelessProtocol Events
            adapterManager.WirelessProtocols.ListUpdated += new EventHandler<ReplicatedList<WirelessProtocol>.ReplicatedListUpdatedEventArgs>(WirelessProtocols_ListUpdated);
            // Subscribed after the copy, so these handlers only see changes made from here on.
            adapterManager.AdapterProtocols.ListUpdated += new EventHandler<ReplicatedList<AdapterProtocol>.ReplicatedListUpdatedEventArgs>(AdapterProtocols_ListUpdated);
        }

        /// <summary>
        /// The Contains check keeps the list free of duplicates when the same protocol is reported
        /// more than once.
        /// </summary>
        private void AddAdapterProtocol(AdapterProtocol adapterProtocol)
        {
            if (!AdapterProtocols.Contains(adapterProtocol))
                AdapterProtocols.Add(adapterProtocol);
        }

        /// <summary>
        /// Removing a protocol that is not in the list does nothing.
        /// </summary>
        private void RemoveAdapterProtocol(AdapterProtocol adapterProtocol)
        {
            if (AdapterProtocols.Contains(adapterProtocol))
                AdapterProtocols.Remove(adapterProtocol);
        }

        /// <summary>
        /// Returns default(RegionIdentifier) when the key or the Region value is missing, when the
        /// value is not an integer type such as a string, or when reading throws.
        /// </summary>
        private RegionIdentifier CurrentRegion
        {
            get
            {
                Microsoft.Win32.RegistryKey key = null;
                object regionValue = null;
                RegionIdentifier foundRegion= default(RegionIdentifier);

                try
                {
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\TalriTro\\WiCenterService");
                    if (key!=null)
                    {
                        regionValue=key.GetValue("Region");
                        if (regionValue!=null)
                        {
                            if ((regionValue is UInt32) || (regionValue is Int32))
                            {
                                // Enum.ToObject does not check that the number is a defined
                                // member, so any integer stored in the registry becomes a
                                // RegionIdentifier.
                                foundRegion=(RegionIdentifier)Enum.ToObject(typeof(RegionIdentifier), (int)regionValue);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Logging.Add(exception);
                }
                finally
                {
                    // The key is closed in finally, on both the success and the exception path.
                    if (key!=null) key.Close();
                    key=null;
                }
                return(foundRegion);
            }
        }

        private void AdapterProtocols_ListUpdated(object sender, ReplicatedList<AdapterProtocol>.ReplicatedListUpdatedEventArgs e)
        {
            if (_alreadyDisposed) return;
            // Update kinds other than ItemAdded and ItemRemoved are ignored.
            if (e.ListUpdate==ReplicatedListUpdateEnum.ItemAdded)  AddAdapterProtocol(e.Item);
            else if (e.ListUpdate==ReplicatedListUpdateEnum.ItemRemoved)  RemoveAdapterProtocol(e.Item);
        }

        /// <summary>Handles Wireless Protocol List updates for all currently managed Adapter Managers</summary>
        /// <param name="sender">Sender (or ListManager), may be null</param>
        /// <param name="e">Event arguments, including the WirelessProtocol and the ListUpdated event that took place on the Wireless Protocol</param>
        private void WirelessProtocols_ListUpdated(object sender, ReplicatedList<WirelessProtocol>.ReplicatedListUpdatedEventArgs e)
        {
            // Keeps RemoteDeviceManager's list in step with every manager this class subscribed to
            // in InitializeAdapterManagerObjects.
            if (_alreadyDisposed) return;

            //A new WirelessProtocol has been discovered
            if (e.ListUpdate==ReplicatedListUpdateEnum.ItemAdded)
            {
                WiCenterDaemon.RemoteDeviceManager.AddWirelessProtocol(e.Item);
            }
            //A WirelessProtocol is no longer active 
            else if (e.ListUpdate == ReplicatedListUpdateEnum.ItemRemoved)
            {
                WiCenterDaemon.RemoteDeviceManager.RemoveWirelessProtocol(e.Item);
            }
        }

        /// <summary>Handles a "cached property change" for an server AdapterManager. This method will handle propert changes of interest, i.e. Start Management or Stop Management properties</summary>
        /// <param name="sender">The AdapterManager whose property has changed</param>
        /// <param name="e">Event arguments, including the identifier of the property that has changed</param>
        private void adapterManager_OnCachedPropertyUpdate( Object sender, PropertyUpdateEventArgs e)
        {
            // This handler tests base.Destroyed rather than _alreadyDisposed.
            if (base.Destroyed) return;

            AdapterManager changedAdapterManager=sender as AdapterManager;
            try
            {
                // Updates whose identifier is not an AdapterManagerProperties value, and
                // properties other than ManageAdapters, are ignored.
                if (e.PropertyIdentifier is AdapterManager.AdapterManagerProperties)
                {
                    AdapterManager.AdapterManagerProperties managerProperty = (AdapterManager.AdapterManagerProperties)e.PropertyIdentifier;
                    if (managerProperty == AdapterManager.AdapterManagerProperties.ManageAdapters)
                    {
                        // True runs the same start sequence as InitializeAdapterManagers; false
                        // stops management and releases the manager's notification handles, while
                        // adapters and protocols already created stay in the lists.
                        if (changedAdapterManager.ManageAdapters)
                        {
                            changedAdapterManager.OnManageAdaptersStarted();
                            //Set up auto connect
                            WiCenterDaemon.NetworkAutoConnectManager.InitializeAutoConnectManager(changedAdapterManager);
                            //Make sure the adapter manager is in a managed state
                            changedAdapterManager.StartManagement();
                            //Initialize|Create the objects owned by the adapter manager
                            InitializeAdapterManager(changedAdapterManager);
                        }
                        else
                        {
                            changedAdapterManager.OnManageAdaptersStopped();

                            //Make sure the adapter manager is in a non managed state
                            changedAdapterManager.StopManagement();
                            //uninitialize the non managed adapter managers
                            UninitializeAdapterManager(changedAdapterManager);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any failure in starting or stopping is logged here and not passed back to the
                // object that raised the update.
                Logging.Add(exception);
            }
        }

        /// <summary>This method will handle hardware events that occur on the system that may be of interest (i.e. new hardware has been detected, and so on</summary>
        private void HardwareWatcherEvent(HardwareWatcherEventArgs args)
        {
            // Runs when a registered device interface reports an event; after disposal every event
            // is ignored.
            if (_alreadyDisposed) return;

            AdapterServer currentAdapter = null;
            AdapterManager foundAdapterManager = null;
            SystemDevice foundSystemDevice = null;

            TalriTro.Log.Logging.Add(String.Format("HardwareManager.HardwareWatcherEvent: {0}:{1}:{2}", args.DeviceEvent, args.DeviceInterface, args.DevicePath), MessageLevel.Debug);
            // Only arrivals are mapped through the registration handle to a manager; every other
            // event is matched by device path to an adapter that already exists.
            if (args.DeviceEvent == NotifyDeviceEvent.DeviceArrival)
            {
                //Find the AdapterManager for the Registration Handle
                // The map is read once, because Dispose may null the field meanwhile.
                Dictionary<IntPtr, AdapterManager> registrations = this.adapterManagerRegistrations;
                if (registrations == null) return;
                Monitor.Enter(registrations);
                try
                {
                    // TryGetValue leaves foundAdapterManager null for an unknown handle, which
                    // leads to the warning below.
                    registrations.TryGetValue(args.RegistrationHandle, out foundAdapterManager);
                }
                finally
                {
                    Monitor.Exit(registrations);
                }

                if (foundAdapterManager != null)
                {
                    //Now we need to find the SystemDevice for the Adapter
                    //try max number of retries and then get out !!
                    for (int tryno = 0; tryno < 5; tryno++)
                    {
                        TalriTro.Log.Logging.Add("HardwareManager.HardwareWatcherEvent: Attempting to find Adapter...", MessageLevel.Debug);
                        foundSystemDevice = SetupApi.GetSystemDevice(args.DeviceInterface, args.DevicePath, HardwarePresent.PresentOnly);
                        if (foundSystemDevice != null)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(50);
                    }
                    if (foundSystemDevice != null)
                    {
                        TalriTro.Log.Logging.Add("HardwareManager.HardwareWatcherEvent: Successfully found the Adapter...", MessageLevel.Debug);

                        //Find the matching Adapter
                        FindOrCreateAdapter(foundAdapterManager, foundSystemDevice);
                    }
                    else
                    {
                        Logging.Add("HardwareManager.HardwareWatcherEvent: Unable to find SystemDevice for specified Hardware Event", MessageLevel.Warning);
                    }
                }
                else
                {
                    Logging.Add("HardwareManager.HardwareWatcherEvent: Unable to find AdapterManager for specified Hardware event", MessageLevel.Warning);
                }
            }
            else
            {
                //Find the Associated adapter
                currentAdapter = FindAdapter(args.DevicePath);
                // Non-arrival events never create an adapter; an event for an unknown path is only
                // logged.
                if (currentAdapter != null)
                {
                    // The adapter itself decides how to react to the event kind, such as a
                    // removal.
                    currentAdapter.HandleDeviceNotification(args.DeviceEvent);
                }
                else
                {
                    Logging.Add("HardwareManager.HardwareWatcherEvent: Unable to find Adapter for the specified hardware event", MessageLevel.Warning);
                }
            }
        }
    }
}
