using System;
using System.Net.Sockets;

using TalriTro;
using TalriTro.Log;
using TalriTro.Replication;
using TalriTro.WiCenter.Core;

namespace TalriTro.WiCenterAPI
{
   /// <summary>
   /// This class starts and stops the replication client used by the TerminalPro API.
   /// </summary>
   internal static class Client
   {
        /// <summary>
        /// Set to true only after StartReplication succeeds and back to false only after
        /// StopReplication succeeds. A failed start or stop leaves it unchanged.
        /// </summary>
        private static bool Started;

      /// <summary>
      /// This method is called to start the TerminalPro client.
      /// <para>This method will register and start the ReplicationManager,
      /// as well as attempt to connect to a previously attached TerminalPro Server.</para>
      /// </summary>
      /// <param name="clientGuid">Specifies that unique Guid that represents the client.</param>
      /// <param name="clientName">Specifies the friendly name of the client.</param>
      public static bool Start(Guid clientGuid, string clientName)
      {
         Logging.Add("WiCenterAPI.Server: Starting...");

         if (!Started)
         {
            // The endpoint, client identity, IPC method, assemblies and event delegate are all
            // handed to the ReplicationManager before StartReplication is called last.
            ReplicationManager.RegisterEndPoint(ReplicationEndPoint.Client);
            ClientReplication.RegisterClient(clientName, clientGuid);
            ReplicationManager.RegisterIpcMethod(ReplicationIpc.WCF);
            // RadioAssemblies returns the API's own ExtensionAssemblies list, not a copy.
            ReplicationManager.RegisterAssemblies(WiCenterAPI.RadioAssemblies);

            //register the tpro api as well...
            ReplicationManager.SetSendEventDelegate(new OverrideEventSendDelegate(WiCenterAPI.SendEvent));

            // start the replication...
            if (ReplicationManager.StartReplication())
            {
               Logging.Add("ReplicationManager has been started, client has now been initialized");
               Started = true;
               return true;
            }
            else
            {
               Logging.Add("ReplicationManager failed to start replication.", MessageLevel.Error);
            }
         }
         else
         {
            // A second Start while started returns false and leaves the replication manager
            // untouched.
            Logging.Add("Cannot start client - it's already started", MessageLevel.Warning);
         }

         return false;
      }

      /// <summary>
      /// Stops the client and shutdown.
      /// </summary>
      public static bool Stop()
      {
         Logging.Add("Client.Stop: Starting...");
         if (Started)
         {
            // If stopping fails, Started stays true so Stop can be tried again. Execution falls
            // through to the failure log and returns false.
            if (!ReplicationManager.StopReplication())
            {
               Logging.Add("Client.Stop: ReplicationManager failed to stop replication");
            }
            else
            {
               Started = false;
               Logging.Add("Client.Stop: Completed.");
               return true;
            }
         }
         else
         {
            Logging.Add("Client.Stop: Cannot Stop Client - it's not started", MessageLevel.Warning);
         }

         Logging.Add("Client.Stop: Failed...", MessageLevel.Warning);
         return false;
      }

      /// <summary>
      /// Determines whether the process was started or not.
      /// </summary>
      /// <value>True or false.</value>
      public static bool IsStarted
      {
         get
         {
            return Started;
         }
      }
   }
}
