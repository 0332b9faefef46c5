using System;
using System.Threading;

using TalriTro.Replication;

namespace TalriTro.WiCenter.Core
{
    /// <summary>
    /// AutoConnectManager
    ///  The AutoConnectManager maintains the Auto-Connect list for Radios and sends that to 
    ///  the clients on changes.
    /// </summary>
    [ReplicationItem("58F567A9-0B28-4a74-B304-F52A8A79505C")]
    [ReplicationClientItem]
    public class AutoConnectManager : ReplicationBase
    {
        /// <summary>
        ///  This constructor is provided to ensure the AutoConnectManager can
        ///  be constructed over the replication interface. Note that no properties
        ///  are set at this point as the replication component will do that after
        ///  construction.
        /// </summary>
        public AutoConnectManager()
        {

        }

        /// <summary>
        ///  This property represents the list of all Radios.
        /// </summary>
        [ReplicationProperty(Properties.RadioList, IsPersistant=true)]
        public ReplicatedList<WirelessProtocol> RadioList
        {
            // No setter is declared, so callers cannot replace the list. The order changes through
            // SwapRadios and ReOrderAutoList.
            get { return(GetProperty<ReplicatedList<WirelessProtocol>>(Properties.RadioList));}
        }

        /// <summary>
        /// This property represents whether or not the Auto-Connect manager is enabled.
        /// By default, this value is "true" or enabled.
        /// </summary>
        [ReplicationProperty(Properties.Enabled, IsPersistant=true)]
        [System.ComponentModel.DefaultValue(true)]
        public bool Enabled
        {
            get { return (GetProperty<bool>(Properties.Enabled)); }
            // Unlike the protected internal setters of State and NumberOfRegisteredInterfaces,
            // this setter is only protected. Other classes in this assembly therefore cannot
            // assign it.
            protected set { SetProperty<bool>(Properties.Enabled, value); }
        }

        /// <summary>
        /// This property represents the <see cref="AutoConnectManagerState" /> of this <see cref="AutoConnectManager" />.  The state
        /// represents the current state of the Manager.
        /// </summary>
        [ReplicationProperty(Properties.State)]
        public AutoConnectManagerState State
        {
            get { return (GetProperty<AutoConnectManagerState>(Properties.State)); }
            protected internal set { SetProperty<AutoConnectManagerState>(Properties.State, value); }
        }

        /// <summary>
        /// This property represents the number of registered interfaces with the AutoConnectManager.
        /// </summary>
        [ReplicationProperty(Properties.NumberOfRegisteredInterfaces)]
        public int NumberOfRegisteredInterfaces
        {
            get { return (GetProperty<Int32>(Properties.NumberOfRegisteredInterfaces)); }
            protected internal set { SetProperty<Int32>(Properties.NumberOfRegisteredInterfaces, value); }
        }

        /// <summary>
        /// Enumeration of supported methods.
        /// </summary>
        [ReplicationIdentifier("A4958A94-9E83-46ac-AE1A-44EE2157D22F")]
        public enum Methods
        {
            /// <summary>
            /// Values follow declaration order, so inserting or reordering members shifts every
            /// later value. Add new members at the end.
            /// </summary>
            RemoveRadio,
            SwapRadios,
            DisableAutoConnect,
            EnableAutoConnect,
            PauseIndefinately,
            Resume
        }

        /// <summary>
        /// Enumeration of supported properties.
        /// </summary>
        [ReplicationIdentifier("C0BEEA12-D858-4bc9-A88C-43BF028C5CE4")]
        public enum Properties
        {
            /// <summary>
            /// The same ordering rule applies: append new members rather than insert them.
            /// </summary>
            RadioList,
            Enabled,
            State,
            NumberOfRegisteredInterfaces,
        }

        /// <summary>
        /// This method is used to disable the Auto-Connect process.
        /// </summary>
        [ReplicationMethod(Methods.DisableAutoConnect)]
        public virtual void DisableAutoConnect()
        {
            Invoke(Methods.DisableAutoConnect);
        }

        /// <summary>
        /// This method is used to swap the positions of two <see cref="WirelessProtocol" />s in the 
        /// Auto-Connect Manager.  This method is only supported when the Auto-Connect Manager is not
        /// enabled or has a <see cref="AutoConnectManagerState" /> of <see cref="AutoConnectManagerState.Paused" />.
        /// </summary>
        /// <param name="firstProtocol">First <see cref="WirelessProtocol" />.</param>
        /// <param name="secondProtocol">Second <see cref="WirelessProtocol" />.</param>
        [ReplicationMethod(Methods.SwapRadios)]
        public virtual void SwapRadios(WirelessProtocol firstProtocol, WirelessProtocol secondProtocol)
        {
            Invoke(Methods.SwapRadios, firstProtocol, secondProtocol);
        }

        /// <summary>
        /// This method is used to enable the Auto-Connect process.  If Auto-Connect is successful then
        /// the <see cref="WirelessProtocol" /> will be connected.  This method will attempt to connect
        /// radios until one successfully connects or no radios are left.
        /// </summary>
        [ReplicationMethod(Methods.EnableAutoConnect)]
        public virtual void EnableAutoConnect()
        {
            Invoke(Methods.EnableAutoConnect);
        }

        /// <summary>
        /// This method is used to indefinately pause the Auto-Connect process.  If a radio
        /// is currently in the process of connecting then the process will complete before the state changes.  This
        /// is a request to <see cref="AutoConnectManager" />.  This method can only be used when the
        /// <see cref="AutoConnectManager" /> is currently enabled, and not currently in 
        /// the <see cref="AutoConnectManagerState.Paused" /> state.
        /// </summary>
        [ReplicationMethod(Methods.PauseIndefinately)]
        public virtual void PauseIndefinately()
        {
            Invoke(Methods.PauseIndefinately);
        }

        /// <summary>
        /// This method is used to resume (or enable) the Auto-Connect process.  By default the indefinate pause is used.
        /// </summary>
        [ReplicationMethod(Methods.Resume)]
        public virtual void Resume()
        {
            Invoke(Methods.Resume);
        }

        /// <summary>
        /// This method is used to remove the association between the AutoConnectManager and the indicated <see cref="WirelessProtocol" />.
        /// If this <see cref="WirelessProtocol" /> is the last <see cref="WirelessProtocol" /> for this <see cref="AdapterProtocol" /> then
        /// this AdapterProtocol will be disabled, if it is also the last <see cref="AdapterProtocol" /> for the Adapter then the WirelessProtocol
        /// will be disabled.  
        /// This method is only supported when the Auto-Connect Manager is not enabled or has an <see cref="AutoConnectManagerState" />
        /// of <see cref="AutoConnectManagerState.Paused" />.
        /// </summary>
        [ReplicationMethod(Methods.RemoveRadio)]
        public virtual void RemoveRadio(WirelessProtocol protocol)
        {
            Invoke(Methods.RemoveRadio, protocol);
        }

        /// <summary>
        /// Utility method to re-order the AutoConnectManager List.
        /// </summary>
        public void ReOrderAutoList(System.Collections.Generic.List<WirelessProtocol> newProtocolConnectOrder)
        {
            // i walks RadioList and j walks the wanted order. The loop stops when either list runs
            // out, and RadioList.Count is read again on every pass. Entries absent from
            // newProtocolConnectOrder keep their slots, and the listed entries fill the slots that
            // listed entries held. For example, if SwapRadios exchanges the two positions, with
            // RadioList [A,B,C] and order [C,A]: i=0 swaps A and C, giving [C,B,A]; i=1 skips B;
            // i=2 swaps A with itself. The result is [C,B,A].
            for (int j = 0, i = 0; i < RadioList.Count && j < newProtocolConnectOrder.Count; i++)
            {              
                if (newProtocolConnectOrder.Contains(RadioList[i]))
                {
                    // The wanted entry is asked ahead of the entry at position i.
                    this.SwapRadios(newProtocolConnectOrder[j], RadioList[i]);

                    // SwapRadios goes through Invoke, so this polls every 5 ms on the calling
                    // thread. The wait ends when position i holds the wanted entry, or after a
                    // few seconds when the swap did not happen (a wanted entry that is not in the
                    // list, for instance).
                    DateTime startTime = DateTime.Now;
                    while ((RadioList[i] != newProtocolConnectOrder[j]) && (DateTime.Now.Subtract(startTime).TotalSeconds <= 3))
                    { 
                        Thread.Sleep(5);
                    }

                    // j advances only after a swap or a wait that ran out, so each wanted entry
                    // is asked for once, in the given order.
                    j++;
                }
            }
        }


    }
}
