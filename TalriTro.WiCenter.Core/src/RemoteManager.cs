/*
 * RemoteManager is the abstract base holding replicated, persisted lists of wireless devices and
 * wireless protocols. CreateNewDevice and DeleteDevice pass a RemoteManagerMethods value and their
 * argument to Invoke instead of changing the lists themselves.
 */
using System;
using TalriTro.Replication;
using TalriTro.Log;

namespace TalriTro.WiCenter.Core
{
    [ReplicationItem("F62F7297-9FB6-4a01-B56F-182AF66ACDCF")]
    public abstract class RemoteManager : ReplicationBase
    {
        protected RemoteManager()
        {
        }

        [ReplicationProperty(RemoteManagerProperties.WirelessDevices, IsPersistant = true)]
        public ReplicatedList<WirelessDevice> WirelessDevices
        {
            get { return GetProperty<ReplicatedList<WirelessDevice>>(RemoteManagerProperties.WirelessDevices); }
        }
                
        [ReplicationProperty(RemoteManagerProperties.WirelessProtocols, IsPersistant = true)]
        public ReplicatedList<WirelessProtocol> WirelessProtocols
        {
            get { return GetProperty<ReplicatedList<WirelessProtocol>>(RemoteManagerProperties.WirelessProtocols); }
        }

        #region Commands

        /// <summary>
        /// Passes the requested protocol type to Invoke and returns whatever WirelessProtocol that
        /// call produces.
        /// </summary>
        [ReplicationMethod(RemoteManagerMethods.Create)]
        public virtual WirelessProtocol CreateNewDevice(Type wirelessProtocolType)
        {
            return Invoke<WirelessProtocol>(RemoteManagerMethods.Create, wirelessProtocolType);
        }

        [ReplicationMethod(RemoteManagerMethods.Delete)]
        public virtual void DeleteDevice(WirelessProtocol device)
        {
            Invoke(RemoteManagerMethods.Delete, device);
        }

        #endregion

        #region Properties

        [ReplicationIdentifier("C47EC3A4-84E9-4c06-9275-18C861CFF5F5")]
        public enum RemoteManagerProperties
        {
            WirelessDevices,
            WirelessProtocols
        }

        #endregion

        #region Commands

        /// <summary>
        /// Delete is declared first, so it has implicit value 0 and Create has 1.
        /// </summary>
        [ReplicationIdentifier("606305AC-88B0-11DC-B6B2-207255D89593")]
        public enum RemoteManagerMethods
        {
            Delete,
            Create
        }

        #endregion

    }
}
