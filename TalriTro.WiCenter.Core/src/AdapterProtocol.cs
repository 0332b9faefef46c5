using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using TalriTro;
using TalriTro.Utility;
using TalriTro.Replication;

namespace TalriTro.WiCenter.Core
{
    /// <summary>
    /// This class describes the common functionalities provided by a Wi-Fi <see cref="Adapter" />
    /// protocol.  This class cannot be instantiated.  It is up to the user to instantiate
    /// one of the specific protocol classes for which they require functionality.  
    /// </summary>
    /// <seealso cref="Adapter"/>
    /// <seealso cref="IEEE_80211_Adapter"/>
    /// <seealso cref="PANAdapter"/>
    /// <seealso cref="TalriTro.WiCenter.Core.AdapterProtocol" />
    public abstract class AdapterProtocol : ReplicationBase
    {
        /// <summary>
        /// Set once by Dispose and never cleared. Dispose checks it so its body runs only once, and
        /// ToString checks it so a disposed object returns an empty string instead of reading
        /// properties. No other member checks it, so properties and methods still run after
        /// disposal.
        /// </summary>
        bool _alreadyDisposed;
        
        /// <summary>
        /// ReplicationEventHandler to receive notice on DiscoveryInitiated.
        /// </summary>
        ReplicationEventHandler<DiscoveryInitiatedArgs>                        _discoveryInitiatedEvent;

        /// <summary>
        /// ReplicationEventHandler to receive notice on DiscoveryCompleted.
        /// </summary>
        ReplicationEventHandler<DiscoveryCompletedArgs>                        _discoveryCompletedEvent;

        /// <summary>
        /// Constructor to initialize an instance of the <see cref="AdapterProtocol" /> class.
        /// </summary>
        protected AdapterProtocol()
        {
        }

        /// <summary>
        /// Event that is raised when Discovery has been started on this Adapter.
        /// </summary>
        [ReplicationEvent(Events.DiscoveryInitiatedEvent)]
        public event ReplicationEventHandler<DiscoveryInitiatedArgs> DiscoveryInitiatedEvent
        {
            // Synchronized locks this instance for the whole accessor. Without it, a concurrent
            // add and remove could both read the old delegate, and one change would be lost. Every
            // event accessor in this class takes the same instance lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Delegate.Combine returns a new delegate and leaves the old one unchanged.
                // Combining with a null field gives value alone. Adding the same handler twice
                // makes it run twice.
                _discoveryInitiatedEvent = (ReplicationEventHandler<DiscoveryInitiatedArgs>)Delegate.Combine(_discoveryInitiatedEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                // Delegate.Remove drops the last occurrence of value and returns null when no
                // handlers remain. Removing a handler that was never added leaves the field
                // unchanged.
                _discoveryInitiatedEvent = (ReplicationEventHandler<DiscoveryInitiatedArgs>)Delegate.Remove(_discoveryInitiatedEvent, value);
            }
        }

        /// <summary>
        /// Event that is raised when Discovery has has finished on this Adapter.
        /// </summary>
        [ReplicationEvent(Events.DiscoveryCompletedEvent)]
        public event ReplicationEventHandler<DiscoveryCompletedArgs> DiscoveryCompletedEvent
        {
            // This shares the instance lock with the DiscoveryInitiatedEvent accessors, so changes
            // to the two events never run at the same time.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _discoveryCompletedEvent = (ReplicationEventHandler<DiscoveryCompletedArgs>)Delegate.Combine(_discoveryCompletedEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _discoveryCompletedEvent = (ReplicationEventHandler<DiscoveryCompletedArgs>)Delegate.Remove(_discoveryCompletedEvent, value);
            }
        }

        /// <summary>
        /// Disposes of the memory associated with an <see cref="AdapterProtocol" />.
        /// </summary>
        /// <param name="isDisposing">
        /// Boolean flag indicating whether or not the the object is being explicitly disposed. 
        /// If set to false then the destructor is becoming involved with the destruction of the
        /// object.
        /// </param>
        protected override void Dispose(bool isDisposing)
        {
            //Check to see if the item is already disposed
            if (_alreadyDisposed)
                return;
            
            // Handlers are dropped only on an explicit Dispose. On the finalizer path the fields
            // are left alone, because the delegates' targets may already have been finalized.
            if(isDisposing)
            {
                // Clearing both fields means this object no longer keeps the subscribers
                // reachable. A later add still succeeds, because the accessors do not check the
                // disposed flag.
                _discoveryInitiatedEvent = null;
                _discoveryCompletedEvent = null;
            }

            // The flag is set before base.Dispose, so a call back into Dispose during the base
            // cleanup returns at once instead of running twice.
            _alreadyDisposed = true;

            // This runs exactly once per instance, whatever the value of isDisposing.
            base.Dispose(isDisposing);
        }

        

        /// <summary>
        /// Gets a string representation of this Adapter object.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this <see cref="AdapterProtocol" />.
        /// </returns>
        /// <seealso cref="System.Object.ToString()"/>
        public override string ToString()
        {
            //Check if object has been disposed.
            if(_alreadyDisposed)
                return(String.Empty);
            // String.Format turns a null SystemName into an empty string, so this never returns
            // null.
            return(String.Format("{0}", SystemName));

        }    

        #region Replicated Stuff

        /// <summary>
        /// Enumeration of supported commands.
        /// </summary>
        [ReplicationIdentifier("7A5849BC-F1E3-4362-8529-BCB4CEFE826B")]
        public enum Methods
        {
            /// <summary>
            /// Members take implicit values in declaration order. Inserting or reordering one
            /// shifts the value of every member after it, so new members go at the end. The _Radio
            /// entries are the identifiers used by the overloads that take a WirelessProtocol.
            /// </summary>
            CancelConnect,
            CancelConnect_Radio,
            Connect,
            Disconnect,
            Disconnect_Radio,
            StartCTMScan,
            StartManagement,
            StopManagement,
        }

        /// <summary>
        /// Enumeration of supported properties.
        /// </summary>
        [ReplicationIdentifier("67718D6F-CBA4-4503-8963-3DDB595F25C0")]
        public enum Properties
        {
            /// <summary>
            /// The same ordering rule as Methods applies: values follow declaration order, so
            /// append rather than insert.
            /// </summary>
            ParentManager,
            ParentRadio,
            ParentAdapter,
            DeviceAddress,
            SystemName,
            SystemDescription,
            FriendlyName,
            ActivityState,
            InitializationState,
            DiscoveryTime,
            MaximumNumberOfConnectionsAllowed,
            CurrentNumberOfConnectionsInUse,
            IsNewConnectionAllowed,
            License,
            ThroughputMaximum,
            ThroughputReserved,
            DeviceInstanceId,
            Error,
            Availability,
            IsPresent,
        }

        /// <summary>
        /// Enumeration of supported events.
        /// </summary>
        [ReplicationIdentifier("1B7EF256-28FF-417f-A3E3-DCA9920242EA")]
        public enum Events
        {
            /// <summary>
            /// The same ordering rule applies. These identify the DiscoveryInitiatedEvent and
            /// DiscoveryCompletedEvent declared above.
            /// </summary>
            DiscoveryInitiatedEvent,
            DiscoveryCompletedEvent
        }

        /// <summary>
        /// This property represents whether or not the remote ParentAdapter exists.  This property is irrelevant for the
        /// local end as it is automatically handled by the WiCenter.
        /// </summary>
        [ReplicationProperty(Properties.IsPresent)]
        public bool IsPresent
        {
            get { return (GetProperty<System.Boolean>(Properties.IsPresent)); }
            // A protected internal setter limits writes to this assembly and to derived classes.
            // FriendlyName is the only property here with a public setter.
            protected internal set {SetProperty<System.Boolean>(Properties.IsPresent, value);}
        }        

        /// <summary>
        /// This property represents the availability of a remote AdapterProtocol.  This property is
        /// determined by a remote User (someone physically at the remote machine), and will NOT change
        /// based on startup/shutdown of the specific software objects.  This value can only be changed
        /// by the remote WiCenter.  This property is irrelevant for the local end as it is automatically handled 
        /// by the WiCenter.
        /// </summary>
        [ReplicationProperty(Properties.Availability)]
        public AdapterAvailability Availability
        {
            get { return (GetProperty<AdapterAvailability>(Properties.Availability)); }
            protected internal set { SetProperty<AdapterAvailability>(Properties.Availability, value); }             
        }

        /// <summary>
        /// This property represents the Restrictions.
        /// </summary>
        [ReplicationProperty(Properties.License, IsPersistant=true)]
        public HardwareRestrictions License
        {
            get { return (GetProperty<HardwareRestrictions>(Properties.License)); }
            protected internal set { SetProperty<HardwareRestrictions>(Properties.License, value); }
        }

        /// <summary>
        /// This property represents the <see cref="AdapterManager" /> associated with this <see cref="AdapterProtocol" />.  
        /// This property is irrelevant for the local end as it is automatically handled by the WiCenter.
        /// </summary>
        /// <seealso cref="AdapterManager"/>
        [ReplicationProperty(Properties.ParentManager)]
        public AdapterManager ParentManager
        {
            get { return (GetProperty<AdapterManager>(Properties.ParentManager)); }
            protected internal set {SetProperty<AdapterManager>(Properties.ParentManager, value);}
        }

        /// <summary>
        /// This property represents the parent <see cref="AdapterRadio" /> that this <see cref="AdapterProtocol" /> belongs to.  
        /// When this property or the parent Adapter is set the parent Adapter will be set to the 
        /// correct value.  This property is irrelevant for the local end as it is automatically handled 
        /// by the WiCenter.
        /// </summary>
        /// <seealso cref="AdapterRadio"/>
        [ReplicationProperty(Properties.ParentRadio, IsPersistant = true)]
        public AdapterRadio ParentRadio
        {
            get { return (GetProperty<AdapterRadio>(Properties.ParentRadio)); }
            protected internal set { SetProperty<AdapterRadio>(Properties.ParentRadio, value); }
        }        

        /// <summary>
        /// This property represents the top level parent <see cref="Adapter" /> that this <see cref="AdapterProtocol" />
        /// ultimately belongs to.  This property is irrelevant for the local end as it is automatically handled 
        /// by the WiCenter.
        /// </summary>
        /// <seealso cref="Adapter"/>
        [ReplicationProperty(Properties.ParentAdapter, IsPersistant = true)]
        public Adapter ParentAdapter
        {
            get { return (GetProperty<Adapter>(Properties.ParentAdapter)); }
            protected internal set { SetProperty<Adapter>(Properties.ParentAdapter, value); }
        }

        /// <summary>
        /// This property represents the Wireless Device Address that this 
        /// <see cref="AdapterProtocol" /> is associated with.  Windows devices will
        /// use a MAC address.
        /// </summary>
        /// <seealso cref="MacAddress" />
        [ReplicationProperty(Properties.DeviceAddress, IsPersistant = true)]
        public MacAddress DeviceAddress
        {
            [DebuggerStepThrough]
            get { return(GetProperty<MacAddress>(Properties.DeviceAddress));}
            protected internal set {SetProperty<MacAddress>(Properties.DeviceAddress, value);}
        }

        /// <summary>
        /// This property represents the System Name that WiCenter knows this
        /// <see cref="AdapterProtocol" /> by internally.  This is determined by the system
        /// driver and is a unique string which identifies the AdapterProtocol.
        /// </summary>
        [ReplicationProperty(Properties.SystemName, IsPersistant = true)]
        public string SystemName
        {
            get { return(GetProperty<String>(Properties.SystemName));}
            protected internal set {SetProperty<String>(Properties.SystemName, value);}
        }

        /// <summary>
        /// This property represents the System Description that WiCenter provides
        /// for this <see cref="AdapterProtocol" />.  This should generically be the type of protocol.
        /// </summary>
        [ReplicationProperty(Properties.SystemDescription, IsPersistant = true)]
        public string SystemDescription
        {
            get { return(GetProperty<String>(Properties.SystemDescription));}
            protected internal set {SetProperty<String>(Properties.SystemDescription, value);}
        }

        /// <summary>
        /// This property represents the user defined Friendly Name that WiCenter provides
        /// for this <see cref="AdapterProtocol" />. The default value will be exactly the System Name, so in the
        /// event that none is previously defined this will have a valid and "non-empty" value.  
        /// </summary>
        [ReplicationProperty(Properties.FriendlyName, IsPersistant = true)]
        public string FriendlyName
        {
            get { return(GetProperty<String>(Properties.FriendlyName));}
            // This is the only public setter in this class, so any caller holding the object can
            // change the name.
            set {SetProperty<String>(Properties.FriendlyName, value);}
        }
        
        /// <summary>
        /// This property represents the current activity state of this <see cref="AdapterProtocol" />.  This property is
        /// the accumulation of <see cref="AdapterProtocolActivityState" /> values that represent the current activity on the <see cref="AdapterProtocol" />.  
        /// This property, along with the <see cref="InitializationState" /> property, describes the entire state
        /// of an <see cref="AdapterProtocol" />.  
        /// </summary>
        /// <seealso cref="InitializationState"/>
        /// <seealso cref="AdapterProtocolActivityState"/>
        [ReplicationProperty(Properties.ActivityState)]
        [DefaultValue(AdapterProtocolActivityState.Inactive)]
        public AdapterProtocolActivityState ActivityState
        {
            // The DefaultValue attribute above is metadata only and assigns nothing. The value
            // read before any set depends on what GetProperty returns.
            get { return(GetProperty<AdapterProtocolActivityState>(Properties.ActivityState));}
            // SetActivityState and RemoveActivityState read and rewrite this whole value, so a
            // direct assignment replaces every flag at once.
            protected internal set { SetProperty<AdapterProtocolActivityState>(Properties.ActivityState, value); }
        }

        /// <summary>
        /// This property represents the enablied state of this <see cref="AdapterProtocol" />.  This property is
        /// is used in conjunction with the <see cref="ActivityState" /> property to determine the current
        /// state of the <see cref="AdapterProtocol" />.  
        /// </summary>
        /// <seealso cref="ActivityState"/>
        [ReplicationProperty(Properties.InitializationState)]
        [DefaultValue(AdapterProtocolInitializationState.Disabled)]
        public AdapterProtocolInitializationState InitializationState
        {
            // As with ActivityState, the DefaultValue attribute does not initialise this property.
            get {return(GetProperty<AdapterProtocolInitializationState>(Properties.InitializationState));}
            // SetInitializationStateDisabled writes Disabled here only after marking this
            // protocol's WirelessProtocols NotConnected.
            protected internal set {SetProperty<AdapterProtocolInitializationState>(Properties.InitializationState, value);}
        }

        /// <summary>
        /// This property represents the maximum number of connections that this <see cref="AdapterProtocol" />
        /// supports.  This is the maximum number of connections that this <see cref="AdapterProtocol" /> is expected to
        /// support from a hardware perspective.  This value cannot be changed from the WiCenter level, it is
        /// set when this protocol starts up based on the underlying hardware.
        /// </summary>
        [ReplicationProperty(Properties.MaximumNumberOfConnectionsAllowed)]
        public int MaximumNumberOfConnectionsAllowed
        {
            // Nothing in this class compares this with CurrentNumberOfConnectionsInUse, or derives
            // IsNewConnectionAllowed from either value. The three are set independently.
            get { return (GetProperty<int>(Properties.MaximumNumberOfConnectionsAllowed)); }
            protected internal set { SetProperty<int>(Properties.MaximumNumberOfConnectionsAllowed, value); }
        }

        /// <summary>
        /// This property represents the current of connections that this <see cref="AdapterProtocol" />
        /// is using.  This is the number of WirelessProtocols that are currently connected.
        /// </summary>
        [ReplicationProperty(Properties.CurrentNumberOfConnectionsInUse)]
        public int CurrentNumberOfConnectionsInUse
        {
            get { return (GetProperty<int>(Properties.CurrentNumberOfConnectionsInUse)); }
            protected internal set { SetProperty<int>(Properties.CurrentNumberOfConnectionsInUse, value); }
        }

        /// <summary>
        /// This property represents whether or not this <see cref="AdapterProtocol" /> is allowing new connections.
        /// For starter, this property is read-only and will only be set to a "false" event when the Adapter
        /// reaches its known limitations.  This value cannot be changed from the WiCenter level, it is
        /// set when this protocol starts up based on the underlying hardware.
        /// </summary>
        [ReplicationProperty(Properties.IsNewConnectionAllowed)]
        public bool IsNewConnectionAllowed
        {
            get { return ( GetProperty<bool>(Properties.IsNewConnectionAllowed)); }
            protected internal set { SetProperty<bool>(Properties.IsNewConnectionAllowed, value); }
        }

        /// <summary>
        /// This property represents the total amount of bandwidth this protocol
        /// can support.  Throughput will be represented in Megabits per second (mbps)
        /// </summary>
        [ReplicationProperty(Properties.ThroughputMaximum)]
        public float ThroughputMaximum
        {
            // No setter is declared, so code at this level can only read this value. The same
            // holds for ThroughputReserved.
            get { return (GetProperty<float>(Properties.ThroughputMaximum)); }
        }

        /// <summary>
        /// This property represents the reserved bandwidth of the protocol.  This value
        /// represents all of the protocols currently connected and all queued connections.
        /// Throughput will be represented in Megabits per second (mbps).  This value can ONLY BE changed internally!!
        /// </summary>
        [ReplicationProperty(Properties.ThroughputReserved)]
        public float ThroughputReserved
        {
            get { return (GetProperty<float>(Properties.ThroughputReserved)); }
        }

        /// <summary>
        /// This property represents the Instance Id of this <see cref="AdapterProtocol" />.  This property is
        /// used as a unique information for this adapter in conjunction with the registry in cases when this
        /// <see cref="AdapterProtocol" />.  In these cases this property will initially be sent to the remote
        /// system by setting the value below.  Later on this property will be used to synchronize the registry
        /// (settings) with the locally running <see cref="AdapterProtocol" />.  The registered value will
        /// always be returned as long as this protocol has been registered under a local running WiCenter.
        /// </summary>
        [ReplicationProperty(Properties.DeviceInstanceId, IsPersistant = true)]
        public string DeviceInstanceId
        {
            get { return (GetProperty<System.String>(Properties.DeviceInstanceId)); }
            protected internal set { SetProperty<System.String>(Properties.DeviceInstanceId, value); }
        }


        /// <summary>
        /// This property represents an error state that this adapter is in.  If this value is anything other than <see cref="AdapterProtocolError.NoError" />
        /// then this adapter is currently in an error state and will not act correctly until the errored state is changed.  See <see cref="AdapterProtocolError" />
        /// for a more detailed listing of possible errors.  If this <see cref="AdapterProtocol" /> is locally running then WiCenter will handle 
        /// setting this property automatically.  See <see cref="TalriTro.WiCenter.Core.AdapterProtocol.InitializationState" />.
        /// </summary>
        [ReplicationProperty(Properties.Error, IsPersistant = false)]
        public AdapterProtocolError Error
        {
            get { return (GetProperty<AdapterProtocolError>(Properties.Error)); }
            protected internal set { SetProperty<AdapterProtocolError>(Properties.Error, value); }
        }

        /// <summary>
        /// This method, which is only supported for <see cref="Adapter" /> objects, is used to cancel a Connect
        /// request made to this <see cref="Adapter" />.  This method will cancel ALL OUTSTANDING CONNECTIONS ON THE ADAPTER.  Requests are
        /// cancelled differently based on the connection state of the connection being cancelled.
        /// </summary>
        /// <returns>Result code indicating result of request.</returns>
        [ReplicationMethod(Methods.CancelConnect)]
        public virtual WiCenterResultCode CancelConnect()
        {
            // This is virtual so a derived class can replace the forwarding through Invoke. The
            // base body does nothing besides that call.
            return (Invoke<WiCenterResultCode>(Methods.CancelConnect));
        }

        /// <summary>
        /// This method, which is only supported for <see cref="Adapter" /> objects, is used to cancel a Connect
        /// request made to this <see cref="Adapter" />.  This method will cancel ALL OUTSTANDING CONNECTIONS ON THE ADAPTER FOR THE GIVEN PROTOCOL!  Requests are
        /// cancelled differently based on the connection state of the connection being cancelled.
        /// </summary>
        /// <param name="radio"><see cref="WirelessProtocol" /> for which to cancel the pending connection.</param>
        /// <returns>Result code indicating result of request.</returns>
        [ReplicationMethod(Methods.CancelConnect_Radio)]
        public virtual WiCenterResultCode CancelConnect(WirelessProtocol radio)
        {
            // This uses the CancelConnect_Radio identifier so it stays distinct from the
            // parameterless CancelConnect. radio is passed on as the single argument.
            return(Invoke<WiCenterResultCode>(Methods.CancelConnect_Radio, radio));
        }

        /// <summary>
        /// This method, which is only supported for <see cref="Adapter" /> objects, is used to Connect
        /// to a profile that has been defined.
        /// </summary>
        /// <param name="wirelessProtocol">The WirelessProtocol that will be used to establish the connection.</param>
        /// <returns>ConnectionResult containing the result of the Connect request.</returns>
        /// <seealso cref="ConnectionResult"/>.
        [ReplicationMethod(Methods.Connect)]
        public virtual ConnectionResult Connect(WirelessProtocol wirelessProtocol)
        {
            return(Invoke<ConnectionResult>(Methods.Connect, wirelessProtocol));
            
        }

        /// <summary>
        /// This method is used to return the status to a non-connected state.  here is no wide area network (WAN) available then once the association state is achieved there is no connection state.
        /// If there is a WAN network available then the Dynamic Host Configuration Protocol (DHCP) steps are followed, the phone is associated with the network, the IP address is released, and the network changes to the no connection state.
        /// If there is a WAN network available and the static IP Settings are used (such as for a desktop computer) then the WLAN disconnect indicates the phone is associated with the network. This is the only case where the command affects the WLAN IP settings.
        /// This method will disconnect ALL OUTSTANDING CONNECTIONS ON THE ADAPTER.
        /// </summary>
        /// <returns>Result code indicating result of request.</returns>
        [ReplicationMethod(Methods.Disconnect)]
        public virtual WiCenterResultCode Disconnect()
        {
            return(Invoke<WiCenterResultCode>(Methods.Disconnect));
        }

        /// <summary>
        /// This method is used to return the status to a non-connected state.  here is no wide area network (WAN) available then once the association state is achieved there is no connection state.
        /// If there is a WAN network available then the Dynamic Host Configuration Protocol (DHCP) steps are followed, the phone is associated with the network, the IP address is released, and the network changes to the no connection state.
        /// If there is a WAN network available and the static IP Settings are used (such as for a desktop computer) then the WLAN disconnect indicates the phone is associated with the network. This is the only case where the command affects the WLAN IP settings.
        /// </summary>
        /// <param name="wirelessProtocol">The WirelessProtocol to disconnect.</param>
        /// <returns>Result code indicating result of request.</returns>
        [ReplicationMethod(Methods.Disconnect_Radio)]
        public virtual WiCenterResultCode Disconnect(WirelessProtocol wirelessProtocol)
        {
            return (Invoke<WiCenterResultCode>(Methods.Disconnect_Radio, wirelessProtocol));
        }        

        /// <summary>
        /// This method is used to start the current management on this <see cref="AdapterProtocol" />.
        /// This method can be called at any time to start the management (even if slections have already
        /// been made). This method is asynchronous and the result should be checked to determine success
        /// or failure. 
        /// </summary>
        /// <returns>ResultCode containing the result of the StartManagement request.</returns>
        [ReplicationMethod(Methods.StartManagement)]
        public virtual WiCenterResultCode StartManagement()
        {
            return (Invoke<WiCenterResultCode>(Methods.StartManagement));
        }

        /// <summary>
        /// This method can be used to start the <see cref="AdapterProtocolActivityState.CTMScanActive" /> on the 
        /// <see cref="WirelessProtocol" />.  When supported, Client Traffic Management will be initiated to move
        /// Clients to and from the <see cref="WirelessProtocol" />.
        /// </summary>
        /// <returns>Result code indicating result of request.</returns>
        [ReplicationMethod(Methods.StartCTMScan)]
        public virtual WiCenterResultCode StartCTMScan()
        {
            return (Invoke<WiCenterResultCode>(Methods.StartCTMScan));
        }

        /// <summary>
        /// This method is used to stop the current management from occurring on this <see cref="AdapterProtocol" />.
        /// This method can be called at any time to stop the management (even if the management has not been
        /// started.
        /// </summary>
        /// <returns>ResultCode containing the result of the StopManagement request.</returns>
        [ReplicationMethod(Methods.StopManagement)]
        public virtual WiCenterResultCode StopManagement()
        {
            return (Invoke<WiCenterResultCode>(Methods.StopManagement));
        }
        #endregion

        /// <summary>
        /// This method will remove the specified state from the <see cref="AdapterProtocolActivityState" /> flags for this object.
        /// </summary>
        /// <param name="state">Flag to remove from the ActivityState Flags</param>
        protected void RemoveActivityState(AdapterProtocolActivityState state )
        {            
            // Only the bits in state are cleared and every other flag is kept. Clearing a flag
            // that is not set leaves the value unchanged. Passing several combined flags clears
            // them all.
            ActivityState = ActivityState & ~state;
        }

        /// <summary>
        /// This method will set the specified state to the <see cref="AdapterProtocolActivityState" /> flags for this object.
        /// </summary>
        /// <param name="state">Flag to add to the ActivityState Flags</param>
        protected void SetActivityState(AdapterProtocolActivityState state )
        {
            // The bits in state are added without touching the others, and setting a flag that is
            // already set changes nothing. Both helpers read ActivityState and then write it as
            // two separate steps.
            ActivityState |= state;
        }

        /// <summary>
        /// Utility message to send the event across the replication component. 
        /// </summary>
        protected void SendDiscoveryCompletedEvent()
        {
            // Only a Client end updates the flag and raises the event. On any other end this
            // method does nothing at all.
            if(ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Client)
            {
                // The flag is cleared before the event is raised, so handlers already see
                // IsDiscoveryInProgress as false.
                RemoveActivityState(AdapterProtocolActivityState.DiscoveryInProgress);
                RaiseEvent(Events.DiscoveryCompletedEvent, new DiscoveryCompletedArgs(this));
            }
        }

        /// <summary>
        /// Utility message to send the event across the replication component. 
        /// </summary>
        /// <param name="discoverableTime"><see cref="System.TimeSpan" /> object contains the value of the initiation.</param>
        protected void SendDiscoveryInitiatedEvent(TimeSpan discoverableTime)
        {
            if(ReplicationManager.ReplicationEndPoint == ReplicationEndPoint.Client)
            {
                // The flag is set before the event is raised, so handlers already see
                // IsDiscoveryInProgress as true.
                SetActivityState(AdapterProtocolActivityState.DiscoveryInProgress);
                // Convert.ToInt32 rounds the milliseconds to the nearest integer, with ties going
                // to the even number: 1500.6 ms becomes 1501 and 2.5 ms becomes 2. A span longer
                // than Int32.MaxValue milliseconds, about 24.8 days, throws OverflowException
                // after the flag was already set. A negative span passes through as a negative
                // value.
                RaiseEvent(Events.DiscoveryInitiatedEvent, new DiscoveryInitiatedArgs(Convert.ToInt32(discoverableTime.TotalMilliseconds),this));
            }
        }

        /// <summary>
        /// This method will set all of the WirelessProtocols objects associated with this AdapterProtocol as not connected.  This method will
        /// also Set the InitializationState property to Disabled.
        /// </summary>
        protected void SetInitializationStateDisabled()
        {
            // ParentManager is read once into a local, so the null check and the loop use the same
            // manager even if the property changes meanwhile. When there is no manager or list,
            // InitializationState is still set to Disabled.
            AdapterManager parentManager = ParentManager;
            
            //Set the WirelessProtocols as not connected.
            if(parentManager != null && parentManager.WirelessProtocols != null)
            {
                try
                {
                    // The list stays locked for the whole walk so it cannot change during
                    // enumeration. UnLock sits in finally, so an exception from SetConnectionState
                    // still releases the lock before Disabled would be set.
                    parentManager.WirelessProtocols.Lock();
                    foreach(WirelessProtocol wp in parentManager.WirelessProtocols)
                    {
                        // Only protocols whose parent is this instance are touched. Other
                        // protocols on the same manager keep their state.
                        if(wp.ParentAdapterProtocol == this)
                        {
                            wp.SetConnectionState(WirelessProtocolConnectionState.NotConnected);              
                        }
                    }
                }
                finally
                {
                    parentManager.WirelessProtocols.UnLock();
                }
            }
            //Now set the AdapterProtocol as disabled.
            InitializationState = AdapterProtocolInitializationState.Disabled;           
        }

        /// <summary>
        /// This property, read-only, represents whether or not the AdapterProtocol
        /// is currently performing a discovery.  This is derived from the ActivityState property.
        /// </summary>
        public bool IsDiscoveryInProgress
        {
            // This is computed from ActivityState on every read rather than stored. It has no
            // replication attribute of its own and reflects SetActivityState and
            // RemoveActivityState changes at once.
            get { return (FlagsEnumHelper<AdapterProtocolActivityState>.IsSet(ActivityState, AdapterProtocolActivityState.DiscoveryInProgress));}
        }
    }
}
