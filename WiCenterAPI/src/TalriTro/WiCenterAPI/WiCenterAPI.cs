using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.ComponentModel;
using TalriTro;
using TalriTro.WiCenter.Core;
using TalriTro.Log;
using TalriTro.Replication;

namespace TalriTro.WiCenterAPI
{
   /// <summary>
   /// This class exposes the complete TerminalPro Application Programming Interface (API).
   /// It provides complete classes / interfaces / events / delegates / enumerations / structures
   /// for writing client applications that integrate tightly with TerminalPro.
   /// </summary>
   /// <remarks>This class contains both static methods and events. All revisions of the WiCenter protocol
   /// must maintain backwards compatibility with all previous protocol revisions, which is handled within
   /// the WiCenter API. This allows WiCenter plugins to work with all current and previous releases of
   /// WiCenter applications (or just the WiCenterAPI.dll w/in the case of the WiCenter service). This is
   /// important because we don't want every client of the API to have to recompile and upgrade their code
   /// in order to work on future versions of WiCenter software.</remarks>
   public static class WiCenterAPI
   {
      #region Public_Methods

      /// <summary>
      /// This method can be explicitly called by any non-WiCenter client application, in order to register a custom radio extension
      /// with the WiCenter API assembly. If an extension isn't registered, the API assemblies can't be loaded by the remote applications and
      /// the api will not exactly know how to communciate any non-standard API items.
      /// <para>This method is generally used when we'd like to extend WiCenter's
      /// communications capabilities, and need to load non-standard API code in to the process (with respect to the PRO hub or the SNAP SIM).</para>
      /// </summary>
      /// <param name="clientRadioExtension">This is the assembly reference to the client's non-standard API code that we'd like to have
      /// loaded into the Engine and SNAP SIM.</param>
      /// <remarks>If any remote process communicates non-standard WiCenter API code, any other remote processes that interact with the
      /// init process will fail unless the custom radio extension is first registered with all parties. The radio extension must only be registered
      /// one time, so any additional parties only need to know about adapters that are within the radio extension assembly. However, each extension must
      /// both be registered with the WiCenterAPI assembly on the client, and with the WiCenterService.dll (in order for the host service to not only
      /// understand the custom adapter types, but also to load them and allow for their use).</remarks>
      public static void RegisterClientRadioExtension(Assembly clientRadioExtension)
      {
         // The lock is on the list itself, and the list field is never reassigned. A duplicate
         // assembly is ignored, so each assembly is kept once.
         lock (ExtensionAssemblies)
         {
            if (!ExtensionAssemblies.Contains(clientRadioExtension))
            {
               ExtensionAssemblies.Add(clientRadioExtension);
            }
         }
      }

      /// <summary>
      /// This method can be explicitly called by any non-WiCenter client application in order to register many different processer radio extensions
      /// at the same time, with the WiCenter API assembly. If an extension isn't registered, the API assemblies can't be loaded by the remote applications and
      /// the api will not exactly know how to communciate any non-standard API items.
      /// <para>This method is generally used when we'd like to extend WiCenter's
      /// communications capabilities, and need to load non-standard API code in to the process (with respect to the PRO hub or the SNAP SIM).</para>
      /// </summary>
      /// <param name="clientRadioExtensions">This is a list of assembly references to the client's non-standard API code that we'd like to have
      /// loaded into the Engine and SNAP SIM.</param>
      /// <remarks>If any remote process communicates non-standard WiCenter API code, any other remote processes that interact with the
      /// init process will fail unless the custom radio extensions is first registered with all parties.
      /// The radio extension must only be registered one time, so any additional parties only need to know about adapters that are within the radio extension assembly.
      /// However, each extension must both be registered with the WiCenterAPI assembly on the client, and with the WiCenterService.dll (in order for the host service to
      /// not only understand the custom adapter types, but also to load them and allow for their use).</remarks>
      public static void RegisterClientRadioExtensions(List<Assembly> clientRadioExtensions)
      {
         // An empty list does nothing. Each entry goes through the single-assembly method, so
         // duplicates are dropped there.
         foreach (Assembly clientasm in clientRadioExtensions)
            RegisterClientRadioExtension(clientasm);
      }

      /// <summary>
      /// This method is called to start the TerminalPro API mechanism.
      /// <para>This method will instantiate and start the ReplicationManager, as well 
      /// as attempt to connect to a TerminalPro Server.</para>
      /// </summary>
      /// <param name="appGuid">Specifies that unique Guid that represents the application.</param>
      /// <param name="appName">Specifies the friendly name of the application.</param>
      /// <returns>Returns a registration state indicating success or failure during the registration process.</returns>
      /// <remarks>This method is required to be called before attempting to communicate with any part of the API, as this
      /// method will setup and initialize the communication mechanisms that connect your software's processes, to the TerminalPro
      /// core service.</remarks>
      public static RegistrationResult RegisterApplication(Guid appGuid, string appName)
      {
         RegistrationResult result = RegistrationResult.Failed;

         Logging.Add("WiCenterAPI.RegisterApplication: Starting...");
         // Registration proceeds from any state other than Registered or RegistrationInProgress.
         // That includes NotRegistered, Unknown and UnregistrationInProgress.
         if ((!ApplicationRegistered) && (!RegistrationInProgress))
         {
            // The state is set first, so an UnregisterApplication call made while this runs waits
            // on the in-progress state.
            registrationState = RegistrationState.RegistrationInProgress;
            // The handlers are attached before Client.Start, so they are already in place when
            // replication starts.
            ClientReplication.ClientRegistered += new EventHandler(Client_ClientRegistered);
            ClientReplication.ClientConnectionError += new EventHandler(Client_ClientConnectionError);

            //We must register the API assembly and the core assembly so that
            //..their types can be replicated...
            RegisterClientRadioExtension(Assembly.GetAssembly(typeof(DeviceManager)));
            RegisterClientRadioExtension(Assembly.GetAssembly(typeof(Adapter)));

            // start the client and IPC communications...
            if (Client.Start(appGuid, appName))
            {
               Logging.Add("WiCenterAPI.RegisterApplication: Client has successfully been started");
               // Success only means the client started. State stays RegistrationInProgress until
               // Client_ClientRegistered sets Registered or reports an error.
               result = RegistrationResult.Success;
            }
            else
            {
               Logging.Add("WiCenterAPI.RegisterApplication: Client has failed to be started", MessageLevel.Warning);
               // Nothing was started, so the handlers come off again and a later RegisterApplication
               // may try anew.
               ClientReplication.ClientRegistered -= new EventHandler(Client_ClientRegistered);
               ClientReplication.ClientConnectionError -= new EventHandler(Client_ClientConnectionError);
               registrationState = RegistrationState.NotRegistered;
               result = RegistrationResult.Failed;
            }
         }
         else
         {
            Logging.Add(string.Format("WiCenterAPI.RegisterApplication: Cannot Register with WiCenterAPI - We are not registered: {0}", registrationState.ToString()), MessageLevel.Warning);
            result = RegistrationResult.Failed;
         }

         return result;
      }
      
      /// <summary>
      /// This method can be explicitly called to unregister the client API mechanism that was 
      /// previously registered using RegisterApplication.
      /// </summary>
      public static void UnregisterApplication()
      {
         Logging.Add("WiCenterAPI.UnregisterApplication: Starting...");
         // Only Registered or RegistrationInProgress lead to unregistration. Every other state
         // just logs and returns.
         if ((ApplicationRegistered) || (RegistrationInProgress))
         {
            // if the registration is in progress, lets wait by looking at the state...
            if (RegistrationInProgress)
            {
               Logging.Add("WiCenterAPI.UnregisterApplication: RegistrationInProgress going to wait for it to complete first...");
               // Polls every 15 ms for about 3 seconds at most. After the limit, unregistration
               // goes ahead whatever the state is.
               DateTime StartTime = DateTime.Now;
               while (RegistrationInProgress)
               {
                  if (DateTime.Now.Subtract(StartTime).TotalSeconds > 3) break;   // this gives us a few seconds to complete registration.
                  Thread.Sleep(15);
               }
            }

            // perform the unregistration...
            registrationState = RegistrationState.UnregistrationInProgress;
            // A new delegate on the same static method compares equal to the one added, so this
            // removes the earlier subscription.
            ClientReplication.ClientRegistered -= new EventHandler(Client_ClientRegistered);
            ClientReplication.ClientConnectionError -= new EventHandler(Client_ClientConnectionError);
            // The assemblies, synchronizer and state are reset only when the client stops. If Stop
            // fails, the state stays UnregistrationInProgress, which still allows
            // RegisterApplication but not another UnregisterApplication.
            if (Client.Stop())
            {
               lock (ExtensionAssemblies)
               {
                  // After clearing, the next RegisterApplication adds the API and core assemblies
                  // again, and any client extensions must be registered again.
                  ExtensionAssemblies.Clear();
               }

               // The synchronizer is cleared before the unregistered event, so SendEvent invokes
               // that event directly on the calling thread.
               _synchronizer = null;
               registrationState = RegistrationState.NotRegistered;
               SendEvent(ApplicationUnregisteredEvent, new object[] { null, EventArgs.Empty });
               Logging.Add("WiCenterAPI.UnregisterApplication: Completed.");
               return;
            }
         }
         else
         {
            Logging.Add("WiCenterAPI.UnregisterApplication: cannot unregister the application - it is not registered", MessageLevel.Warning);
         }

         Logging.Add("WiCenterAPI.UnregisterApplication: Failed.", MessageLevel.Warning);
      }

      #endregion

      #region Internal_Static_Methods

      /// <summary>
      /// This method can be used whenever needed to send events from the tpro api to
      /// the user interface. The use of this method guarantees proper order of events,
      /// so any events that need to incorporate this order should utilize this send event
      /// method.
      /// </summary>
      /// <param name="del">The delegate whose event will be fired.</param>
      /// <param name="args">Arguments to the event.</param>
      internal static void SendEvent(Delegate del, object[] args)
      {
         // An event with no subscribers is null, so there is nothing to raise.
         if (del == null) return;

         try
         {
            // Events are marshalled only when a synchronizer is set and the caller is on another
            // thread. BeginInvoke queues the call without waiting. Otherwise the handlers run
            // synchronously here.
            if ((_synchronizer != null) && (_synchronizer.InvokeRequired))
            {
               _synchronizer.BeginInvoke(del, args);
            }
            else
            {
               del.DynamicInvoke(args);
            }
         }
         catch (Exception ex)
         {
            // Handler exceptions from DynamicInvoke arrive wrapped in TargetInvocationException
            // and are logged, not rethrown. Exceptions from queued calls are raised on the
            // synchronizer's thread, not here.
            Logging.Add(ex);
         }
      }

      /// <summary>
      /// This method gets a copy of the radio extensions that are currently
      /// "registered" or "active" within the WiCenter "Client API".
      /// </summary>
      /// <remarks>This must be initialized with the current WiCenter radio extensions as well as any other additional extensions
      /// that may need to be registered through the API.</remarks>
      internal static List<Assembly> RadioAssemblies
      {
         get
         {
            // Returns the list instance itself, the same object that RegisterClientRadioExtension
            // locks on.
            return WiCenterAPI.ExtensionAssemblies;
         }
      }

      #endregion

      #region Properties

      /// <summary>
      /// This method gets the current registration state of the client within the WiCenterAPI.
      /// </summary>
      public static RegistrationState State
      {
         get
         {
            return registrationState;
         }
      }

      /// <summary>
      /// This method notifies whether or not a registration process is in progress.
      /// </summary>
      public static bool RegistrationInProgress
      {
         get
         {
            // Derived from the single state field, so RegistrationInProgress and
            // ApplicationRegistered are never both true.
            return (registrationState == RegistrationState.RegistrationInProgress);
         }
      }

      /// <summary>
      /// This method notifies whether or not the application has been registered or not.
      /// </summary>
      public static bool ApplicationRegistered
      {
         get
         {
            return (registrationState == RegistrationState.Registered);
         }
      }

      /// <summary>
      /// This property returns the device manager that is instantiated
      /// within the application. The device manager manages device registration
      /// for the application.
      /// </summary>
      /// <value>Instance of device manager.</value>
      public static DeviceManager DeviceManager
      {
         get
         {
            // Null until Client_ClientRegistered retrieves the managers from the
            // ReplicationManager.
            return _deviceManager;
         }
      }

      /// <summary>
      /// This property returns the hardware manager that is instantiated
      /// within the application. The hardware manager manages adapter enumeration
      /// and hardware discovery/enumeration.
      /// </summary>
      /// <value>Instance of hardware manager.</value>
      public static HardwareManager HardwareManager
      {
         get
         {
            return _hardwareManager;
         }
      }

      public static AutoConnectManager AutoConnectionManager
      {
         get
         {
             // Null until Client_ClientRegistered retrieves it. Registration fails if it cannot be
             // found.
             return _autoconnectmanager;
         }
      }
      
      /// <summary>
      /// This property retrieves and changes the synchronization object
      /// utilized to synchronizes events.
      /// </summary>
      /// <value>Instance of the object used to synchronize events and proper context
      /// switch to the the Windows.Forms thread which was responsible for registering
      /// the application with the WiCenter API.
      /// </value>
      public static ISynchronizeInvoke Synchronizer
      {
         get
         {
            return _synchronizer;
         }

         // When this is null, events run on whichever thread raises them. UnregisterApplication
         // resets it to null, so it must be set again after registering anew.
         set
         {
            _synchronizer = value;
         }
      }

      /// <summary>
      /// This property returns the extension assemblies that are currently
      /// registered within the API.
      /// </summary>
      public static Assembly[] ClientAssemblies
      {
         get
         {
            // ToArray returns a snapshot, so later registrations do not change the returned array.
            // It is taken under the lock that the writers take.
            lock (ExtensionAssemblies)
            {
               return ExtensionAssemblies.ToArray();
            }
         }
      }
      #endregion

      #region Internal_Methods
      /// <summary>
      /// This method is generally called whenever an error needs to be raised
      /// to the user-interface. It does this by raising the failed event, and it also
      /// shutdown the API.
      /// </summary>
      private static void ErrorEncountered()
      {
         // The connection-lost event goes out while the synchronizer is still set. The
         // unregistered event that follows is sent after the synchronizer is cleared.
         Logging.Add("WiCenterAPI.ErrorEncountered: Starting...");
         SendEvent(ServiceConnectionLostEvent, new object[] { null, EventArgs.Empty });

         // we will also unregister the application...
         UnregisterApplication();
      }

      /// <summary>
      /// This method is called when there was a client error connection.
      /// </summary>
      private static void Client_ClientConnectionError(object sender, EventArgs e)
      {
         Logging.Add("WiCenterAPI.Client_ClientConnectionError: Starting...");
         ErrorEncountered();
      }

      /// <summary>
      /// This method is called once the connection has been established to the service
      /// at which point we receive our instances of the device, hardware and
      /// auto-connect managers.
      /// </summary>
      private static void Client_ClientRegistered(object sender, EventArgs e)
      {
         // All three managers are looked up and each missing one is logged before the outcome is
         // decided.
         bool Success = true;    // assume things are good to go...

         try
         {
            Logging.Add("WiCenterAPI.Client_ClientRegistered: Starting...", MessageLevel.Warning);
            // The as cast gives null for a missing item or one of another type. The null checks
            // below catch both cases.
            _deviceManager = ReplicationManager.GetItem(typeof(DeviceManager)) as DeviceManager;
            _hardwareManager = ReplicationManager.GetItem(typeof(HardwareManager)) as HardwareManager;
            _autoconnectmanager = ReplicationManager.GetItem(typeof(AutoConnectManager)) as AutoConnectManager;
            
            if (_deviceManager == null)
            {
               Success = false;
               Logging.Add("WiCenterAPI.Client_ClientRegistered: Device manager must be within our ReplicationManager.", MessageLevel.Error);
            }

            if (_hardwareManager == null)
            {
               Success = false;
               Logging.Add("WiCenterAPI.Client_ClientRegistered: Hardware manager must be within our ReplicationManager.", MessageLevel.Error);
            }

            if (_autoconnectmanager == null)
            {
                Success = false;
                Logging.Add("WiCenterAPI.Client_ClientRegistered: AutoConnect manager must be within our ReplicationManager.", MessageLevel.Error);
            }
         }
         catch (Exception ex)
         {
            Success = false;
            Logging.Add(ex);
         }

         if (Success)
         {
            Logging.Add("WiCenterAPI.Client_ClientRegistered: Success");
            // Registered is set only when all three managers were found and no exception occurred.
            registrationState = RegistrationState.Registered;
            SendEvent(ApplicationRegisteredEvent, new object[] { null, EventArgs.Empty });
         }
         else
         {
            Logging.Add("WiCenterAPI.Client_ClientRegistered: Failed..", MessageLevel.Warning);
            ErrorEncountered();
         }
      }

      #endregion

      #region Public_Events

      /// <summary>
      /// This method provides a mechanism for calling code to handle
      /// the TP.ApplicationRegisteredEvent.
      /// </summary>
      public static event EventHandler ApplicationRegisteredEvent;

      /// <summary>
      /// This method provides a mechanism for calling code to handle
      /// the TP.ApplicationUnregisteredEvent.
      /// </summary>
      public static event EventHandler ApplicationUnregisteredEvent;

      /// <summary>
      /// This method provides a mechanism for calling code to handle
      /// the TP.ServiceConnectionLostEvent.
      /// </summary>
      public static event EventHandler ServiceConnectionLostEvent;
      #endregion

      #region Internal_Data

      /// <summary>
      /// This contains all of the extension assemblies that have been registered in the
      /// current instance of the API. Don't remove assemblies from the API unless you
      /// unregister the current API instance of the application.
      /// </summary>
      private static List<Assembly> ExtensionAssemblies = new List<Assembly>();
      /// <summary>
      /// Starts as NotRegistered, so the first RegisterApplication passes its state check.
      /// </summary>
      private static RegistrationState registrationState = RegistrationState.NotRegistered;
      private static ISynchronizeInvoke _synchronizer = null;
      private static DeviceManager _deviceManager = null;
      private static HardwareManager _hardwareManager = null;
      private static AutoConnectManager _autoconnectmanager = null;
      #endregion

   }
    /// <summary>
    /// This enumeration defines the registration states that the clients registration within
    /// the TerminalPro API can be in.
    /// </summary>
    public enum RegistrationState
    {
        /// <summary>
        /// Specifies that the state is unknown.
        /// </summary>
        Unknown,
        /// <summary>
        /// Specifies that the client is not registered.
        /// </summary>
        NotRegistered,
        /// <summary>
        /// Specifies that the client is currently registering
        /// within the WiCenter API.
        /// </summary>
        RegistrationInProgress,
        /// <summary>
        /// Specifies that the client is registered within the WiCenter API.
        /// </summary>
        Registered,
        /// <summary>
        /// Specifies that the client is in the process of unregistering from
        /// the WiCenter API.
        /// </summary>
        UnregistrationInProgress
    }
    /// <summary>
    /// This enumeration defines the possible results that can be obtained from
    /// calling the RegisterApplication method.
    /// </summary>
    public enum RegistrationResult
    {
        /// <summary>
        /// Specifies that the registration was successful.
        /// </summary>
        Success,   // registration was successful
        /// <summary>
        /// Specifies that registration failed for an undocumented reason. Please
        /// consult the log file for more information.
        /// </summary>
        Failed,     // may be failed for an undocumented reason, please refer to the log file..
        
        /// <summary>
        /// Specifies that registration failed as it can't connect to the WiCenter service.
        /// Please consult the log file for more information.
        /// </summary>
        ConnectionToServiceFailed     // couldn't connect to the WiCenter service
    }
}
