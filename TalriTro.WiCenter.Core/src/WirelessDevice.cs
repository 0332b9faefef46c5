/*
 * WirelessDevice is a remote wireless device shared as a replicated object on both client and
 * server. It exposes its protocols, device type, identifier, agent fields and image through the
 * ReplicationBase property store. It implements IWiCenterAgent, so an instance can sit in a
 * WiCenterAgentLegacyRequest. The legacy processor then calls its InitializeWiCenterAgent, which
 * forwards to Invoke. Instances can only be created inside this assembly.
 */
using System;
using TalriTro;
using TalriTro.Certificates;
using TalriTro.Replication;
using TalriTro.WiCenter.Core.Interfaces;

namespace TalriTro.WiCenter.Core
{
    [ReplicationItem("D6A17EED-32D5-4d7b-B6DB-1C3DEAEBF774")]
    [ReplicationServerItem]
    [ReplicationClientItem]
    public partial class WirelessDevice : ReplicationBase, IWiCenterAgent
    {
        /// <summary>
        /// Unlike Adapter, this flag is set on the first call whether or not isDisposing is true,
        /// so base.Dispose runs at most once.
        /// </summary>
        private Boolean _alreadyDisposed;

        internal WirelessDevice()
        {            
        }
        
        protected override void Dispose(bool isDisposing)
        {
            if(_alreadyDisposed) {return;}
            _alreadyDisposed = true;            

            base.Dispose(isDisposing);
        }
                
        #region Properties
        
        /// <summary>
        /// Getter only, so the list reference cannot be replaced from outside.
        /// </summary>
        [ReplicationProperty(Properties.WirelessProtocols)]
        public virtual ReplicatedList<WirelessProtocol> WirelessProtocols
        {
            get { return GetProperty<ReplicatedList<WirelessProtocol>>(Properties.WirelessProtocols); }
        }

        /// <summary>
        /// No setter is declared, so the value can only come from the store itself.
        /// </summary>
        [ReplicationProperty(Properties.DeviceType)]
        public virtual WirelessDeviceType DeviceType
        {
            get { return GetProperty<WirelessDeviceType>(Properties.DeviceType); }
        }
        #endregion

        #region IWiCenterAgent

        /// <summary>
        /// Gets unique value that identifies the object.
        /// </summary>
        [ReplicationProperty(Properties.DeviceIdentifier)]
        public virtual ulong DeviceIdentifier
        {
            get { return GetProperty<ulong>(Properties.DeviceIdentifier); }
            protected internal set { SetProperty<ulong>(Properties.DeviceIdentifier, value); }
        }

        /// <summary>
        /// Gets the related WiCenter Agents type.
        /// </summary>
        [ReplicationProperty(Properties.WiCenterAgent)]
        public virtual WiCenterAgentType WiCenterAgent
        {
            get { return GetProperty<WiCenterAgentType>(Properties.WiCenterAgent); }
            protected internal set { SetProperty<WiCenterAgentType>(Properties.WiCenterAgent, value); }
        }

        /// <summary>
        /// Gets whether or not the WiCenter Agent object has been populated.
        /// </summary>
        [ReplicationProperty(Properties.WiCenterAgentPopulated)]
        public virtual bool WiCenterAgentPopulated
        {
            get { return GetProperty<bool>(Properties.WiCenterAgentPopulated); }
            protected internal set { SetProperty<bool>(Properties.WiCenterAgentPopulated, value); }
        }

        /// <summary>
        /// Gets the device image representing this device.
        /// </summary>
        [ReplicationProperty(Properties.DeviceImage)]
        public virtual System.Drawing.Bitmap DeviceImage
        {
            get { return GetProperty<System.Drawing.Bitmap>(Properties.DeviceImage); }
            protected internal set { SetProperty<System.Drawing.Bitmap>(Properties.DeviceImage, value); }
        }

        /// <summary>
        /// Gets whether or not a device image was found for this device.
        /// </summary>
        [ReplicationProperty(Properties.DeviceImageFound)]
        public virtual bool DeviceImageFound
        {
            get { return GetProperty<bool>(Properties.DeviceImageFound); }
            protected internal set { SetProperty<bool>(Properties.DeviceImageFound, value); }
        }

        /// <summary>
        /// Initializes the associated WiCenter Agent object for this instance, if not populated.
        /// </summary>
        [ReplicationMethod(Methods.InitializeWiCenterAgent)]
        public virtual void InitializeWiCenterAgent()
        {
            Invoke(Methods.InitializeWiCenterAgent);
        }

        #endregion

        #region Methods

        /// <summary>
        /// InitializeWiCenterAgent has implicit value 0 and is the only identifier this type passes
        /// to Invoke.
        /// </summary>
        [ReplicationIdentifier("FBE5FEB6-2B48-4e92-A8EB-66A2DFEBE530")]
        public enum Methods
        {
            InitializeWiCenterAgent
        }

        #endregion

        #region Properties

        /// <summary>
        /// Members take implicit values 0 through 6 in declaration order. Each property above reads
        /// and writes under one of them.
        /// </summary>
        [ReplicationIdentifier("C7F2AC4E-547E-4be5-9C0C-40862501BE61")]
        public enum Properties
        {
            WirelessProtocols,
            DeviceType,
            DeviceIdentifier,
            WiCenterAgent,
            WiCenterAgentPopulated,
            DeviceImage,
            DeviceImageFound            
        }

        #endregion
    }
}
