using System;
using System.ComponentModel;

using TalriTro.Replication;

namespace TalriTro.WiCenter.Core
{
    /// <summary>
    /// This class describes the common functionalities provided by a Network <see cref="Adapter" />
    /// Radio.  This class cannot be instatiated.  It is up to the user to instatiate
    /// one of the specific Radio classes for which they require functionality.  
    /// </summary>
    /// <seealso cref="Adapter"/>
    /// <seealso cref="EthernetRadio"/>
    /// <seealso cref="WirelessRadio"/>
    public abstract class AdapterRadio : ReplicationBase
    {  
        /// <summary>
        /// Set once by Dispose so that a second call returns at once. No other member of this class
        /// checks it.
        /// </summary>
        bool    _alreadyDisposed;
        
        /// <summary>
        /// Replication Identifiers of methods for replication transmission.
        /// </summary>
        [ReplicationIdentifier("3CDF5874-D2D7-4b14-BC94-8E7BCCDDC0C2")]
        public enum AdapterRadioMethods 
        {
            /// <summary>
            /// Values follow declaration order, so inserting or reordering members shifts every
            /// later value. Add new members at the end.
            /// </summary>
            EnableRadio,
            DisableRadio,
        }

        /// <summary>
        /// Replication Identifiers of properties for replication transmission.
        /// </summary>
        [ReplicationIdentifier("9D545F37-F925-4c58-A469-8801825A4950")]
        public enum AdapterRadioProperties 
        {
            /// <summary>
            /// The same ordering rule applies here: append new properties rather than insert them.
            /// </summary>
            ParentAdapter,
            ChildProtocols,
            RadioEnabled,
            DeviceInstanceId,
            RadioOperationsAllowed,
        }
        
        /// <summary>
        /// Constructor to create a new <see cref="AdapterRadio" />
        /// </summary>
        protected AdapterRadio() 
        { 
        }      

        /// <summary>
        /// Disposes of the memory associated with an <see cref="AdapterRadio" />.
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
    

            // This class holds no event handlers, so both disposal paths only set the flag and
            // pass on to base.Dispose. The flag is set first, so a re-entrant call returns at
            // once.
            _alreadyDisposed = true;

            base.Dispose(isDisposing);
        }


        #region Replicated Properties and Methods.
        

        /// <summary>
        /// This property represents the parent <see cref="Adapter" /> that this <see cref="AdapterRadio" />
        /// ultimately belongs to.  This property is irrelevant for the local end as it is automatically
        /// handled by the WiCenter.
        /// </summary>
        /// <seealso cref="Adapter"/>
        [ReplicationProperty(AdapterRadioProperties.ParentAdapter, IsPersistant=true)]
        public Adapter ParentAdapter
        {
            get { return (GetProperty<Adapter>(AdapterRadioProperties.ParentAdapter)); }
            protected internal set { SetProperty<Adapter>(AdapterRadioProperties.ParentAdapter, value); }
        }

        /// <summary>
        /// This property represents the list of <see cref="AdapterProtocol" /> objects 
        /// that are a part of this <see cref="AdapterRadio" />.  This property is irrelevant for the local end as 
        /// it is automatically handled by the WiCenter.
        /// </summary>
        /// <seealso cref="AdapterProtocol"/>
        [ReplicationProperty(AdapterRadioProperties.ChildProtocols, IsPersistant=true)]
        public ReplicatedList<AdapterProtocol> ChildProtocols
        {
            // No setter is declared, so callers cannot replace the list through this property.
            get { return (GetProperty<ReplicatedList<AdapterProtocol>>(AdapterRadioProperties.ChildProtocols)); }            
        }                        

        /// <summary>
        /// This property represents the radio state of the hardware.  For example, for wireless
        /// this indicates if the radio is turned on or off.  For ethernet radio, this has no meaning.  
        /// </summary>
        [ReplicationProperty(AdapterRadioProperties.RadioEnabled)]
        public bool RadioEnabled
        {
            get { return (GetProperty<Boolean>(AdapterRadioProperties.RadioEnabled)); }
            // Only this assembly and derived classes can assign this. Other code has only
            // EnableRadio and DisableRadio, each of which returns a bool.
            protected internal set {SetProperty<Boolean>(AdapterRadioProperties.RadioEnabled, value);}
        }

        /// <summary>
        /// This property represents the hardware instance ID of the <see cref="AdapterRadio" />.  This value is the
        /// unique hardware-based id on a per-system basis.  (i.e. Wireless Network Adapter primary radio on USB connection)  
        /// and this string must always match the specific device (REGARDLESS of slot)!  Use this
        /// value in conjunction with persistant storage can be used to register device settings 
        /// that are persisted between begin and end-point restarts.
        /// </summary>
        /// <remarks>
        /// This property should only be set on remote ends that receive an AdapterRadio that is viewable.
        /// </remarks>
        [ReplicationProperty(AdapterRadioProperties.DeviceInstanceId, IsPersistant=true)]
        public string DeviceInstanceId
        {
            get { return (GetProperty<String>(AdapterRadioProperties.DeviceInstanceId)); }
            protected internal set { SetProperty<String>(AdapterRadioProperties.DeviceInstanceId, value); }
        }

        /// <summary>
        /// This property represents whether or not remote operations are allowed on the <see cref="AdapterRadio" />.  If this
        /// value is false then EnableRadio and DisableRadio are not valid operations; and WirelessProtocol not initialized
        /// can still be != NotInitialized as WirelessProtocol operations may be allowed.
        /// </summary>
        [ReplicationProperty(AdapterRadioProperties.RadioOperationsAllowed, IsPersistant=true)]
        [DefaultValue(false)]
        public bool RadioOperationsAllowed
        {
            get { return (GetProperty<bool>(AdapterRadioProperties.RadioOperationsAllowed)); }
            // DefaultValue(false) is metadata only and assigns nothing. The value read before any
            // set depends on GetProperty.
            protected internal set {SetProperty<bool>(AdapterRadioProperties.RadioOperationsAllowed, value);}
        }

        /// <summary>
        /// This method is used to enable the hardware Radio device.  For example, for wireless it will set the radio state
        /// to enabled.  For ethernet radio, this has no meaning.  For this method to succeed, <see cref="AdapterRadio" />.<see cref="RadioOperationsAllowed" /> must be true
        /// as well.
        /// </summary>
        [ReplicationMethod(AdapterRadioMethods.EnableRadio)]
        public virtual bool EnableRadio()
        {
            // The base body forwards through Invoke without checking RadioOperationsAllowed first.
            // Any such check happens wherever the call is handled.
            return(Invoke<bool>(AdapterRadioMethods.EnableRadio));
        }

        /// <summary>
        /// This method is used to disable the hardware Radio device.  For example, for wireless it will set the radio state
        /// to disabled. For ethernet radio, this has no meaning.  For this method to succeed, <see cref="AdapterRadio" />.<see cref="RadioOperationsAllowed" /> must be true
        /// as well.
        /// </summary>
        [ReplicationMethod(AdapterRadioMethods.DisableRadio)]
        public virtual bool DisableRadio()
        {
            return(Invoke<bool>(AdapterRadioMethods.DisableRadio));
        }


        #endregion

    }
}
