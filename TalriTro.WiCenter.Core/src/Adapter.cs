/*
 * Adapter presents one physical adapter as a replicated object. Each property reads and writes a
 * value in the ReplicationBase store under a key from AdapterProperties, and several are marked
 * IsPersistant. SetAdapterProperties copies a SystemDevice snapshot into those properties and
 * derives presence, availability and bus type from it. EnableHardware and DisableHardware pass
 * their Methods value to Invoke. Connect hands a protocol to the first entry in Protocols.
 */
using System;
using TalriTro.Replication;
using TalriTro.WindowsAPI;
using TalriTro.WiCenter.Core.Interfaces;

namespace TalriTro.WiCenter.Core
{
    [ReplicationItem("58E542F7-56B8-4da5-9618-84BE91F687C6")]
    [ReplicationClientItem]
    public class Adapter : ReplicationBase
    {
        /// <summary>
        /// Set only on a disposing call. A call with isDisposing false leaves it false, so a later
        /// Dispose(true) still runs.
        /// </summary>
        private Boolean _alreadyDisposed;
        
        /// <summary>
        /// The setter is protected internal, so only this assembly or a subclass can assign the
        /// owning manager.
        /// </summary>
        [ReplicationProperty(AdapterProperties.ParentManager, IsPersistant = true)]
        public virtual AdapterManager ParentManager
        {
            get { return GetProperty<AdapterManager>(AdapterProperties.ParentManager); }
            protected internal set { SetProperty(AdapterProperties.ParentManager, value); }
        }

        /// <summary>
        /// Getter only: callers change the contents of the returned list, never the list reference.
        /// </summary>
        [ReplicationProperty(AdapterProperties.Radios)]
        public ReplicatedList<AdapterRadio> Radios
        {
            get { return GetProperty<ReplicatedList<AdapterRadio>>(AdapterProperties.Radios); }
        }

        /// <summary>
        /// Connect reads this list and uses only its first entry.
        /// </summary>
        [ReplicationProperty(AdapterProperties.Protocols, IsPersistant = true)]
        public ReplicatedList<AdapterProtocol> Protocols
        {
            get { return GetProperty<ReplicatedList<AdapterProtocol>>(AdapterProperties.Protocols); }
        }

        /// <summary>
        /// SetAdapterProperties writes this together with Availability. IsPresent is true exactly
        /// when Availability is PresentEnabled or PresentDisabled.
        /// </summary>
        [ReplicationProperty(AdapterProperties.IsPresent)]
        public virtual Boolean IsPresent
        {
            get { return GetProperty<Boolean>(AdapterProperties.IsPresent); }
            protected internal set { SetProperty(AdapterProperties.IsPresent, value); }
        }

        [ReplicationProperty(AdapterProperties.Availability)]
        public virtual AdapterAvailability Availability
        {
            get { return GetProperty<AdapterAvailability>(AdapterProperties.Availability); }
            protected internal set { SetProperty(AdapterProperties.Availability, value); }
        }

        /// <summary>
        /// The store key is PhysicalAdapterType, not the property name AdapterType.
        /// </summary>
        [ReplicationProperty(AdapterProperties.PhysicalAdapterType)]
        public virtual PhysicalAdapterType AdapterType
        {
            get { return GetProperty<PhysicalAdapterType>(AdapterProperties.PhysicalAdapterType); }
            protected internal set { SetProperty(AdapterProperties.PhysicalAdapterType, value); }
        }

        [ReplicationProperty(AdapterProperties.AdapterDevicePath, IsPersistant = true)]
        public virtual String AdapterDevicePath
        {
            get { return GetProperty<String>(AdapterProperties.AdapterDevicePath); }
            protected internal set { SetProperty(AdapterProperties.AdapterDevicePath, value); }
        }
        
                [ReplicationProperty(AdapterProperties.AdapterDescription, IsPersistant = true)]
        public virtual String AdapterDescription
        {
            get { return GetProperty<String>(AdapterProperties.AdapterDescription); }
            protected internal set { SetProperty(AdapterProperties.AdapterDescription, value); }
        }

        [ReplicationProperty(AdapterProperties.DeviceInterface)]
        public virtual System.Guid DeviceInterface
        {
            get { return GetProperty<System.Guid>(AdapterProperties.DeviceInterface); }
            protected internal set { SetProperty(AdapterProperties.DeviceInterface, value); }
        }
        
        [ReplicationProperty(AdapterProperties.DeviceInstanceId)]
        public String DeviceInstanceId
        {
            get { return GetProperty<String>(AdapterProperties.DeviceInstanceId); }
            protected internal set { SetProperty(AdapterProperties.DeviceInstanceId, value); }
        }

        [ReplicationProperty(AdapterProperties.DeviceInstanceHandle)]
        public UInt32 DeviceInstanceHandle
        {
            get { return GetProperty<UInt32>(AdapterProperties.DeviceInstanceHandle); }
            protected internal set { SetProperty(AdapterProperties.DeviceInstanceHandle, value); }
        }
        
        [ReplicationProperty(AdapterProperties.Manufacturer, IsPersistant = true)]
        public String Manufacturer
        {
            get { return GetProperty<String>(AdapterProperties.Manufacturer); }
            protected internal set { SetProperty(AdapterProperties.Manufacturer, value); }
        }
        
        /// <summary>
        /// Calls after the first disposing call return early. base.Dispose therefore runs once for
        /// Dispose(true), but it can run again if the earlier call had isDisposing false.
        /// </summary>
        protected override void Dispose(Boolean isDisposing)
        {
            if (_alreadyDisposed) { return; }
            if (isDisposing)
            {
                _alreadyDisposed = true;
            }
            
            base.Dispose(isDisposing);
        }
        
        
        /// <summary>
        /// Overwrites every hardware-derived property from the snapshot. It does not touch
        /// ParentManager, Radios or Protocols. A repeated call with a newer snapshot simply
        /// replaces the values.
        /// </summary>
        internal void SetAdapterProperties(SystemDevice systemDevice)
        {
            // The null check comes before any assignment, so a null argument leaves all properties
            // unchanged.
            if(systemDevice == null){ throw new ArgumentNullException("systemDevice");}

            AdapterDevicePath = systemDevice.DevicePath;
            DeviceInterface =  systemDevice.DeviceInterfaceGuid;
            DeviceInstanceHandle = systemDevice.DeviceInstance;
            DeviceInstanceId = systemDevice.DeviceInstanceId;

            // Presence is checked before enablement. For example, a device that is present but
            // disabled gives IsPresent true and PresentDisabled. A device that is not present
            // gives NotPresent whatever its enabled state.
            if (systemDevice.DeviceAvailibility == HardwarePresent.Present)
            {
                this.IsPresent = true;
                if (systemDevice.DeviceEnabled == HardwareEnabled.Enabled)
                {
                    Availability = AdapterAvailability.PresentEnabled;
                }
                else
                {

                    Availability = AdapterAvailability.PresentDisabled;
                }
            }
            else
            {
                this.IsPresent = false;
                this.Availability = AdapterAvailability.NotPresent;
            }

            // Only PCI, USB and CompactFlash have a matching PhysicalAdapterType. Every other
            // SystemDeviceType becomes Unknown.
            switch (systemDevice.DeviceType)
            {
                case SystemDeviceType.PCI:
                    AdapterType = PhysicalAdapterType.Pci;
                    break;

                case SystemDeviceType.USB:
                    AdapterType = PhysicalAdapterType.Usb;
                    break;

                case SystemDeviceType.CompactFlash:
                    AdapterType = PhysicalAdapterType.CompactFlash;
                    break;

                default:
                    AdapterType = PhysicalAdapterType.Unknown;
                    break;
            }

            AdapterDescription = systemDevice.DeviceDescription;
            Manufacturer = systemDevice.Manufacturer;
        }

        

        #region Methods

        /// <summary>
        /// The return code comes from whatever Invoke yields for Methods.EnableHardware.
        /// DisableHardware follows the same pattern.
        /// </summary>
        [ReplicationMethod(Methods.EnableHardware)]
        public virtual WiCenterResultCode EnableHardware()
        {
            return Invoke<WiCenterResultCode>(Methods.EnableHardware);
        }

        [ReplicationMethod(Methods.DisableHardware)]
        public virtual WiCenterResultCode DisableHardware()
        {
            return Invoke<WiCenterResultCode>(Methods.DisableHardware);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Checks the argument first, then delegates to an AdapterProtocol rather than connecting
        /// directly. LocalManager.ConnectToDevice, by contrast, calls IConnectable.Connect on the
        /// protocol itself.
        /// </summary>
        public virtual ConnectionResult Connect(WirelessProtocol wirelessProtocol)
        {
            // The type check runs before Protocols is read, so a protocol without IConnectable
            // throws even when the adapter has no protocols.
            if(!(wirelessProtocol is IConnectable))
            {
                throw new ArgumentException("wirelessProtocol must have the interface IConnectable.");
            }

            // The body returns on the first pass, so only the first protocol in list order is ever
            // asked to connect.
            foreach(AdapterProtocol adapterProtocol in Protocols)
            {
                return adapterProtocol.Connect(wirelessProtocol);
            }

            // Reached only when Protocols is empty.
            return ConnectionResult.Failed;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Members take implicit values 0 through 11 in declaration order. Each property above
        /// reads and writes under exactly one of them.
        /// </summary>
        [ReplicationIdentifier("3B26A6A6-DBD4-47ee-A5EB-D0599138221E")]
        public enum AdapterProperties
        {
            ParentManager,
            Radios,
            Protocols,
            IsPresent,
            Availability,
            PhysicalAdapterType,
            AdapterDevicePath,
            AdapterDescription,
            DeviceInterface,
            DeviceInstanceId,
            DeviceInstanceHandle,
            Manufacturer            
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each value is the identifier that one of the ReplicationMethod-marked methods passes to
        /// Invoke.
        /// </summary>
        [ReplicationIdentifier("03A680A8-9CA2-4a55-8F13-8BD5B66A77D7")]
        public enum Methods
        {
            EnableHardware,
            DisableHardware
        }

        #endregion

    }
}
