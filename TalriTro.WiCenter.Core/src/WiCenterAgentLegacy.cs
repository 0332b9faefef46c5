/*
 * WiCenterAgentLegacy queues agent initialization requests and processes them on thread-pool
 * threads. Start creates the signal event and queue and registers a one-shot wait.
 * AddWiCenterAgentLegacyRequest enqueues under a lock and sets the event. The pool callback drains
 * the queue, calling InitializeWiCenterAgent on each request's agent, and then registers a fresh
 * wait. Start must come before adding or stopping. Stop clears the flag, drops the registration,
 * and closes the event and queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TalriTro;
using TalriTro.Replication;
using TalriTro.Utility;
using TalriTro.Certificates;
using TalriTro.Log;
using TalriTro.WiCenter.Core.Interfaces;
using TalriTro.WiCenter.Core;


namespace TalriTro.WiCenter.Core
{    
    public static partial class WiCenterAgentLegacy
    {
        /// <summary>
        /// These static fields are shared between callers and the pool callback. Started is read
        /// without a lock.
        /// </summary>
        private static Boolean Started;
        private static Boolean Connected;
        private static Queue<WiCenterAgentLegacyRequest> Requests;
                
        private static RegisteredWaitHandle RequestWaitHandle;
        private static AutoResetEvent RequestDataEvent;
        

        #region Public methods

        public static void Start()
        {
            // A second Start without Stop throws rather than replacing the event and queue.
            if (Started) { throw new Exception("WiCenterLegacy is already started"); }

            // The event and queue must exist before Started is set and the wait is registered,
            // because the callback reads both.
            RequestDataEvent = new AutoResetEvent(false);
            Requests = new Queue<WiCenterAgentLegacyRequest>();
            Started = true;
            
            RegisterForThreadPoolEvents();
        }

        public static void Stop()
        {
            if (!Started) { throw new Exception("WiCenterLegacy has not been started"); }

            // Started is cleared first, so the following call only unregisters and does not
            // register again.
            Started = false;
            RegisterForThreadPoolEvents();
            
            RequestDataEvent.Close();
            RequestDataEvent = null;
            
            Requests.Clear();
            Requests = null;
        }

        /// <summary>
        /// Only a null check: a null agent throws here, and the processing loop logs that and moves
        /// on.
        /// </summary>
        public static void InitializeWiCenterAgentInterface(IWiCenterAgent agent)
        {
            if(agent == null){throw new ArgumentNullException("agent");}
        }

        public static void AddWiCenterAgentLegacyRequest(WiCenterAgentLegacyRequest request)
        {
            if (!Started) { throw new Exception("WiCenterLegacy has not been started"); }
            
            // Locks the queue object itself, the same object the callback locks while dequeuing.
            lock (Requests)
            {
                Requests.Enqueue(request);
            }

            // Several Sets before the callback runs collapse into one signal. That is enough,
            // because the callback drains every queued item.
            RequestDataEvent.Set();
        }

        #endregion

        private static void RegisterForThreadPoolEvents()
        {
            // Any previous registration is removed first, so at most one wait is ever registered.
            // Unregister(null) does not wait for a running callback.
            if (RequestWaitHandle != null)
            {
                RequestWaitHandle.Unregister(null);
                RequestWaitHandle = null;
            }

            if (Started)
            {
                // Timeout.Infinite waits indefinitely. With executeOnlyOnce true, each registration
                // fires the callback at most once.
                RequestWaitHandle = ThreadPool.RegisterWaitForSingleObject
                    (RequestDataEvent, 
                    new WaitOrTimerCallback(ProccessWiCenterAgentLegacyRequest),
                    null,
                    Timeout.Infinite,
                    true);
            }
        }

        /// <summary>
        /// Runs on a pool thread when a request is signalled: hands the agent of every queued
        /// request, in order, to InitializeWiCenterAgentInterface and on to the agent itself,
        /// then waits again while still started.
        /// </summary>
        private static void ProccessWiCenterAgentLegacyRequest(object state, bool timedOut)
        {
            Logging.Add("WiCenterAgentLegacy.ProccessWiCenterAgentLegacyRequest: Starting...", MessageLevel.Debug);

            // A local reference keeps the loop working on the same queue even though Stop sets the
            // field to null.
            Queue<WiCenterAgentLegacyRequest> requests = Requests;

            while (Started && requests != null)
            {
                WiCenterAgentLegacyRequest request;
                // Only the dequeue is locked. The agent call runs outside the lock so producers
                // are not blocked.
                lock (requests)
                {
                    if (requests.Count == 0) { break; }
                    request = requests.Dequeue();
                }

                try
                {
                    InitializeWiCenterAgentInterface(request._deviceInterface);
                    request._deviceInterface.InitializeWiCenterAgent();
                }
                catch (Exception ex)
                {
                    Logging.Add(ex);
                }
            }

            // The registration fires once, so it must be renewed. An item enqueued after the loop
            // emptied the queue left the event signalled, and the new wait fires at once for it.
            if (Started)
            {
                RegisterForThreadPoolEvents();
            }

            Logging.Add("WiCenterAgentLegacy.ProccessWiCenterAgentLegacyRequest: Completed.", MessageLevel.Debug);
        }
    }

    [Serializable]
    public abstract class WiCenterAgentLegacyRequest
    {
        /// <summary>
        /// Read by the processing loop in WiCenterAgentLegacy, which calls InitializeWiCenterAgent
        /// on it.
        /// </summary>
        internal IWiCenterAgent _deviceInterface;

        /// <summary>
        /// With the parameterless constructor private, every subclass must supply an agent through
        /// the protected constructor.
        /// </summary>
        private WiCenterAgentLegacyRequest()
        {
        }

        protected WiCenterAgentLegacyRequest(IWiCenterAgent agent)
        {
            _deviceInterface = agent;
        }
    }
}
