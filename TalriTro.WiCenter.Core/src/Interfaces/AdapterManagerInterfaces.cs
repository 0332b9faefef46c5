using System;

namespace TalriTro.WiCenter.Core.Interfaces
{
    #region AutoConnect Delegates

    /// <summary>
    /// Delegate for an instance of AutoConnectableProtocol telling  AutoConnectManager to
    /// add a wireless protocol as a potential target for AutoConnect
    /// </summary>
    public delegate void AutoConnectAddRadio(WirelessProtocol wirelessProtocol);


    /// <summary>
    /// Delegate for an instance of AutoConnectableProtocol telling  AutoConnectManager to
    /// remove a wireless protocol, generally because the wireless protocol has disappeared
    /// or become unusable.
    /// </summary>
    public delegate void AutoConnectRemoveRadio(WirelessProtocol wirelessProtocol);

    #endregion

    /// <summary>
    /// Definitions used to Specify AutoConnect cost ratings.
    /// </summary>
    public enum AutoConnectCostRating
    {
        /// <summary>
        /// Doesn't participate in AutoConnect.
        /// </summary>
        None,
        /// <summary>
        /// very low cost compared to other access-point protocols.  
        /// e.g.- 802.11 is between low and medium, 802.15/5 is medium.
        /// </summary>
        Low,
        /// <summary>
        /// medium cost compared to other access-point protocol. 
        /// e.g.- 802.15/5 is medium, 802.11 is between medium and high.
        /// </summary>
        Medium,
        /// <summary>
        /// very high cost compared to other access-point protocols.  
        /// e.g.- 802.11 is between medium and high, 802.15/5 is medium.
        /// </summary>
        High

    }

    /// <summary>
    /// Definitions used to Specify AutoConnect speed ratings.
    /// </summary>
    public enum AutoConnectSpeedRating
    {
        /// <summary>
        /// the access-point is slower than another protocol which could be used.
        /// </summary>
        Slow,
        /// <summary>
        /// the access-point is as fast as any other protocol which could be used.
        /// </summary>
        Moderate,
        /// <summary>
        /// the access-point is faster than other protocols which could be used.
        /// </summary>
        Fast,
        /// <summary>
        /// the access-point is much faster than other protocols which could be used.
        /// </summary>
        Faster,
    }

    /// <summary>
    /// Interface for managers of AutoConnectable protocols.
    /// </summary>
    public interface IAutoConnectableManager
    {
        /// <summary>
        /// Gives the manager the two callbacks used to add a wireless protocol as an auto-connect
        /// target and to remove it again.
        /// </summary>
        void InitializeDelegates(AutoConnectAddRadio addRadioDelegate, AutoConnectRemoveRadio removeRadioDelegate);
    }
    
    /// <summary>
    /// Describes a protocol that auto-connect can choose. A Cost of None means it does not take
    /// part. Speed values rise from Slow (0) to Faster (3).
    /// </summary>
    public interface IAutoConnectableProtocol
    {
        /// <summary>
        /// Indicates if the protocol can be used for AutoConnect
        /// </summary>
        bool AutoConnectionPossible { get; }

        /// <summary>
        /// indicates if the protocol can be used for AutoConnect
        /// </summary>
        bool ParticipateInAutoConnect { get; }


        /// <summary>
        /// Cost rating of this protocol
        /// </summary>
        AutoConnectCostRating Cost { get; }

        /// <summary>
        /// Speed rating of this protocol
        /// </summary>
        AutoConnectSpeedRating Speed { get; }

        /// <summary>
        /// specifies the type of the wireless-protocol object
        /// </summary>
        Type WirelessProtocolType { get; }
    }
}
