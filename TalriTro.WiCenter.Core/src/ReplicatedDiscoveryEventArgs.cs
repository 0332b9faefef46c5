using System;

using TalriTro.Replication;

namespace TalriTro.WiCenter.Core
{
    /// <summary>
    /// EventArgs to indicate the start of the <see cref="AdapterProtocol" /> Discovery.
    /// </summary>
    [ReplicationItem("ED460A0C-9611-40aa-8FA0-8B4C1C798B51", IsTemporary=true)]
    [ReplicationServerItem]
    [ReplicationClientItem]
    public class DiscoveryInitiatedArgs : ReplicationEventArgs
    {
        /// <summary>
        /// This leaves both properties unset. The constructor is internal, so only this assembly
        /// can create an instance.
        /// </summary>
        internal DiscoveryInitiatedArgs()
        {

        }

        /// <summary>
        /// time is in milliseconds. SendDiscoveryInitiatedEvent passes the rounded
        /// TotalMilliseconds of its TimeSpan.
        /// </summary>
        internal DiscoveryInitiatedArgs(Int32 time, AdapterProtocol protocol)
        {
            TimeToComplete_ms = time;
            Protocol = protocol;
        }

        [ReplicationProperty(DiscoveryInitiatedArgsProperty.TimeToComplete_ms)]
        public Int32 TimeToComplete_ms
        {
            get { return (GetProperty<Int32>(DiscoveryInitiatedArgsProperty.TimeToComplete_ms)); }
            internal set { SetProperty<Int32>(DiscoveryInitiatedArgsProperty.TimeToComplete_ms, value); }
        }

        /// <summary>
        /// This property represents the <see cref="AdapterProtocol" /> originating the EventArgs.
        /// </summary>
        [ReplicationProperty(DiscoveryInitiatedArgsProperty.Protocol)]
        public AdapterProtocol Protocol
        {
            get { return (GetProperty<AdapterProtocol>(DiscoveryInitiatedArgsProperty.Protocol)); }
            internal set { SetProperty<AdapterProtocol>(DiscoveryInitiatedArgsProperty.Protocol, value); }            
        }        
    }

    /// <summary>
    /// ReplicationEventArgs to indicate that the <see cref="AdapterProtocol.DiscoveryInitiatedEvent" /> has completed.
    /// </summary>
    [ReplicationServerItem]
    [ReplicationClientItem]
    [ReplicationItem("3D3A975F-DF14-404a-9219-71486BA29810", IsTemporary=true)]
    public class DiscoveryCompletedArgs : ReplicationEventArgs
    {
        internal DiscoveryCompletedArgs()
        { }

        /// <summary>
        /// This carries only the originating protocol. Unlike DiscoveryInitiatedArgs, it has no
        /// time value.
        /// </summary>
        internal DiscoveryCompletedArgs(AdapterProtocol protocol)
        {
            Protcol = protocol;
        }

        /// <summary>
        /// This property represents the <see cref="AdapterProtocol" /> that originated the
        /// <see cref="DiscoveryCompletedArgs" />.
        /// </summary>
        [ReplicationProperty(DiscoveryCompletedArgsProperty.Protocol)]
        public AdapterProtocol Protcol 
        {
            get { return (GetProperty<AdapterProtocol>(DiscoveryCompletedArgsProperty.Protocol)); }
            internal set { SetProperty<AdapterProtocol>(DiscoveryCompletedArgsProperty.Protocol, value); }
        }
    }
}
