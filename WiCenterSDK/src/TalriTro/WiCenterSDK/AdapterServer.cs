/*
 * Keeps a server-side adapter's presence state in step with Windows device notifications and with
 * the protocols and radios it owns. HandleDeviceNotification maps each device event to
 * AdapterArrival or AdapterRemoved. These copy the adapter's Availability and IsPresent into its
 * protocols under the Protocols lock and start or stop their management. Removal also marks
 * matching wireless protocols as not connected. Protocols and radios join through the Add methods
 * and leave when they raise Disposed, because each Add subscribes a handler that calls the
 * matching Remove. Once Destroyed is set, notifications and the add and remove calls return
 * without effect.
 */
using System;
using System.Collections.Generic;

using TalriTro;
using TalriTro.Log;
using TalriTro.Replication;
using TalriTro.WiCenter.Core;
using TalriTro.WindowsAPI;

namespace TalriTro.WiCenterSDK
{
    [ReplicationServerItem]
    public sealed class AdapterServer : Adapter
    {
        /// <summary>
        /// Internal, so only code in this assembly can create instances.
        /// </summary>
        internal AdapterServer()
            : base()
        {
        }

        /// <summary>
        /// Availability and IsPresent are set before the loop because each protocol copies them
        /// from this adapter. Management is stopped on every protocol whether or not it has a
        /// ParentManager. Only the wireless-protocol step depends on ParentManager.
        /// </summary>
        private void AdapterRemoved()
        {
            if (Destroyed)
                return;

            Logging.Add("AdapterServer.AdapterRemoved: Starting...", Log.MessageLevel.Normal);

            this.Availability = AdapterAvailability.NotPresent;
            this.IsPresent = false;

            try
            {
                Protocols.Lock();

                foreach (AdapterProtocol protocol in Protocols)
                {
                    protocol.Availability = this.Availability;
                    protocol.IsPresent = this.IsPresent;

                    protocol.StopManagement();

                    //Lets reflect this in all wireless protocols too...
                    if (protocol.ParentManager != null)
                    {
                        try
                        {
                            // Lock order is adapter Protocols, then the manager's
                            // WirelessProtocols. Only wireless protocols parented to this adapter
                            // protocol are marked NotConnected.
                            protocol.ParentManager.WirelessProtocols.Lock();

                            foreach (WirelessProtocol wirelessProtocol in protocol.ParentManager.WirelessProtocols)
                                if (wirelessProtocol.ParentAdapterProtocol == protocol)
                                    wirelessProtocol.SetConnectionState(WirelessProtocolConnectionState.NotConnected);
                        }
                        finally
                        {
                            protocol.ParentManager.WirelessProtocols.UnLock();
                        }
                    }
                }
            }
            finally
            {
                Protocols.UnLock();
            }

            Logging.Add("AdapterServer.AdapterRemoved: Completed.", Log.MessageLevel.Normal);
        }

        /// <summary>
        /// The adapter's own fields always change. Protocols are refreshed and restarted only when
        /// a parent manager exists and ManageAdapters is true. Otherwise they keep the Availability
        /// and IsPresent they last copied, which after a removal is NotPresent.
        /// </summary>
        private void AdapterArrival()
        {
            if (Destroyed)
                return;

            Logging.Add("AdapterServer.AdapterArrival: Starting...", Log.MessageLevel.Normal);

            this.Availability = AdapterAvailability.PresentEnabled;
            this.IsPresent = true;

            if (ParentManager != null && ParentManager.ManageAdapters)
            {
                try
                {
                    Protocols.Lock();

                    foreach (AdapterProtocol protocol in Protocols)
                    {
                        // Refreshes the copied fields first, so each protocol starts management
                        // already seeing PresentEnabled and IsPresent true.
                        SetAdapterProtocolProperties(protocol);

                        protocol.StartManagement();
                    }
                }
                finally
                {
                    Protocols.UnLock();
                }
            }

            Logging.Add("AdapterServer.AdapterArrival: Completed.", Log.MessageLevel.Normal);
        }

        internal void HandleDeviceNotification(NotifyDeviceEvent notifyEvent)
        {
            if (Destroyed)
                return;

            Logging.Add(String.Format("AdapterServer.HandleDeviceNotification: NotifyEvent: {0}", notifyEvent), TalriTro.Log.MessageLevel.Normal);

            switch (notifyEvent)
            {
                case NotifyDeviceEvent.DeviceArrival:
                    AdapterArrival();
                    break;
                // A failed query-remove means the device stays, so the adapter is restored as on
                // arrival. A removal that is queried and then vetoed therefore runs AdapterRemoved
                // for DeviceQueryRemove and then AdapterArrival.
                case NotifyDeviceEvent.DeviceQueryRemoveFailed:
                    AdapterArrival();
                    break;
                // All three removal stages run AdapterRemoved. A later stage after an earlier one
                // applies the same NotPresent state again.
                case NotifyDeviceEvent.DeviceQueryRemove:
                case NotifyDeviceEvent.DeviceRemovePending:
                case NotifyDeviceEvent.DeviceRemoveComplete:
                    AdapterRemoved();
                    break;
                default:
                    Logging.Add(String.Format("Unhandled Device notification: {0}", notifyEvent), Log.MessageLevel.Warning);
                    break;
            }
        }

        /// <summary>
        /// A radio already in Radios is not subscribed to twice, so its Disposed handler runs
        /// RemoveAdapterRadio once. ParentAdapter is still set on every call.
        /// </summary>
        internal void AddAdapterRadio(AdapterRadio radio)
        {
            if (Destroyed)
                return;

            if (radio == null)
                throw new ArgumentNullException("radio");

            if (!Radios.Contains(radio))
            {
                radio.Disposed += new EventHandler(radio_Disposed);
                Radios.Add(radio);
            }

            radio.ParentAdapter = this;
        }

        void RemoveAdapterRadio(AdapterRadio radio)
        {
            if (Destroyed)
                return;

            if (radio == null)
                throw new ArgumentNullException("radio");

            lock (Radios)
            {
                if (Radios.Contains(radio))
                {
                    radio.Disposed -= radio_Disposed;
                    Radios.Remove(radio);
                }
            }
        }

        /// <summary>
        /// The adapter's state is copied into the protocol before the membership check. Adding a
        /// protocol that is already listed still refreshes its fields, without a second Disposed
        /// subscription.
        /// </summary>
        internal void AddAdapterProtocol(AdapterProtocol protocol)
        {
            if (Destroyed)
                return;

            if (protocol == null)
                throw new ArgumentNullException("protocol");

            SetAdapterProtocolProperties(protocol);

            lock (Protocols)
            {
                if (!Protocols.Contains(protocol))
                {
                    protocol.Disposed += new EventHandler(protocol_Disposed);
                    Protocols.Add(protocol);
                }
            }
        }

        /// <summary>
        /// The values are copied, so later changes to this adapter reach a protocol only when this
        /// runs again, as in AddAdapterProtocol and AdapterArrival.
        /// </summary>
        void SetAdapterProtocolProperties(AdapterProtocol adapterProtocol)
        {
            adapterProtocol.ParentAdapter = this;
            adapterProtocol.Availability = this.Availability;
            adapterProtocol.IsPresent = this.IsPresent;
            adapterProtocol.DeviceInstanceId = this.DeviceInstanceId;
            adapterProtocol.SystemDescription = AdapterDescription;
        }
 

        void RemoveAdapterProtocol(AdapterProtocol protocol)
        {
            if (Destroyed)
                return;

            if (protocol == null)
                throw new ArgumentNullException("protocol");

            lock (Protocols)
            {
                if (Protocols.Contains(protocol))
                {
                    protocol.Disposed -= protocol_Disposed;
                    Protocols.Remove(protocol);
                }
            }
        }

        public override WiCenterResultCode EnableHardware()
        {
            // A false result from SetupApi is reported as OperationFailed.
            if (TalriTro.WindowsAPI.SetupApi.EnableHardware(true, DeviceInterface, AdapterDevicePath) == false)
                return WiCenterResultCode.OperationFailed;

            return WiCenterResultCode.Success;
        }

        /// <summary>
        /// Makes the same SetupApi call as EnableHardware, with false as its first argument. A
        /// false result again maps to OperationFailed.
        /// </summary>
        public override WiCenterResultCode DisableHardware()
        {
            if (TalriTro.WindowsAPI.SetupApi.EnableHardware(false, DeviceInterface, AdapterDevicePath) == false)
                return WiCenterResultCode.OperationFailed;

            return WiCenterResultCode.Success;
        }

        /// <summary>
        /// The as-cast turns a sender that is not an AdapterRadio into null. RemoveAdapterRadio
        /// rejects that with ArgumentNullException unless the adapter is already destroyed.
        /// </summary>
        void radio_Disposed(object sender, EventArgs e)
        {
            RemoveAdapterRadio(sender as AdapterRadio);
        }

        /// <summary>
        /// Same pattern for protocols, leading to RemoveAdapterProtocol.
        /// </summary>
        void protocol_Disposed(object sender, EventArgs e)
        {
            RemoveAdapterProtocol(sender as AdapterProtocol);
        }

    }
}
