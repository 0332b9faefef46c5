using System;


namespace TalriTro.WiCenter.Core.Interfaces
{
    /// <summary>
    /// Provides Connection support for an <see cref="AdapterProtocol" />.
    /// </summary>
    public interface IConnectable
    {
        /// <summary>
        /// Instruction to connect.
        /// </summary>
        /// <returns>
        /// A ConnectionResult value that represents the result the attempted connection.
        /// </returns>
        ConnectionResult Connect();

        /// <summary>
        /// Cancels a connection attempt and reports its outcome as a ConnectionResult, like
        /// Connect.
        /// </summary>
        ConnectionResult CancelConnect();

        /// <summary>
        /// For AdapterProtocols that are not currently connected, this
        /// method may initiate a Discovery and connect to the
        /// WirelessProtocol that has the best signal strength.
        /// </summary>
        ConnectionResult RepairConnection();

        /// <summary>
        /// Connect to a specific adapter.
        /// </summary>
        /// <param name="adapter">
        /// Specific adapter to connect to.
        /// </param>
        /// <returns>
        /// A ConnectionResult value that represents the result the attempted connection.
        /// </returns>
        ConnectionResult Connect(Adapter adapter);

        /// <summary>
        /// Connect to an remote device, after which the remote
        /// device will attempt to execute a task and, if possible,
        /// integrate the mobile device with the chosen task/device.
        /// </summary>
        /// <param name="task">
        /// Task that will be executed by the remote device after connection.
        /// </param>
        /// <returns>
        /// A ConnectionResult value that represents the result of the attempted
        /// connection and the specified task.
        /// </returns>
        ConnectionResult Connect(RemoteDeviceTask task);

        /// <summary>
        /// Connect to a specific adapter and allow the remote device to execute 
        /// the specified task after conneciton.
        /// </summary>
        /// <param name="adapter">
        /// Specific adapter to connect to.
        /// </param>
        /// <param name="task">
        /// Task that will be executed by the remote device after connection.
        /// </param>
        /// <returns>
        /// A ConnectionResult value that represents the result of the attempted
        /// connection and the specified task.
        /// </returns>
        ConnectionResult Connect(Adapter adapter, RemoteDeviceTask task);

    }

    /// <summary>
    /// Provides Disconnection support for an <see cref="AdapterProtocol" />.
    /// </summary>
    public interface IDisconnectable
    {
        /// <summary>
        /// Instruction to disconnect.
        /// </summary>
        /// <returns>
        /// A WiCenterResultCode value that represents the result of the attempted disconnection.
        /// </returns>
        WiCenterResultCode Disconnect();
    }

    /// <summary>
    /// Provides Discovery support for an <see cref="AdapterProtocol" />.
    /// </summary>
    public interface IDiscoverable
    {
        /// <summary>
        /// Initiates a search for devices in the immediate area.
        /// </summary>
        WiCenterResultCode InitiateRemoteDeviceSearch();

        /// <summary>
        /// Cancels a search that has been initiated by the
        /// InitiateRemoteDeviceSearch method.  If an inquiry is not
        /// actually running, but the protocol is marked as Inquiring,
        /// the protocol will be reset to standard mode.
        /// </summary>
        WiCenterResultCode CancelRemoteDeviceSearch();

        // timespan (in seconds) remaining for the discovery to be completed.
        TimeSpan DiscoveryTime { get; }
    }

    /// <summary>
    /// AdapterManager falls back to this for Enabled protocols that are not IDiscoverable: it calls
    /// SetConnectable(true) when a search starts and SetConnectable(false) when the search is
    /// cancelled.
    /// </summary>
    public interface IAllowConnectable
    {
        /// <summary>
        /// Enables or disables the connectability of the protocol.
        /// </summary>
        void SetConnectable(bool bEnabled);
    }
}
