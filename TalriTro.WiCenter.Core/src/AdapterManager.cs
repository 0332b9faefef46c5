using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using TalriTro.WiCenter.Core.Interfaces;
using TalriTro.Replication;
using TalriTro.Log;


namespace TalriTro.WiCenter.Core
{
    /// <summary>
    /// Abstract implementation of a Manager of Adapters.
    /// </summary>
    [DebuggerDisplay("{GetType().Name}")]
    public abstract class AdapterManager : ReplicationBase
    {
        /// <summary>
        /// Defines the complete set of Replication IDs for the <see
        /// cref="AdapterManager">AdapterManager</see> class.
        /// </summary>
        [ReplicationIdentifier("B36E48EC-172D-4548-92C8-2A6752B36E47")]
        public enum AdapterManagerMethods
        {
            /// <summary>
            /// Represents the ID of the GetAdapters method.
            /// </summary>
            GetAdapters,

            /// <summary>
            /// Represents the ID of the GetAdaptersState method.
            /// </summary>
            GetAdaptersState,

            /// <summary>
            /// Represents the ID of the StartCTMScan method.
            /// </summary>
            StartCTMScan,

            /// <summary>
            /// Represents the ID of the ConnectToMe method.
            /// </summary>
            ConnectToMe,

            /// <summary>
            /// Represents the ID of the InitiateRemoteDeviceSearch method.
            /// </summary>
            InitiateRemoteDeviceSearch,

            /// <summary>
            /// Represents the ID of the CancelRemoteDeviceSearch method.
            /// </summary>
            CancelRemoteDeviceSearch,

            /// <summary>
            /// Represents the ID of the StartManagement method.
            /// </summary>
            StartManagement,

            /// <summary>
            /// Represents the ID of the StopManagement method.
            /// </summary>
            StopManagement,

            /// <summary>
            /// Represents the ID of the EnableAirplaneMode method.
            /// </summary>
            EnableAirplaneMode,

            /// <summary>
            /// Represents the ID of the DisableAirplaneMode method.
            /// </summary>
            DisableAirplaneMode
        }

        /// <summary>
        /// Defines the complete set of Replication IDs for the <see
        /// cref="AdapterManager">AdapterManager</see> class.
        /// </summary>
        [ReplicationIdentifier("DAD9CF22-7F56-4930-BE57-51810AF8E649")]
        public enum AdapterManagerEvents
        {
            /// <summary>
            /// Represents the ID of the DiscoveryInitiatedEvent event.
            /// </summary>
            DiscoveryInitiatedEvent,

            /// <summary>
            /// Represents the ID of the DiscoveryCompletedEvent event.
            /// </summary>
            DiscoveryCompletedEvent
        }

        /// <summary>
        /// Defines the complete set of Replication IDs for the <see
        /// cref="AdapterManager">AdapterManager</see> class.
        /// </summary>
        [ReplicationIdentifier("FF121DE9-532C-4d93-8259-E7776E8BE8B4")]
        public enum AdapterManagerProperties
        {
            /// <summary>
            /// Represents the ID of the Adapters property.
            /// </summary>
            Adapters,

            /// <summary>
            /// Represents the ID of the AdapterProtocols property.
            /// </summary>
            AdapterProtocols,

            /// <summary>
            /// Represents the ID of the WirelessProtocols property.
            /// </summary>
            WirelessProtocols,

            /// <summary>
            /// Represents the ID of the ManageAdapters property.
            /// </summary>
            ManageAdapters,

            /// <summary>
            /// Represents the ID of the ManagerState property.
            /// </summary>
            ManagerState,

            /// <summary>
            /// Represents the ID of the AirplaneModeState property.
            /// </summary>
            AirplaneModeState,

            /// <summary>
            /// Represents the ID of the SupportsAutoConnections property.
            /// </summary>
            SupportsAutoConnections ,

            /// <summary>
            /// Represents the ID of the Region property.
            /// </summary>
            Region
        }

        /// <summary>
        /// Flag that specifies if this object has already been disposed.
        /// </summary>
        private bool _alreadyDisposed;

        #region Properties

        /// <summary>
        /// Gets the replicated list of Wireless Protocols.
        /// </summary>
        [ReplicationProperty(AdapterManagerProperties.WirelessProtocols, IsPersistant = true)]
        public ReplicatedList<WirelessProtocol> WirelessProtocols
        {
            get { return GetProperty<ReplicatedList<WirelessProtocol>>(AdapterManagerProperties.WirelessProtocols); }
        }

        /// <summary>
        /// Gets the replicated list of Adapters.
        /// </summary>
        [ReplicationProperty(AdapterManagerProperties.Adapters, IsPersistant = true)]
        public ReplicatedList<Adapter> Adapters
        {
            get { return GetProperty<ReplicatedList<Adapter>>(AdapterManagerProperties.Adapters); }
        }


        /// <summary>
        /// Gets the replicated list of Adapter Protocols.
        /// </summary>
        [ReplicationProperty(AdapterManagerProperties.AdapterProtocols, IsPersistant = true)]
        public ReplicatedList<AdapterProtocol> AdapterProtocols
        {
            get { return GetProperty<ReplicatedList<AdapterProtocol>>(AdapterManagerProperties.AdapterProtocols); }
        }


        /// <summary>
        /// Determines whether or not the AdapterManager is to manage Adapter Protocols.
        /// </summary>
        [DefaultValue(true)]
        [ReplicationProperty(AdapterManagerProperties.ManageAdapters, IsPersistant = true)]
        virtual public bool ManageAdapters
        {
            get { return GetProperty<bool>(AdapterManagerProperties.ManageAdapters); }
            set { SetProperty(AdapterManagerProperties.ManageAdapters, value); }
        }


        /// <summary>
        /// Gets the state of the Manager.
        /// </summary>
        [DefaultValue(AdapterManagerState.Stopped)]
        [ReplicationProperty(AdapterManagerProperties.ManagerState)]
        virtual public AdapterManagerState ManagerState
        {
            get { return GetProperty<AdapterManagerState>(AdapterManagerProperties.ManagerState); }
            protected set { SetProperty(AdapterManagerProperties.ManagerState, value); }
        }


        /// <summary>
        /// Gets the Airplane mode state.
        /// </summary>
        [ReplicationProperty(AdapterManagerProperties.AirplaneModeState, IsPersistant=true)]
        [DefaultValue(AirplaneMode.AirplaneModeDisabled)]
        virtual public AirplaneMode AirplaneModeState
        {
            get { return GetProperty<AirplaneMode>(AdapterManagerProperties.AirplaneModeState); }
            protected set { SetProperty(AdapterManagerProperties.AirplaneModeState, value); }
        }


        /// <summary>
        /// Gets whether automatic connections are supported.
        /// </summary>
        [DefaultValue(false)]
        [ReplicationProperty(AdapterManagerProperties.SupportsAutoConnections)]
        public bool SupportsAutoConnections
        {
            get { return GetProperty<bool>(AdapterManagerProperties.SupportsAutoConnections); }
            protected set { SetProperty(AdapterManagerProperties.SupportsAutoConnections, value); }
        }


        /// <summary>
        /// Gets the region.
        /// </summary>
        [ReplicationProperty(AdapterManagerProperties.Region)]
        [DefaultValue(RegionIdentifier.Global)]
        public RegionIdentifier Region
        {
            get { return GetProperty<RegionIdentifier>(AdapterManagerProperties.Region); }
            protected internal set { SetProperty(AdapterManagerProperties.Region, value); }
        }

        #endregion

        #region Replicated Methods

        /// <summary>
        /// Allows the initialization of a desktop to desktop transfer
        /// </summary>
        [ReplicationMethod(AdapterManagerMethods.InitiateRemoteDeviceSearch)]
        virtual public WiCenterResultCode InitiateRemoteDeviceSearch()
        {
            // Starts as OperationFailed, so a disposed manager or an endpoint that is neither
            // Client nor Server returns failure.
            WiCenterResultCode ResultCode = WiCenterResultCode.OperationFailed;

            if (!_alreadyDisposed)
            {
                // On a client the call is forwarded through Invoke and the server's result is
                // returned; only the server touches the protocols.
                if (ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Client)
                {
                    ResultCode = Invoke<WiCenterResultCode>(AdapterManagerMethods.InitiateRemoteDeviceSearch);
                }
                else if (ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Server)
                {
                    try
                    {
                        // The list stays locked for the whole loop so it cannot change
                        // mid-enumeration; UnLock in the finally releases it even when the loop
                        // throws.
                        AdapterProtocols.Lock();

                        foreach (AdapterProtocol protocol in AdapterProtocols)
                        {
                            // Each protocol has its own try, so one failing protocol is logged and
                            // the others are still asked to search.
                            try
                            {
                                // Only Enabled protocols are used. A protocol that is both
                                // IDiscoverable and IAllowConnectable gets the search only, not
                                // SetConnectable(true).
                                if (protocol.InitializationState == AdapterProtocolInitializationState.Enabled)
                                {
                                    if (protocol is IDiscoverable)
                                         (protocol as IDiscoverable).InitiateRemoteDeviceSearch();
                                    else if (protocol is IAllowConnectable)
                                        ((IAllowConnectable)protocol).SetConnectable(true);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logging.Add(ex);
                            }
                        }

                        // Success is reported once the loop finishes, even if single protocols
                        // threw; those failures reach only the log.
                        ResultCode = WiCenterResultCode.Success;
                    }
                    catch (Exception ex)
                    {
                        // Failures outside the per-protocol handling, such as from Lock, leave
                        // ResultCode at OperationFailed.
                        Logging.Add(ex);
                    }
                    finally
                    {
                        AdapterProtocols.UnLock();
                    }
                }
            }

            return ResultCode;
        }


        /// <summary>
        /// Starts a Connect-To-Me scan.
        /// </summary>
        [ReplicationMethod(AdapterManagerMethods.StartCTMScan)]
        virtual public WiCenterResultCode StartCTMScan()
        {
            // Same result rules as InitiateRemoteDeviceSearch: failure when disposed or on an
            // unknown endpoint.
            WiCenterResultCode ResultCode = WiCenterResultCode.OperationFailed;

            if (!_alreadyDisposed)
            {
                if (ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Client)
                {
                    ResultCode = Invoke<WiCenterResultCode>(AdapterManagerMethods.StartCTMScan);
                }
                else if (ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Server)
                {
                    try
                    {
                        AdapterProtocols.Lock();

                        foreach (AdapterProtocol protocol in AdapterProtocols)
                        {
                            try
                            {
                                switch (protocol.InitializationState)
                                {
                                }
                            }
                            catch (Exception ex)
                            {
                                Logging.Add(ex);
                            }
                        }

                        ResultCode = WiCenterResultCode.Success;
                    }
                    catch (Exception ex)
                    {
                        Logging.Add(ex);
                    }
                    finally
                    {
                        AdapterProtocols.UnLock();
                    }
                }
            }

            return ResultCode;
        }


        /// <summary>
        /// Allows connection to a remote device.
        /// </summary>
        [ReplicationMethod(AdapterManagerMethods.ConnectToMe)]
        virtual public WiCenterResultCode ConnectToMe(UInt16 devAddress, byte bandGroup, byte TFC, byte assocMethod, string friendlyName, byte[] EUI48)
        {
            WiCenterResultCode ResultCode = WiCenterResultCode.OperationFailed;

            if (!_alreadyDisposed)
            {
                if (ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Client)
                {
                    // All six arguments are forwarded in this order, so the server side must
                    // receive them in the same order.
                    ResultCode = Invoke<WiCenterResultCode>(AdapterManagerMethods.ConnectToMe, devAddress, bandGroup, TFC, assocMethod, friendlyName, EUI48);
                }
                else if (ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Server)
                {
                    try
                    {
                        AdapterProtocols.Lock();

                        foreach (AdapterProtocol protocol in AdapterProtocols)
                        {
                            try
                            {
                                switch (protocol.InitializationState)
                                {
                                }
                            }
                            catch (Exception ex)
                            {
                                Logging.Add(ex);
                            }
                        }

                        ResultCode = WiCenterResultCode.Success;
                    }
                    catch (Exception ex)
                    {
                        Logging.Add(ex);
                    }
                    finally
                    {
                        AdapterProtocols.UnLock();
                    }
                }
            }

            return ResultCode;
        }


        /// <summary>
        /// Allows a desktop to desktop search to be canceled.
        /// </summary>
        [ReplicationMethod(AdapterManagerMethods.CancelRemoteDeviceSearch)]
        virtual public WiCenterResultCode CancelRemoteDeviceSearch()
        {
            WiCenterResultCode ResultCode = WiCenterResultCode.OperationFailed;

            if (!_alreadyDisposed)
            {
                if (ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Client)
                {
                    ResultCode = Invoke<WiCenterResultCode>(AdapterManagerMethods.CancelRemoteDeviceSearch);
                }
                else if (ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Server)
                {
                    // Works on ToArray copies of Adapters and of each adapter's Protocols, so list
                    // changes during the loop do not affect the enumeration.
                    try
                    {
                        // loop thru the adapters
                        foreach (Adapter adapter in Adapters.ToArray())
                        {
                            // A failure skips the remaining protocols of that adapter only; the
                            // other adapters are still processed.
                            try
                            {
                                // loop thru adapter protocols
                                foreach (AdapterProtocol protocol in adapter.Protocols.ToArray())
                                {
                                    // Mirrors InitiateRemoteDeviceSearch: an IDiscoverable
                                    // protocol cancels its search, otherwise an IAllowConnectable
                                    // one is made not connectable again.
                                    if (protocol.InitializationState == AdapterProtocolInitializationState.Enabled)
                                    {
                                        if (protocol is IDiscoverable)
                                            (protocol as IDiscoverable).CancelRemoteDeviceSearch();
                                        else if (protocol is IAllowConnectable)
                                            ((IAllowConnectable)protocol).SetConnectable(false);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logging.Add(ex);
                            }
                        }

                        ResultCode = WiCenterResultCode.Success;
                    }
                    catch (Exception ex)
                    {
                        Logging.Add(ex);
                    }
                }
            }

            return ResultCode;
        }
        #endregion

        #region ReplicatedMethods RAISED By ClientEvents

        /// <summary>
        /// STart the Adapter Manager
        /// </summary>
        [ReplicationMethod(AdapterManagerMethods.StartManagement)]
        virtual public WiCenterResultCode StartManagement()
        {
            // Always forwards through Invoke, with no endpoint or disposed check, and returns
            // whatever result comes back.
            return Invoke<WiCenterResultCode>(AdapterManagerMethods.StartManagement);
        }

        /// <summary>
        /// Stop the AdapterManager
        /// </summary>
        [ReplicationMethod(AdapterManagerMethods.StopManagement)]
        virtual public WiCenterResultCode StopManagement()
        {
            return Invoke<WiCenterResultCode>(AdapterManagerMethods.StopManagement);
        }


        /// <summary>
        /// Enables Airplane mode.
        /// </summary>
        [ReplicationMethod(AdapterManagerMethods.EnableAirplaneMode)]
        virtual public void EnableAirplaneMode()
        {
            // Returns nothing, so the caller gets no result code for the change, unlike
            // StartManagement.
            Invoke(AdapterManagerMethods.EnableAirplaneMode);
        }

        /// <summary>
        /// Disables Airplane mode.
        /// </summary>
        [ReplicationMethod(AdapterManagerMethods.DisableAirplaneMode)]
        virtual public void DisableAirplaneMode()
        {
            Invoke(AdapterManagerMethods.DisableAirplaneMode);
        }
        #endregion

        #region ReplicatedEvents

        /// <summary>
        /// Synonymous of AdapterProtocol.DiscoveryInitiatedEvent happening on any protocol.
        /// </summary>
        [ReplicationEventAttribute(AdapterManagerEvents.DiscoveryInitiatedEvent)]
        public event ReplicationEventHandler<DiscoveryInitiatedArgs> DiscoveryInitiatedEvent;


        /// <summary>
        /// Synonymous of AdapterProtocol.DiscoveryCompletedEvent happening on any protocol.
        /// </summary>
        [ReplicationEventAttribute(AdapterManagerEvents.DiscoveryCompletedEvent)]
        public event ReplicationEventHandler<DiscoveryCompletedArgs> DiscoveryCompletedEvent;

        #endregion

        #region IDisposable
        /// <summary>
        /// Cleans up managed and unmanaged resources (optional override).
        /// </summary>
        /// <param name="isDisposing"></param>
        protected override void Dispose(bool isDisposing)
        {
            // Only the first disposing call cleans up; a call with isDisposing false skips the
            // lists, and base.Dispose runs in every case.
            if (isDisposing == true && _alreadyDisposed == false)
            {
                // Set before the cleanup, so members that check the flag stop working even if the
                // cleanup below throws.
                _alreadyDisposed = true;

                try
                {
                    // Unhooked before the lists are cleared, so no update raised by clearing
                    // reaches the handler. Protocols keep their own subscriptions, but those
                    // handlers return early once the flag is set.
                    AdapterProtocols.ListUpdated -= AdapterProtocols_ListUpdated;

                    // Destroy our Lists.
                    Adapters.Clear();
                    AdapterProtocols.Clear();
                    WirelessProtocols.Clear();

                }
                catch (Exception exc)
                {
                    // A failing cleanup step is logged and does not prevent base.Dispose.
                    Logging.Add(exc);
                }
            }

            base.Dispose(isDisposing);
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        protected AdapterManager()
        {
            // Nothing to do
        }
        #endregion

        /// <summary>
        /// A plain field rather than a replicated property; it starts false and is read and written
        /// only inside this assembly.
        /// </summary>
        internal bool IsInitialized
        {
            get { return _isInitialized; }
            set { _isInitialized = value; }
        }
        private bool _isInitialized = false;

        /// <summary>
        /// Empty hooks that subclasses in this assembly may override.
        /// </summary>
        internal virtual void OnManageAdaptersStopped()
        {
        }

        internal virtual void OnManageAdaptersStarted()
        {
        }


        /// <summary>
        /// Gets the device interface Guids of the hardware this manager handles.
        /// </summary>
        public abstract Guid[] GetSupportedDevices();

        /// <summary>
        /// Fills protocols with the protocols this manager makes for a new adapter; returns false
        /// when the manager does not take the adapter.
        /// </summary>
        public abstract bool HandleAdapterCreation(Adapter adapter, ref List<AdapterProtocol> protocols);


        /// <summary>
        /// Null throws ArgumentNullException. ParentManager is set even when the protocol is
        /// already listed, and a duplicate is never added twice. On the server the ListUpdated
        /// handler hooks the protocol's events when it is reported as Added.
        /// </summary>
        internal void HandleAdapterProtocolCreation(AdapterProtocol protocol)
        {
            if (protocol == null)
            {
                throw new ArgumentNullException("protocol");
            }

            // make sure that parent for this item is pointing to this.
            protocol.ParentManager = this;

            if (AdapterProtocols.Contains(protocol) == false)
            {
                AdapterProtocols.Add(protocol);
            }
        }


        /// <summary>
        /// Returns silently once disposed. A null wirelessProtocol throws NullReferenceException at
        /// the assignment, and a duplicate only has its parent reset.
        /// </summary>
        internal void HandleWirelessRadioCreation(WirelessProtocol wirelessProtocol, AdapterProtocol parent)
        {
            if (_alreadyDisposed == true)
            {
                return;
            }

            // make sure that parent for this item is pointing to this.
            wirelessProtocol.ParentAdapterProtocol = parent;

            if (WirelessProtocols.Contains(wirelessProtocol) == false)
            {
                WirelessProtocols.Add(wirelessProtocol);
            }
        }


        /// <summary>
        /// Returns null when disposed or when no protocol has that address; the first match in list
        /// order wins.
        /// </summary>
        internal AdapterProtocol GetAdapterProtocol(MacAddress macAddress)
        {
            if (_alreadyDisposed == true)
            {
                return null;
            }

            AdapterProtocol result = null;

            try
            {
                AdapterProtocols.Lock();

                foreach (AdapterProtocol protocol in AdapterProtocols)
                {
                    if (protocol.DeviceAddress == macAddress)
                    {
                        result = protocol;
                        break;
                    }
                }
            }
            finally
            {
                AdapterProtocols.UnLock();
            }

            return result;
        }


        /// <summary>
        /// Returns all <see cref="AdapterProtocol"/> viz. PAN1394One Protocols with given <see
        /// cref="AdapterProtocolInitializationState"/>.
        /// </summary>
        /// <param name="state">Initialization state to be used as basis to return AdapterProtocols.</param>
        /// <returns>All <see cref="AdapterProtocol"/> with given <see
        /// cref="AdapterProtocolInitializationState"/>.</returns>
        public List<AdapterProtocol> GetAdapterProtocols(AdapterProtocolInitializationState state)
        {
            // Builds a new list under the lock. It is empty when nothing matches, and changing it
            // does not touch AdapterProtocols.
            List<AdapterProtocol> result = new List<AdapterProtocol>();

            try
            {
                AdapterProtocols.Lock();

                foreach (AdapterProtocol protocol in AdapterProtocols)
                {
                    if (protocol.InitializationState == state)
                    {
                        result.Add(protocol);
                    }
                }
            }
            finally
            {
                AdapterProtocols.UnLock();
            }

            return result;
        }

        /// <summary>
        /// An exact match on the state. Asking for Authenticated does not return Favorite or
        /// Ignored protocols, because each is its own value.
        /// </summary>
        public List<WirelessProtocol> GetWirelessProtocols(WirelessRadioAuthentication authenticationState)
        {
            List<WirelessProtocol> results = new List<WirelessProtocol>();
            try
            {
                WirelessProtocols.Lock();

                foreach (WirelessProtocol protocol in WirelessProtocols)
                {
                    if (protocol.AuthenticationState == authenticationState)
                    {
                        results.Add(protocol);
                    }
                }
            }
            finally
            {
                WirelessProtocols.UnLock();
            }

            return results;
        }

        /// <summary>
        /// Counts only Authenticated; Favorite and Ignored protocols are not included. The count is
        /// taken under the lock and can be out of date by the time it is used.
        /// </summary>
        public int NumberOfAuthenticatedWirelessProtocols
        {
            get
            {
                int count = 0;
                try
                {
                    WirelessProtocols.Lock();
                    foreach (WirelessProtocol protocol in WirelessProtocols)
                    {
                        if (protocol.AuthenticationState == WirelessRadioAuthentication.Authenticated)
                        {
                            count++;
                        }
                    }
                }
                finally
                {
                    WirelessProtocols.UnLock();
                }

                return count;
            }
        }

        /// <summary>
        /// Counts the protocols whose IsPresent is true at the moment of the call, taken under the
        /// lock.
        /// </summary>
        public int NumberOfPresentAdapterProtocols
        {
            get
            {
                int count = 0;
                try
                {
                    AdapterProtocols.Lock();
                    foreach (AdapterProtocol protocol in AdapterProtocols)
                    {
                        if (protocol.IsPresent)
                        {
                            count++;
                        }
                    }
                }
                finally
                {
                    AdapterProtocols.UnLock();
                }
                return count;
            }
        }

        /// <summary>
        /// Each get builds a new list under the lock, so callers can enumerate it without holding
        /// AdapterProtocols.
        /// </summary>
        public List<AdapterProtocol> PresentAdapterProtocols
        {
            get
            {
                List<AdapterProtocol> protocols = new List<AdapterProtocol>();

                try
                {
                    AdapterProtocols.Lock();
                    foreach (AdapterProtocol protocol in AdapterProtocols)
                    {
                        if (protocol.IsPresent)
                        {
                            protocols.Add(protocol);
                        }
                    }
                }
                finally
                {
                    AdapterProtocols.UnLock();
                }

                return protocols;
            }
        }

        /// <summary>
        /// Subscribed on the server only. Added hooks three protocol events and Removed unhooks the
        /// same three; other update kinds are ignored, so each hook must keep a matching unhook.
        /// </summary>
        private void AdapterProtocols_ListUpdated(
            object sender,
            ReplicatedList<AdapterProtocol>.ReplicatedListUpdatedEventArgs e)
        {
            if (_alreadyDisposed)
            {
                return;
            }

            switch (e.ListUpdate)
            {
                case ReplicatedListUpdateEnum.Added:
                    e.Item.Disposed += protocol_Disposed;
                    e.Item.DiscoveryCompletedEvent += protocol_DiscoveryCompletedEvent;
                    e.Item.DiscoveryInitiatedEvent += protocol_DiscoveryInitiatedEvent;
                    break;
                case ReplicatedListUpdateEnum.Removed:
                    e.Item.Disposed -= protocol_Disposed;
                    e.Item.DiscoveryCompletedEvent -= protocol_DiscoveryCompletedEvent;
                    e.Item.DiscoveryInitiatedEvent -= protocol_DiscoveryInitiatedEvent;
                    break;
            }
        }

        /// <summary>
        /// A disposed protocol is unhooked here even if it is never removed from the list; senders
        /// that are not AdapterProtocol are ignored.
        /// </summary>
        private void protocol_Disposed(object sender, EventArgs e)
        {
            AdapterProtocol protocol = sender as AdapterProtocol;
            if (protocol != null)
            {
                // make sure that all event listners are removed before the object is removed from list
                protocol.Disposed -= protocol_Disposed;
                protocol.DiscoveryCompletedEvent -= protocol_DiscoveryCompletedEvent;
                protocol.DiscoveryInitiatedEvent -= protocol_DiscoveryInitiatedEvent;
            }
        }

        /// <summary>
        /// Relays a protocol's event as the manager's own, with the same arguments, so listeners
        /// need to follow only the manager. Suppressed after disposal.
        /// </summary>
        private void protocol_DiscoveryInitiatedEvent(object sender, DiscoveryInitiatedArgs e)
        {
            if (_alreadyDisposed)
            {
                return;
            }

            RaiseEvent(AdapterManagerEvents.DiscoveryInitiatedEvent, e);
        }

        private void protocol_DiscoveryCompletedEvent(object sender, DiscoveryCompletedArgs e)
        {
            if (_alreadyDisposed)
            {
                return;
            }

            RaiseEvent(AdapterManagerEvents.DiscoveryCompletedEvent, e);
        }


        /// <summary>
        /// Called just after a given class has been fully replicated. 
        /// </summary>
        protected override void OnItemInitialized()
        {
            // Only the server hooks the list, so only the server relays protocol discovery events
            // through RaiseEvent. The hook is made before the base call.
            if (ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Server)
            {
                AdapterProtocols.ListUpdated += AdapterProtocols_ListUpdated;
            }

            base.OnItemInitialized();
        }

        /// <summary>
        /// Marks the Manager as started and starts management on the protocols of every
        /// present and enabled adapter.
        /// </summary>
        protected void HandleStartManagement()
        {
            if (_alreadyDisposed)
            {
                return;
            }

            // The state becomes Started before any protocol starts, and it stays Started if a
            // protocol throws.
            ManagerState = AdapterManagerState.Started;

            try
            {
                // Adapters is always locked first, then each adapter's Protocols; the inner
                // finally releases the inner lock before the outer one.
                Adapters.Lock();

                foreach (Adapter adapter in Adapters)
                {
                    // Only PresentEnabled adapters are started; NotFound, NotPresent,
                    // PresentDisabled and InFlux adapters are skipped.
                    if (adapter.Availability == AdapterAvailability.PresentEnabled)
                    {
                        try
                        {
                            adapter.Protocols.Lock();

                            foreach (AdapterProtocol protocol in adapter.Protocols)
                            {
                                // There is no catch here, so an exception stops the remaining
                                // adapters and goes to the caller after both locks are released.
                                protocol.StartManagement();
                            }
                        }
                        finally
                        {
                            adapter.Protocols.UnLock();
                        }
                    }
                }
            }
            finally
            {
                Adapters.UnLock();
            }
        }

        /// <summary>
        /// Stops management on every adapter protocol.
        /// </summary>
        protected void StopAdaptersManagement()
        {
            // Walks every entry in AdapterProtocols whatever its adapter's availability, and
            // leaves ManagerState unchanged.
            if (_alreadyDisposed)
            {
                return;
            }

            try
            {
                AdapterProtocols.Lock();

                foreach (AdapterProtocol protocol in AdapterProtocols)
                {
                    // Unlike HandleStartManagement, a failing protocol is logged and the rest are
                    // still stopped.
                    try
                    {
                        protocol.StopManagement();
                    }
                    catch (Exception ex)
                    {
                        Logging.Add(ex);
                    }
                }
            }
            finally
            {
                AdapterProtocols.UnLock();
            }
        }
    }
}
