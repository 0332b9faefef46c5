/*
 * LocalManager is the abstract base for the local side: replicated, persisted lists of adapters,
 * adapter managers and adapter protocols. Lookups walk a ToArray snapshot of AdapterManagers, so a
 * concurrent change to the list does not disturb a loop in progress. The remote device search runs
 * on a thread-pool thread and asks each manager in turn. ConnectToDevice connects a protocol
 * directly through IConnectable.
 */
using System;
using TalriTro.Replication;
using TalriTro.Log;
using TalriTro.WiCenter.Core.Interfaces;

namespace TalriTro.WiCenter.Core
{
    [ReplicationItem("A2EBAAEC-0753-40ed-9CF3-89D83CA901C2")]
    public abstract class LocalManager : ReplicationBase
    {
        [ReplicationProperty(Properties.Adapters, IsPersistant = true)]
        public ReplicatedList<Adapter> Adapters
        {
            get { return GetProperty<ReplicatedList<Adapter>>(Properties.Adapters); }
        }

        [ReplicationProperty(Properties.AdapterManagers, IsPersistant = true)]
        public ReplicatedList<AdapterManager> AdapterManagers
        {
            get { return GetProperty<ReplicatedList<AdapterManager>>(Properties.AdapterManagers); }
        }

        [ReplicationProperty(Properties.AdapterProtocols, IsPersistant = true)]
        public ReplicatedList<AdapterProtocol> AdapterProtocols
        {
            get { return GetProperty<ReplicatedList<AdapterProtocol>>(Properties.AdapterProtocols); }
        }

        #region Commands

        /// <summary>
        /// Returns the first manager in list order whose runtime type is interfaceType or derives
        /// from or implements it, or null when none matches.
        /// </summary>
        public AdapterManager GetAdapterManager(Type interfaceType)
        {
            foreach(AdapterManager adapterManager in AdapterManagers.ToArray())
            {
                if(interfaceType.IsAssignableFrom(adapterManager.GetType()))
                {
                    return adapterManager;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Matches with `is`, so a subclass of the requested type also matches.
        /// default(AdapterManagerType) is null, because the constraint makes it a reference type.
        /// </summary>
        public AdapterManagerType GetAdapterManager<AdapterManagerType>() where AdapterManagerType : AdapterManager
        {
            foreach(AdapterManager adapterManager in AdapterManagers.ToArray())
            {
                if(adapterManager is AdapterManagerType)
                {
                    return (AdapterManagerType)adapterManager;
                }
            }
            return default(AdapterManagerType);
        }

        /// <summary>
        /// Returns immediately. The search runs later on a pool thread, so callers get no
        /// completion signal and see no exceptions.
        /// </summary>
        public void InitiateRemoteDeviceSearch()
        {
            System.Threading.ThreadPool.QueueUserWorkItem(InitiateRemoteDeviceSearchThreaded);
        }

        private void InitiateRemoteDeviceSearchThreaded(Object state)
        {
            try
            {
                Logging.Add("LocalManager.InitiateRemoteDeviceSearchThreaded: Starting...", MessageLevel.Debug);

                foreach(AdapterManager adapterManager in AdapterManagers.ToArray())
                {
                    // Each manager has its own try, so a failure in one is logged and the
                    // remaining managers are still asked to search.
                    try
                    {
                        adapterManager.InitiateRemoteDeviceSearch();
                    }
                    catch (Exception ex)
                    {
                        Logging.Add(ex);
                    }
                }
            
            }
            catch(Exception ex)
            {
                Logging.Add(ex);
            }
            finally
            {
                Logging.Add("LocalManager.InitiateRemoteDeviceSearchThreaded: Stopping...", MessageLevel.Debug);
            }
        }
         
        /// <summary>
        /// Unlike Adapter.Connect, this calls the protocol's own IConnectable.Connect and returns
        /// nothing. A null argument throws before the type check.
        /// </summary>
        public void ConnectToDevice(WirelessProtocol wirelessProtocol)
        {
            if(wirelessProtocol == null)
            {
                throw new ArgumentNullException("radio");
            }

            if(!(wirelessProtocol is IConnectable))
            {
                throw new ArgumentException("Wireless Protocol must have the interface IConnectable");
            }

            (wirelessProtocol as IConnectable).Connect();
        }
        #endregion

        #region Properties

        [ReplicationIdentifier("E883A601-9363-407c-A44C-4612DDD608A7")]
        public enum Properties
        {
            Adapters,
            AdapterManagers,
            AdapterProtocols
        }

        #endregion
    }
}
