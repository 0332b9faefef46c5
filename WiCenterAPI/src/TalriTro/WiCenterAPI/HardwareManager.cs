using System;
using System.Collections.Generic;
using TalriTro.Replication;
using TalriTro.Log;
using TalriTro.WiCenter.Core;

namespace TalriTro.WiCenterAPI
{
   /// <summary>
   /// This class represents the manager used to interact with TerminalPro adapter and
   /// protocol objects. This class can use this manager to perform operations such as
   /// initializing protocols, starting and stopping protocols, setting parameters and
   /// settings that the adapters and protocols allow - in addition to much more.
   /// </summary>
   [ReplicationClientItem()]
   public sealed class HardwareManager : LocalManager
   {
      #region Private_Data
      /// <summary>
      /// Holds each adapter protocol with a discovery under way, at most once each. It is also the
      /// lock for discovery bookkeeping, and Dispose sets it to null.
      /// </summary>
      private List<AdapterProtocol> _discoveryInProgressList;
      #endregion

      /// <summary>
      /// This method implements the default constructor for the hardware manager.
      /// </summary>
      internal HardwareManager()
      {
         // Created here because the discovery handlers lock on it and must never see it null.
         _discoveryInProgressList = new List<AdapterProtocol>();
         return;
      }

      #region Serialization_Methods

      protected override void Dispose(bool isDisposing)
      {
         if (isDisposing)
         {
            // The handlers that OnItemInitialized attached come off, so no discovery event reaches
            // a disposed manager.
            AdapterProtocols.ListUpdated -= new EventHandler<ReplicatedList<AdapterProtocol>.ReplicatedListUpdatedEventArgs>(AdapterProtocols_ListUpdated);
            foreach (AdapterProtocol adapterProtocol in AdapterProtocols.ToArray())
            {
               adapterProtocol.DiscoveryInitiatedEvent -= new ReplicationEventHandler<DiscoveryInitiatedArgs>(adapterProtocol_DiscoveryInitiatedEvent);
               adapterProtocol.DiscoveryCompletedEvent -= new ReplicationEventHandler<DiscoveryCompletedArgs>(adapterProtocol_DiscoveryCompletedEvent);
            }
            // The null check lets Dispose run more than once without failing.
            if (_discoveryInProgressList != null)
            {
               _discoveryInProgressList.Clear();
            }
            _discoveryInProgressList = null;
         }
         base.Dispose(isDisposing);
      }

      #endregion

      #region Internal_Methods

      /// <summary>
      /// Overridden to hook up events.
      /// </summary>
      protected override void OnItemInitialized()
      {
         // we need something to be notified of adapter protocol additions / removals...
         AdapterProtocols.ListUpdated += new EventHandler<ReplicatedList<AdapterProtocol>.ReplicatedListUpdatedEventArgs>(AdapterProtocols_ListUpdated);

         // hookup all the discovery events to start with...
         try
         {
            // ListUpdated is attached before the existing protocols are walked, so protocols added
            // later are hooked by that handler. UnLock sits in finally so the list is released
            // even if a subscription throws.
            AdapterProtocols.Lock();
            foreach (AdapterProtocol adapterProtocol in AdapterProtocols)
            {
               adapterProtocol.DiscoveryInitiatedEvent += new ReplicationEventHandler<DiscoveryInitiatedArgs>(adapterProtocol_DiscoveryInitiatedEvent);
               adapterProtocol.DiscoveryCompletedEvent += new ReplicationEventHandler<DiscoveryCompletedArgs>(adapterProtocol_DiscoveryCompletedEvent);
            }
         }
         finally
         {
            AdapterProtocols.UnLock();
         }

         //chain to the parent prior to finishing up...
         base.OnItemInitialized();
      }

      /// <summary>
      /// Event handler for when an adapter protocol is added or removed - when we need
      /// to continually keep track of these.
      /// </summary>
      private void AdapterProtocols_ListUpdated(object sender, ReplicatedList<AdapterProtocol>.ReplicatedListUpdatedEventArgs e)
      {
         // Only additions and removals matter here. Any other update kind is ignored.
         if (e.ListUpdate == ReplicatedListUpdateEnum.ItemAdded)
         {
            e.Item.DiscoveryInitiatedEvent += new ReplicationEventHandler<DiscoveryInitiatedArgs>(adapterProtocol_DiscoveryInitiatedEvent);
            e.Item.DiscoveryCompletedEvent += new ReplicationEventHandler<DiscoveryCompletedArgs>(adapterProtocol_DiscoveryCompletedEvent);
         }
         else if (e.ListUpdate == ReplicatedListUpdateEnum.ItemRemoved)
         {
            // Fresh delegates on the same instance method compare equal to the ones added, so
            // these lines remove the earlier subscriptions.
            e.Item.DiscoveryInitiatedEvent -= new ReplicationEventHandler<DiscoveryInitiatedArgs>(adapterProtocol_DiscoveryInitiatedEvent);
            e.Item.DiscoveryCompletedEvent -= new ReplicationEventHandler<DiscoveryCompletedArgs>(adapterProtocol_DiscoveryCompletedEvent);
         }
      }

      /// <summary>
      /// This method is generally our connected adapters inform us whenever a discovery process has been initiated.
      /// This allows us to keep track of all discovery processes, to inform whether there's any currently in progress, for instance.
      /// Note that discovery can take different amounts of time depending upon each adapter's implementation of discovery.
      /// Therefore, asnychronous discovery can be initiated by different adapters depending upon the adapter's implementation.
      /// </summary> 
      private void adapterProtocol_DiscoveryInitiatedEvent(object sender, DiscoveryInitiatedArgs e)
      {
         lock (_discoveryInProgressList)
         {
            // A protocol that starts discovery twice before completing is still listed once. One
            // completion then clears it.
            if (!_discoveryInProgressList.Contains(sender as AdapterProtocol))
            {
               _discoveryInProgressList.Add(sender as AdapterProtocol);
            }
         }

         // The event is sent after the lock is released, so handlers never run while holding it.
         // The list already shows the protocol as in progress when they run.
         WiCenterAPI.SendEvent(DiscoveryInitiatedEvent, new object[] { sender, e });
      }

      /// <summary>
      /// This method will receive notification when a discovery process has been completed. Adapters will inform the API of
      /// discovery completions, as the different adapters may perform discovery differently, so the duration of a discovery process
      /// can vary greatly.
      /// </summary>
      private void adapterProtocol_DiscoveryCompletedEvent(object sender, DiscoveryCompletedArgs e)
      {
         lock (_discoveryInProgressList)
         {
            // A completion for a protocol not in the list changes nothing here, but the completed
            // event is still raised.
            if (_discoveryInProgressList.Contains(sender as AdapterProtocol))
            {
               _discoveryInProgressList.Remove(sender as AdapterProtocol);
            }
         }

         // Routed through WiCenterAPI.SendEvent, so the event reaches the registered
         // synchronizer's thread when one is set.
         WiCenterAPI.SendEvent(DiscoveryCompletedEvent, new object[] { sender, e });
      }
      #endregion


      #region Data_Accessors

      /// <summary>
      /// This method is used to detect whether or not a discovery process is in progress overall, maybe even across multiple TerminalPro adapter protocols.
      /// </summary>
      /// <value>True or False indicating discovery in progress across all TerminalPro adapter types or not.</value>
      public bool DiscoveryInProgress
      {
         get
         {
            // A disposed manager has no list and no discovery in progress.
            if ((_discoveryInProgressList != null) && (_discoveryInProgressList.Count > 0)) return true;
            return false;
         }
      }

      /// <summary>
      /// This method determines whether or not discovery is in progress on any adapter protocol of the specific type specified.
      /// </summary>
      /// <param name="adapterProtocolType">Specifies the adapter protocol type that we'd like to check discovery state on.</param>
      /// <value>Returns whether discovery is in progress on the specified adapter protocol type or not.</value>
      public bool IsDiscoveryActive(Type adapterProtocolType)
      {
         if (_discoveryInProgressList == null) return false;
         lock (_discoveryInProgressList)
         {
            foreach (AdapterProtocol adapterprot in _discoveryInProgressList)
            {
               // This is an exact type match: a protocol of a derived type does not count for its
               // base type.
               if (adapterprot.GetType() == adapterProtocolType)
               {
                  return true;
               }
            }
         }
         return false;
      }

      /// <summary>
      /// This function is called to determine all of the protocols that are currently established to support parsing of enabled adapters.
      /// </summary>
      public List<AdapterProtocol> EnabledProtocols
      {
         get
         {
             // A new list is built on each read. It contains only Enabled protocols of
             // adapters that are PresentEnabled. For example, a PresentEnabled adapter with one
             // Enabled and one Disabled protocol adds one entry.
             List<AdapterProtocol> protocols = new List<AdapterProtocol>();
 
             foreach (Adapter adp in Adapters)
             {
                 if (adp.Availability == AdapterAvailability.PresentEnabled)
                 {
                     foreach (AdapterProtocol prot in adp.Protocols)
                     {
                         if (prot.InitializationState == AdapterProtocolInitializationState.Enabled)
                         {
                             protocols.Add(prot);
                         }
                     }
                 }
             }
 
             return protocols;
         }
      }

      #endregion

      #region Public_Events

      /// <summary>
      /// This event is fired when a discovery process has been initiated on any adapter protocol within the TerminalPro core.
      /// </summary>
      /// <remarks>This event may be fired for each adapter protocol, so multiple events of this type may be issued. In cases
      /// where you need to know when all discovery is complete, simply use the DiscoveryInProgress property and the
      /// IsDiscoveryActive method.</remarks>
      public event ReplicationEventHandler<DiscoveryInitiatedArgs> DiscoveryInitiatedEvent;

      /// <summary>
      /// This event is fired when a discovery process has been completed on any adapter protocol within the TerminalPro core.
      /// </summary>
      public event ReplicationEventHandler<DiscoveryCompletedArgs> DiscoveryCompletedEvent;

      #endregion
   }

}
