using System;
using System.Drawing;
using TalriTro.Log;
using TalriTro.Replication;

namespace TalriTro.WiCenter.Core
{
    #region Enumerations

    /// <summary>
    /// ResultCode enumeration represents the Success or Failure of the messages or commands issued from the SDK.
    /// </summary>
    public enum WiCenterResultCode
    {
        /// <summary>
        /// The operation was successful.
        /// </summary>
        Success = 0,
        /// <summary>
        /// A parameter was not valid.
        /// </summary>
        InvalidParameter,
        /// <summary>
        /// A save or read operation failed.
        /// </summary>
        ErrorOpeningFile,
        /// <summary>
        /// The action failed.
        /// </summary>
        OperationFailed,
        /// <summary>
        /// There was no open hardware device available to communicate with.
        /// </summary>
        NoEnabledDevices,
        /// <summary>
        /// A required module was not started.
        /// </summary>
        NotStarted,
        /// <summary>
        /// The requested operation is not supported.
        /// </summary>
        NotSupported,
        /// <summary>
        /// The specified application or file could not be found.
        /// </summary>
        ErrorApplication,
        /// <summary>
        /// The method is not yet implemented.
        /// </summary>
        NotYetImplemented,
        /// <summary>
        /// An exception occurred on the server.
        /// </summary>
        Exception
    }

    /// <summary>
    /// Connection status enumeration
    /// </summary>
    public enum WirelessProtocolConnectionState
    {
        /// <summary>
        /// Disconnected State 
        /// </summary>
        NotConnected,
        /// <summary>
        /// Connectable state
        /// </summary>
        Connectable,
        /// <summary>
        /// Connected State
        /// </summary>
        Connected,
        /// <summary>
        /// Limited Connection State
        /// </summary>
        LimitedConnected,
        /// <summary>
        /// Connecting State
        /// </summary>
        Connecting,
        /// <summary>
        /// Disconnecting state.
        /// </summary>
        Disconnecting,
        /// <summary>
        /// Cable Connected State.
        /// </summary>
        CableConnected
    }


    /// <summary>
    /// Enumeration use to help identify the possible errors for any <see cref="WirelessProtocol">WirelessProtocol</see>.
    /// </summary>
    public enum WirelessRadioErrorState
    {
        /// <summary>
        /// No error.
        /// </summary>
        None,

        /// <summary>
        /// An unexpected and undown error.
        /// </summary>
        Unknown,

        /// <summary>
        /// Use to indicate an error during a connection cycle.
        /// </summary>
        ConnectionError,

        /// <summary>
        /// One side in a connection failed to respond within a specified amount of time.
        /// </summary>
        ConnectionTimeout,

        /// <summary>
        /// The instance of <see cref="WirelessProtocol">WirelessProtocol</see> could not be found during a connection cycle.
        /// </summary>
        DeviceNotFound,

        /// <summary>
        /// Adapter absence has been detected in the system.
        /// </summary>
        DeviceDisabled,

        /// <summary>
        /// Indicates that the instance of a <see cref="WirelessProtocol">WirelessProtocol</see> is missing.
        /// </summary>
        DeviceNotInstalled,

        /// <summary>
        /// Indicates that the instance of a <see cref="WirelessProtocol">WirelessProtocol</see> has a 
        /// non-specific issue.
        /// </summary>
        DeviceGenericError,

        /// <summary>
        /// The certificate required for PAN1394 Protocol has expired.
        /// </summary>
        CertificateExpired,

        /// <summary>
        /// The certificate required for PAN1394 Protocol is invalid.
        /// </summary>
        CertificateInvalid
    }

    /// <summary>
    /// Enumeration use to help identify whether a target radio has been authenticated or not.
    /// </summary>
    public enum WirelessRadioAuthentication
    {
        /// <summary>
        /// Error
        /// </summary>
        Error,

        /// <summary>
        /// Unauthenticated.
        /// </summary>
        Unauthenticated,

        /// <summary>
        /// Authenticated.
        /// </summary>
        Authenticated,

        /// <summary>
        /// Favorite.
        /// </summary>
        Favorite,

        /// <summary>
        /// Ignoring.
        /// </summary>
        Ignored
    }

    /// <summary>
    /// Physical Addapter Type
    /// </summary>
    public enum PhysicalAdapterType
    {
        /// <summary>
        /// Unknown comes first, so it is the zero value and the default of PhysicalAdapterType. The
        /// other members take 1, 2 and 3 by position, so reordering them changes their numbers.
        /// </summary>
        Unknown,

        /// <summary>
        /// Usb Adapter type
        /// </summary>
        Usb,

        /// <summary>
        /// Pci Adapter Type
        /// </summary>
        Pci,

        /// <summary>
        /// CF Card adapter
        /// </summary>
        CompactFlash
    }

    /// <summary>
    /// Status of the Adapter.
    /// </summary>
    public enum AdapterAvailability
    {
        /// <summary>
        /// The specified adapter was not found.
        /// </summary>
        NotFound,

        /// <summary>
        /// There is no hardware device in the machine matching the <see cref="Adapter">Adapter</see> definition.
        /// </summary>
        NotPresent,

        /// <summary>
        /// There is a Device with the specified name on the machine, but it is disabled.
        /// </summary>
        PresentDisabled,

        /// <summary>
        /// There is a Device with the specified name on the machine, and it is considered enabled.
        /// </summary>
        PresentEnabled,

        /// <summary>
        /// The hardware Device identified is in a state of flux. This status is transient in
        /// nature.
        /// </summary>
        InFlux
    }

    /// <summary>
    /// Enumeration used to portray the State of the <see cref="AdapterManager">AdapterManager</see>.
    /// </summary>
    public enum AdapterManagerState
    {
        /// <summary>
        /// None state
        /// </summary>
        None,

        /// <summary>
        /// The Manager is Stopping.
        /// </summary>
        Stopping,

        /// <summary>
        /// The Manager is Starting.
        /// </summary>
        Starting,

        /// <summary>
        /// The Manager has been started.
        /// </summary>
        Started,

        /// <summary>
        /// The Manager has been stopped.
        /// </summary>
        Stopped
    }

    /// <summary>
    /// Defines a set of error states for Adapter Protocol
    /// </summary>
    public enum AdapterProtocolError
    {
        /// <summary>
        /// There is no error defined
        /// </summary>
        None,

        /// <summary>
        ///PAN1394 Protocol certificate problem detected
        /// </summary>
        CertificateProblem,

        /// <summary>
        /// Initialization of the protocol failed.
        /// </summary>
        InitializationFailed,

        /// <summary>
        /// Thes mobile device has insufficent power sources for PAN1394
        /// </summary>
        NoAcPower
    }

    /// <summary>
    /// Enumeration that helps represent the initialization state of Adapter Protocols.
    /// </summary>
    public enum AdapterProtocolInitializationState
    {
        /// <summary>
        /// No State defined for Adapter Protocol
        /// </summary>
        None,

        /// <summary>
        /// Protocol is Disabled.
        /// </summary>
        Disabled,

        /// <summary>
        /// Protocol is in Starting State
        /// </summary>
        Starting,

        /// <summary>
        /// Protocol is in Stopping State
        /// </summary>
        Stopping,

        /// <summary>
        /// Protocol is Enabled
        /// </summary>
        Enabled
    }

    /// <summary>
    /// Enumeration that helps represent the activity state of Adapter Protocols.
    /// </summary>
    [Flags]
    public enum AdapterProtocolActivityState
    {
        /// <summary>
        /// Protocol Not Active
        /// </summary>
        Inactive = 0x0000,
        /// <summary>
        /// Device Discovery In Progress
        /// </summary>
        DiscoveryInProgress = 0x0002,
        /// <summary>
        /// Protocol Connection In Progress
        /// </summary>
        ConnectionInProgress = 0x0004,

        /// <summary>
        /// Protocol is Busy.
        /// </summary>
        Busy = 0x8000
    }

    /// <summary>
    /// Enumeration that helps represent airplane mode state for PWiC.
    /// </summary>
    public enum AirplaneMode
    {
        /// <summary>
        /// Airplane Mode Disabled State
        /// </summary>
        AirplaneModeDisabled,

        /// <summary>
        /// Transitioning from Airplane Mode to Non Airplane Mode State
        /// </summary>
        TransitionDisabled,

        /// <summary>
        /// Transitioning from Non Airplane Mode to Airplane Mode State
        /// </summary>
        TransitionEnabled,

        /// <summary>
        /// Airplane Mode Enabled State
        /// </summary>
        AirplaneModeEnabled
    }

    /// <summary>
    /// This enumeration identifies the authentication result type.
    /// </summary>
    public enum AuthenticationResult
    {
        /// <summary>
        /// Indicates that an error occurred.
        /// </summary>
        Error,

        /// <summary>
        /// Indicates that authentication succeeded.
        /// </summary>
        Success,

        /// <summary>
        /// Indicates that authentication timed out.
        /// </summary>
        TimedOut,

        /// <summary>
        /// Indicates that authentication failed (i.e. the two devices do not have the same
        /// passphrase).
        /// </summary>
        Failed
    }

    /// <summary>
    /// Represents the state of auto connect manager.
    /// </summary>
    public enum AutoConnectManagerState
    {
        /// <summary>
        /// Not yet started
        /// </summary>
        NotStarted,

        /// <summary>
        /// Pauses for user interaction
        /// </summary>
        PausedForUserInteraction,

        /// <summary>
        /// Pause indefinate
        /// </summary>
        PausedIndefinately,

        /// <summary>
        /// Active
        /// </summary>
        Active,

        /// <summary>
        /// Active but not doing anything.
        /// </summary>
        ActiveIdle
    }

    /// <summary>
    /// This enumeration identifies the permitted connection results.
    /// </summary>
    public enum ConnectionResult
    {
        /// <summary>
        /// Indicates that the connection succeeded.
        /// </summary>
        Success,

        /// <summary>
        /// Indicates that the connection failed.
        /// </summary>
        Failed,

        /// <summary>
        /// Indicates that the device was not found.
        /// </summary>
        DeviceNotFound,

        /// <summary>
        /// Indicates that the device did not respond within the allotted time.
        /// </summary>
        DeviceTimedOut
    }

    /// <summary>
    /// Enumeration that represents a generic set of device <see cref="DeviceFamily">DeviceFamily</see>.
    /// </summary>
    [Flags]
    public enum DeviceFamily
    {
        /// <summary>
        /// Unknown Device Family.
        /// </summary>
        Unknown = 0x00000000,

        /// <summary>
        /// Computer device family.
        /// </summary>
        Computers = 0x00000001,

        /// <summary>
        /// Access Point device family.
        /// </summary>
        AccessPoint = 0x00000002,

        /// <summary>
        /// Audio device family.
        /// </summary>
        Audio = 0x00000004,

        /// <summary>
        /// Communication device family.
        /// </summary>
        Communication = 0x00000008,

        /// <summary>
        /// Input device family.
        /// </summary>
        InputDevices = 0x00000010,

        /// <summary>
        /// Imaging device family.
        /// </summary>
        Imaging = 0x00000020,

        /// <summary>
        /// Prining device family.
        /// </summary>
        Printing = 0x00000040,

        /// <summary>
        /// Mass Storage device family.
        /// </summary>
        MassStorage = 0x00000080,

        /// <summary>
        /// Hubs device family.
        /// </summary>
        Hubs = 0x00000100,

        /// <summary>
        /// Other/Unspecified device family.
        /// </summary>
        Other = 0x00000200
    }

    /// <summary>
    /// Defines the different Licensed states that a WPT Enabled Device can be in.
    /// </summary>
    public enum LicenseState
    {
        /// <summary>
        /// WPT Support has not been Licensed.
        /// </summary>
        Invalid,

        /// <summary>
        /// WPT Support License has Expired.
        /// </summary>
        Expired,

        /// <summary>
        /// WPT Support has never been licensed.
        /// </summary>
        Missing,

        /// <summary>
        /// Valid WPT Device License.
        /// </summary>
        Valid
    }

    /// <summary>
    /// Possible power modes of a radio protocol
    /// </summary>
    public enum RadioPowerMode
    {
        /// <summary>
        /// No power at all
        /// </summary>
        Off,
        /// <summary>
        /// Low power : short range
        /// </summary>
        Low,
        /// <summary>
        /// Normal power : normal range
        /// </summary>
        Normal,
        /// <summary>
        /// High power : high range
        /// </summary>
        High
    }

    /// <summary>
    /// Regions enumeration
    /// </summary>
    public enum RegionIdentifier
    {
        /// <summary>
        /// Global Region
        /// </summary>
        Global,

        /// <summary>
        /// USA Region
        /// </summary>
        USA,

        /// <summary>
        /// Japan Region
        /// </summary>
        Japan,

        /// <summary>
        /// Korea Region
        /// </summary>
        Korea,

        /// <summary>
        /// Europe Region
        /// </summary>
        Europe,

        /// <summary>
        /// Canada Region
        /// </summary>
        Canada
    }

    /// <summary>
    /// Values follow declaration order: Invalid is 0, NotSecure is 1 and Secure is 2.
    /// </summary>
    public enum RemoteDeviceSecurity
    {
        /// <summary>
        /// As the zero value, Invalid is what an unset RemoteDeviceSecurity holds, not NotSecure.
        /// </summary>
        Invalid,
        /// <summary>
        /// Inserting a member before this one would shift both it and Secure, which matters
        /// wherever the value is stored or compared as a number.
        /// </summary>
        NotSecure,
        /// <summary>
        /// Secure is the highest value; no code here orders security levels by number.
        /// </summary>
        Secure
    }

    /// <summary>
    /// Enumerates the possible tasks that can be invoked when
    /// the connection process is complete.
    /// </summary>
    public enum RemoteDeviceTask
    {
        /// <summary>
        /// Transfer files to or from the remote device.
        /// </summary>
        TransferFiles,

        /// <summary>
        /// Connect to the Internet using the remote device.
        /// </summary>
        ConnectToInternet,

        /// <summary>
        /// Stream or receive streaming audio or video using 
        /// the remote device.
        /// </summary>
        Audio
    }


    /// <summary>
    /// Defines a set of values that can be used to indicate the strength of a wireless <see
    /// cref="Pan1394OneUsb.Pan1394Protocol">Pan1394Protocol</see> signal.
    /// <note type="caution">
    /// Using a specific enumeration value to mean something specific is unreliable due to various factors, including
    /// different technologies needed for each physical medium.
    /// </note>
    /// </summary>
    public enum SignalStrength
    {
        /// <summary>
        /// Indicates that the attempt to retrieve the signal strength failed.
        /// </summary>
        Error,

        /// <summary>
        /// Indicates that the protocol is not receiving any signal.
        /// </summary>
        NoSignal,

        /// <summary>
        /// Indicates that the protocol signal is at a minimum.
        /// </summary>
        VeryLow,

        /// <summary>
        /// Indicates that the protocol signal is low.
        /// </summary>
        Low,

        /// <summary>
        /// Indicates that the protocol signal is good.
        /// </summary>
        Good,

        /// <summary>
        /// Indicates that the protocol signal is very good.
        /// </summary>
        VeryGood,

        /// <summary>
        /// Indicates that the protocol signal is excellent.
        /// </summary>
        Excellent
    }

    /// <summary>
    /// States that indicate the state of the stack.
    /// </summary>
    public enum WirelessDeviceType
    {
        /// <summary>
        /// Indicates the stack is unknown (not running or not responding).
        /// </summary>
        Unknown,

        /// <summary>
        /// Indicates the stack is running on a computer.
        /// </summary>
        Computer,

        /// <summary>
        /// Indicates the stack is running on a PDA.
        /// </summary>
        PDA
    }
    #endregion

    #region Argument Classes

    /// <summary>
    /// Defines the complete set of Replication IDs for the <see
    /// cref="DiscoveryInitiatedArgs">DiscoveryInitiatedArgs</see> class.
    /// </summary>
    [ReplicationIdentifier("6BBEC443-EF43-41ae-9E1E-71B31F458D83")]
    public enum DiscoveryInitiatedArgsProperty
    {
        /// <summary>
        /// Represents the ID of the TimeToComplete property.
        /// </summary>
        TimeToComplete_ms,

        /// <summary>
        /// Represents the ID of the Protocol property.
        /// </summary>
        Protocol
    }

    /// <summary>
    /// Defines the complete set of Replication IDs for the <see
    /// cref="DiscoveryCompletedArgs">DiscoveryCompletedArgs</see> class.
    /// </summary>
    [ReplicationIdentifier("C70011DE-F965-403f-A85A-9630A3B1C88C")]
    public enum DiscoveryCompletedArgsProperty
    {
        /// <summary>
        /// Represents the ID of the Protocol property.
        /// </summary>
        Protocol
    }
    #endregion
}

namespace TalriTro.WiCenter.Core.Interfaces
{
    #region Interfaces
    /// <summary>
    /// IWiCenterableAgent interface exposes the methods
    /// and properties/events related to WiCenter Agent.
    /// </summary>
    public interface IWiCenterAgent
    {
        /// <summary>
        /// Specifies the Identifier used to identify a WiCenter Agent.
        /// </summary>
        UInt64 DeviceIdentifier { get; }

        /// <summary>
        /// Indicates the WiCenter Agent type. 
        /// </summary>
        WiCenterAgentType WiCenterAgent { get; }

        /// <summary>
        /// Indicates if the WiCenter Agent information
        /// has been populated.
        /// </summary>
        bool WiCenterAgentPopulated { get; }

        /// <summary>
        /// Specifies the device image.
        /// </summary>
        Bitmap DeviceImage { get; }

        /// <summary>
        /// Indicates if the device image is found in the folder.
        /// </summary>
        bool DeviceImageFound { get; }

        /// <summary>
        /// Initializes the WiCenter Agent, including the parent
        /// object and store information.
        /// </summary>
        void InitializeWiCenterAgent();
    }

    /// <summary>
    /// Enumerates the different WiCenter Agent types.
    /// </summary>
    public enum WiCenterAgentType
    {
        /// <summary>
        /// Undefined type.
        /// </summary>
        None,

        /// <summary>
        /// Regular device.
        /// </summary>
        Regular,

        /// <summary>
        /// Legacy device.
        /// </summary>
        Legacy
    }

    #endregion
}
