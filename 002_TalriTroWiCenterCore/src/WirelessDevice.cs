using System;
using TalriTro;
using TalriTro.Certificates;
using TalriTro.Exceptions;
using TalriTro.Replication;
using TalriTro.WiCenter.Core.Interfaces;

namespace TalriTro.WiCenter.Core
{
    [ReplicationItem("D6A17EED-32D5-4d7b-B6DB-1C3DEAEBF774")]
    [ReplicationServerItem]
    [ReplicationClientItem]
    public partial class WirelessDevice : ReplicationBase, IWiCenterAgent
    {
        private Boolean _alreadyDisposed;

        internal WirelessDevice()
        {            
        }
        
        protected override void Dispose(bool isDisposing)
        {
            // The flag is set on either kind of call, so base.Dispose runs only on the first call.
            if(_alreadyDisposed) {return;}
            _alreadyDisposed = true;            

            base.Dispose(isDisposing);
        }
                
        #region Properties
        
        /// <summary>
        /// Both properties are read-only here and read through Properties keys.
        /// </summary>
        [ReplicationProperty(Properties.WirelessProtocols)]
        public virtual ReplicatedList<WirelessProtocol> WirelessProtocols
        {
            get { return GetProperty<ReplicatedList<WirelessProtocol>>(Properties.WirelessProtocols); }
        }

        [ReplicationProperty(Properties.DeviceType)]
        public virtual WirelessDeviceType DeviceType
        {
            get { return GetProperty<WirelessDeviceType>(Properties.DeviceType); }
        }
        #endregion

        #region Methods

        [ReplicationIdentifier("FBE5FEB6-2B48-4e92-A8EB-66A2DFEBE530")]
        public enum Methods
        {
            InitializeWiCenterAgent
        }

        #endregion

        #region Properties

        /// <summary>
        /// Members take values by position: WirelessProtocols 0 through DeviceImageFound 6.
        /// Inserting a member shifts every later value.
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
