using System;
using System.Collections.Generic;
using TalriTro.Replication;
using TalriTro.Log;
using System.Threading;
using TalriTro.WiCenter.Core;
using TalriTro.WiCenter.Core.Interfaces;

namespace TalriTro.WiCenterSDK
{
	/// <summary>
	/// A singleton class that will track, priortize, pause, resume, and control auto-connecting of registered <see cref="WirelessProtocol"/> objects.
	/// </summary>
	[ReplicationServerItem, ReplicationSingleInstance]
	public class AutoConnectManagerServer : AutoConnectManager
	{
		/// <summary>
		/// The number of seconds to wait after a user interaction to start proccessing again.
		/// </summary>
		private const int WaitTimeForUserInteraction = 60;
		
		/// <summary>
		/// The threaded used to proccess requests.
		/// </summary>
		private Thread _autoConnectThread;

		/// <summary> Indicates whether the auto-connect manager has been manually started or not. </summary>
		private bool _started;

		/// <summary> Stores a list of <see cref="AutoConnectStateInformation"/> objects, one per <see cref="AdapterProtocol"/> object. </summary>
		private Dictionary<AdapterProtocol, AutoConnectStateInformation> _stateList = new Dictionary<AdapterProtocol, AutoConnectStateInformation>();

		/// <summary> 
		/// Stores a list of <see cref="AdapterManager"/> objects.  When a protocol adapter manager implements the <see cref="IAutoConnectableManager"/>
		/// interface and is instantiated, it will initalize itself with the Singleton <see cref="AutoConnectManager"/>.  During the initalization,
		/// the AutoConnectManager will store an array of these objects.  Then, during server initalization of the Singleton <see cref="AutoConnectManagerServer"/>,
		/// the delegates contained in this object should be called when a protocol adapter wants to register or unregister a <see cref="WirelessProtocol"/> object.
		/// </summary>
		private List<AdapterManager> _registeredAutoConnectInterfaces = new List<AdapterManager>();
		
		/// <summary> Indicates when the last time the user made an interaction, to pause the Auto Connect Manager. </summary>
		private DateTime _userInteractedAt = DateTime.MinValue;
		
		/// <summary> The event used to signal the auto connect thread to wake up after it went to sleep when nothing needed to be done. </summary>
		private ManualResetEvent _sleepEvent = new ManualResetEvent(false);

		/// <summary> The event used to indicate that the auto connect thread has exited. </summary>
		private ManualResetEvent _threadExitEvent = new ManualResetEvent(false);

		/// <summary>
		/// List object style constructor for deserialization.
		/// </summary>
		internal AutoConnectManagerServer()
			: base()
		{
		}

		/// <summary>
		/// Called to dispose of the object and free memory.
		/// </summary>
		/// <param name="isDisposing">Indicates if the dispose method was called by the user directly, or by the GC when finalized.</param>
		protected override void Dispose(bool isDisposing)
		{
			// Only an explicit Dispose stops the thread. The finalizer path does not touch other
			// objects.
			if (isDisposing)
			{
				Stop();
			}

			base.Dispose(isDisposing);
		}

		/// <summary>
		/// This method starts up the auto connect thread.
		/// </summary>
		internal void Start()
		{
			try
			{
				Logging.Add("AutoConnectManagerServer.Start: Starting...");
				if (Enabled)
				{
					// A repeated Start while running does nothing.
					if (!_started)
					{
						// A new dictionary is needed because Stop sets _stateList to null.
						_stateList = new Dictionary<AdapterProtocol, AutoConnectStateInformation>();
						InitializeAutoConnectableProtocols();
						RadioList.OnListItemCachedPropertyUpdate += RadioList_OnListItemCachedPropertyUpdate;
						State = AutoConnectManagerState.Active;
						_started = true;
						// The thread is created only if at least one adapter manager registered
						// through InitializeAutoConnectManager before Start.
						if (_registeredAutoConnectInterfaces.Count > 0)
						{
							_autoConnectThread = new Thread(ProccessAutoConnectOperations);
							_autoConnectThread.Name = "AutoConnectManagerThread";
							// Below-normal priority keeps this background work, including its
							// one-second pauses, from competing with foreground threads.
							_autoConnectThread.Priority = ThreadPriority.BelowNormal;
							_autoConnectThread.Start();
						}
					}
				}
				else
				{
					Logging.Add("AutoConnectManagerServer.Start: Cannot start, because AutoConnectManager is not enabled.", MessageLevel.Error);
				}
			}
			catch (Exception e)
			{
				Logging.Add(e);
			}
			Logging.Add("AutoConnectManagerServer.Start: Completed.");
		}

		/// <summary>
		/// This method stops the auto connect thread and uninitializes all <see cref="AutoConnectStateInformation"/> objects
		/// that are in memory.
		/// </summary>
		internal void Stop()
		{
			try
			{
				if (_started)
				{
					Logging.Add("AutoConnectManagerServer.Stop: Starting...");
					RadioList.OnListItemCachedPropertyUpdate -= RadioList_OnListItemCachedPropertyUpdate;
					UninitalizeAutoConnectableInterfaces();
					State = AutoConnectManagerState.NotStarted;
					// _started must be false before the wakeup, or the woken thread would loop and
					// sleep again instead of exiting.
					_started = false;
					// The thread may be blocked in an infinite wait, and only this signal lets it
					// see that _started is false.
					WakeupProccessingThread();
					// The wait is at most 3 seconds. On timeout only an error is logged, and the
					// state objects are disposed anyway.
					if (!_threadExitEvent.WaitOne(3000, false))
					{
						Logging.Add("AutoConnectManager.Stop: Thread failed to stop!", MessageLevel.Error);
					}

					Thread.Sleep(5);
					_autoConnectThread = null;
					lock (_stateList)
					{
						foreach (AdapterProtocol adapterProtocol in _stateList.Keys)
							adapterProtocol.OnMethodInvokedEvent -= new EventHandler<ReplicationMethodInvoked>(adapterProtocol_OnMethodInvokedEvent);
						foreach (AutoConnectStateInformation stateInfo in _stateList.Values)
						{
							// The handler is detached before disposal, so a state object being
							// torn down cannot wake the thread.
							stateInfo.ProccessingRequired -= new EventHandler(stateInfo_ProccessingRequired);
							stateInfo.Dispose();
						}

						_stateList.Clear();
					}

					_stateList = null;
				}
			}
			catch (Exception e)
			{
				Logging.Add(e);
			}
			Logging.Add("AutoConnectManagerServer.Stop: Completed.");
		}

		/// <summary>
		/// Called by protocols when a user interacts with an adapter and desires to <see cref="AutoConnectManagerState.PausedForUserInteraction"/>.
		/// This will temporarily pause auto connecting to allow the user to manually control connecting and disconnecting of network devices.
		/// </summary>
		internal void PauseManagerForUserInteraction()
		{
			Logging.Add("AutoConnectManager.PauseManagerForUserInteraction: Sleep for a while...");
			// The timestamp is set before the state and the wakeup, so the thread computes the
			// remaining pause from this interaction. A second interaction restarts the full 60
			// seconds.
			_userInteractedAt = DateTime.Now;
			State = AutoConnectManagerState.PausedForUserInteraction;
			WakeupProccessingThread();

			lock (_stateList)
			{
				foreach (AutoConnectStateInformation stateInfo in _stateList.Values)
				{
					// Emptying the queues makes the next active pass rebuild them from the radio
					// list as it is then.
					stateInfo.ClearAutoConnectQueue();
				}
			}
		}

		/// <summary>
		/// This method signals the auto connect management thread to wake up and proccess something.
		/// </summary>
		internal void WakeupProccessingThread()
		{
			_sleepEvent.Set();
		}

		/// <summary>
		/// Method that creates a queue of <see cref="WirelessProtocol"/> objects based on a given type.
		/// </summary>
		/// <param name="wirelessType">The type to search for in the list of protocols registered.</param>
		/// <returns>A new queue which contains all wireless protocols of a specific type in the radio list.</returns>
		internal Queue<WirelessProtocol> GetQueue(Type wirelessType)
		{
			Queue<WirelessProtocol> queue = new Queue<WirelessProtocol>();
			try
			{
				// The radio list stays locked during enumeration so concurrent adds and removes
				// cannot change it mid-loop.
				RadioList.Lock();
				foreach (WirelessProtocol wp in RadioList)
				{
					// The type must match exactly; subclasses of wirelessType are not queued.
					if (wp.GetType() == wirelessType)
					{
						// Queue order follows the radio list order, which is the priority order
						// changed by SwapRadios.
						queue.Enqueue(wp);
					}
				}
			}
			finally
			{
				RadioList.UnLock();
			}

			return queue;
		}

		/// <summary>
		/// Called by a public member to indicate that the system should go to sleep indefinately.
		/// </summary>
		public override void PauseIndefinately()
		{
			Logging.Add("AutoConnectManager.PauseIndefinately: Sleep indefinately...");
			State = AutoConnectManagerState.PausedIndefinately;
			WakeupProccessingThread();
		}
		
		/// <summary>
		/// Called by a public member to indicate that the system needs to exit it's sleep-mode.
		/// </summary>
		public override void Resume()
		{
			Logging.Add("AutoConnectManager.Resume: Wake up from sleeping.");
			State = AutoConnectManagerState.Active;
			WakeupProccessingThread();
		}

		/// <summary>
		/// Called by a public member to register a <see cref="WirelessProtocol"/> into the auto-connect manager.
		/// When the wireless protocol is added, it will try to connect to the device depending on all other
		/// registered wireless protocols.
		/// </summary>
		/// <param name="protocol">The <see cref="WirelessProtocol"/> object to add.</param>
		public void AddRadio(WirelessProtocol protocol)
		{
			if (!(protocol is IConnectable))
			{
				throw new Exception("Device must have the IConnectable Interface, to be added");
			}
			else if (protocol.FamilyType != DeviceFamily.AccessPoint)
			{
				throw new Exception("AutoConnectManager currently only supported networking DeviceFamily types");
			}
			else if(!RadioList.Contains(protocol))
			{
				RadioList.Add(protocol);
				WakeupProccessingThread();
			}
		}
		
		/// <summary>
		/// Called by a public member to remove a <see cref="WirelessProtocol"/> from the auto-connect manager.
		/// When the wireless protocol is removed, it will remove the protocol from the state manager as well
		/// so that when connecting is attempted, it will not be in the list of options.
		/// </summary>
		/// <param name="protocol">The <see cref="WirelessProtocol"/> object to remove.</param>
		public override void RemoveRadio(WirelessProtocol protocol)
		{
			if (RadioList.Contains(protocol))
			{
				RadioList.Remove(protocol);
				WakeupProccessingThread();
			}
		}

		/// <summary>
		/// Called by a public member to disable auto-connect.  After proccessing this function, the auto connect manager
		/// will be set where no radios should auto-connect after further detection.
		/// </summary>
		public override void DisableAutoConnect()
		{
			// Enabled is cleared before Stop, so Start refuses to run until EnableAutoConnect is
			// called.
			Enabled = false;
			Stop();
		}
		
		/// <summary>
		/// Called by a public member to enable auto-connect.  It should be noted that enabling auto-connect will enable
		/// the use of this object, which means that auto-connect adapters will attempt to connect.
		/// </summary>
		public override void EnableAutoConnect()
		{
			Enabled = true;
			Start();
		}

		/// <summary>
		/// Called by the public member to swap radios.  The new order will take effect on the next auto-connect proccessing.
		/// If the radios are the same, or secondRadio is listed as a lower priority than first, nothing happens.
		///	Otherwise, first radio will be inserted into the priority list before the second radio.
		/// </summary>
		/// <param name="firstProtocol">The first protocol to swap priorities with.</param>
		/// <param name="secondProtocol">The second protocol to swap prioities with.</param>
		public override void SwapRadios(WirelessProtocol firstProtocol, WirelessProtocol secondProtocol)
		{
			// First, check to see if these radios do not match, and see if
			// the second radio is in a higher position than the first.  then swap
			// them so that second would go to the first's position.
			if ((firstProtocol != secondProtocol) && (RadioList.IndexOf(firstProtocol) > RadioList.IndexOf(secondProtocol)))
			{
				// Worked example: with [A, B, C, D], first D and second B, B is inserted before D
				// to give [A, B, C, B, D], the earlier B is removed to give [A, C, B, D], D is
				// removed to give [A, C, B], and D is reinserted at B's old index 1 to give [A, D,
				// C, B].
				int originalSecondIndex = RadioList.IndexOf(secondProtocol);
				RadioList.Insert(RadioList.IndexOf(firstProtocol), secondProtocol);
				RadioList.Remove(secondProtocol);
				RadioList.Remove(firstProtocol);
				RadioList.Insert(originalSecondIndex, firstProtocol);
			}
		}
		#region Thread Type Methods
		/// <summary>
		/// This methods is run by a background thread while the auto connect manager object is running.  Based on
		/// the current state of the auto connect manager it will attempt to proccess adapters, wait for user interaction,
		/// or go to sleep.
		/// </summary>
		private void ProccessAutoConnectOperations()
		{
			int waitTime = Timeout.Infinite;
			try
			{
				// The exit event is reset when the thread starts, so a later Stop waits for this
				// thread and not for a signal left from an earlier run.
				_threadExitEvent.Reset();
				while (_started)
				{
					Logging.Add(string.Format("AutoConnectManager.ProccessAutoConnectOperations: {0}", State));
					switch (State)
					{
						case AutoConnectManagerState.Active:
							waitTime = ProccessActiveState();
							break;

						case AutoConnectManagerState.PausedForUserInteraction:
							waitTime = ProccessPausedForUserInteractionState();
							break;

						case AutoConnectManagerState.PausedIndefinately:
							// Each wakeup while paused indefinitely just loops back into an
							// infinite wait until Resume sets Active.
							waitTime = Timeout.Infinite;
							break;
						
						// NotStarted keeps the previous wait time. After Stop, _started is
						// false, so the loop exits on the next check.
						case AutoConnectManagerState.NotStarted:
							break;
					}
					// A wait time of Timeout.Infinite blocks until the next wakeup signal. Any positive
					// value is a timeout in milliseconds, after which the state is evaluated again.
					_sleepEvent.WaitOne(waitTime, true);
					// The event is manual-reset, so it stays signalled until this reset; without
					// the reset every later wait would return at once.
					_sleepEvent.Reset();
				}
			}
			catch (Exception e)
			{
				Logging.Add(e);
			}
			_threadExitEvent.Set();
		}

		/// <summary>
		/// Called when the auto connect manager is in paused state for user interaction.
		/// </summary>
		/// <returns>The amount of time to wait for.</returns>
		private int ProccessPausedForUserInteractionState()
		{
			int waitTime = 0;
			TimeSpan difference = DateTime.Now.Subtract(_userInteractedAt);

			// The comparison is strictly greater, so at exactly 60 seconds the manager is still
			// paused.
			if (difference.TotalSeconds > WaitTimeForUserInteraction)
			{
				Logging.Add("AutoConnectManager.ProccessPausedForUserInteractionState: Switching back to active state - it's been long enough.");
				State = AutoConnectManagerState.Active;
				// A 1 ms wait makes the loop come back almost at once and run the Active state.
				waitTime = 1;
			}
			else
			{
				// Worked example: 15.5 seconds after the interaction, the wait is (60 - 15.5) *
				// 1000 = 44500 ms, after which the state is checked again.
				waitTime = (int)((WaitTimeForUserInteraction - difference.TotalSeconds) * 1000);
				Logging.Add(string.Format("AutoConnectManager.ProccessPausedForUserInteractionState: Sleep for {0}ms.", waitTime));
			}
			return waitTime;
		}

		/// <summary>
		/// Called when the auto connect manager is in active state.
		/// </summary>
		/// <returns>The amount of time to wait for.</returns>
		private int ProccessActiveState()
		{
			Logging.Add(string.Format("AutoConnectManager.ProccessActiveState: {0} state objects to proccess.", _stateList.Count));
			lock (_stateList)
			{
				foreach (AutoConnectStateInformation stateInfo in _stateList.Values)
				{
					stateInfo.Proccess();
				}
			}

			// Active processing then sleeps until an event wakes it, such as a pairing change, a
			// connection count or protocol state change, an added or removed radio, or Resume.
			return Timeout.Infinite;
		}
		#endregion

		#region UnRegistering Methods

		/// <summary>
		/// This method is used when the auto-connect manager is shut down to unregister from all
		/// detection that has been subscribed to.
		/// </summary>
		private void UninitalizeAutoConnectableInterfaces()
		{
			try
			{
				lock (_registeredAutoConnectInterfaces)
				{
					foreach (AdapterManager aManager in _registeredAutoConnectInterfaces)
					{
						// Each manager is unsubscribed in its own try, so one failure does not
						// stop the others. The managers stay registered for the next Start.
						try
						{
							aManager.AdapterProtocols.ListUpdated -= AdapterProtocols_ListUpdated;
							aManager.OnMethodInvokedEvent -= adapterManager_OnMethodInvokedEvent;
							aManager.WirelessProtocols.OnListItemMethodInvokedEvent -= WirelessProtocols_OnListItemMethodInvokedEvent;
						}
						catch (Exception e)
						{
							Logging.Add(e);
						}
					}
				}
			}
			catch (Exception e)
			{
				Logging.Add(e);
			}
		}
		#endregion

		#region RegisteringMethods
		internal void InitializeAutoConnectManager(AdapterManager adapterManager)
		{
			if (adapterManager is IAutoConnectableManager)
			{
				Logging.Add(string.Format("AutoConnectManagerServer.InitializeAutoConnectManager: {0}", adapterManager.GetType()));
				try
				{
					(adapterManager as IAutoConnectableManager).InitializeDelegates(AddRadio, RemoveRadio);

					lock (_registeredAutoConnectInterfaces)
					{
						// A manager is stored only once, but its delegates are initialized again
						// on every call.
						if (!_registeredAutoConnectInterfaces.Contains(adapterManager))
						{
							_registeredAutoConnectInterfaces.Add(adapterManager);
						}
					}
					NumberOfRegisteredInterfaces = _registeredAutoConnectInterfaces.Count;
				}
				catch (Exception e)
				{
					Logging.Add(e);
				}
			}
		}

		/// <summary>
		/// This method is used when the auto-connect manager is started to register all auto-connectable protocols
		/// of the registered adapter managers and to subscribe to their detection.
		/// </summary>
		private void InitializeAutoConnectableProtocols()
		{
			try
			{
				foreach (AdapterManager aManager in _registeredAutoConnectInterfaces)
				{
					try
					{
						// The manager's protocol list stays locked while its existing protocols
						// are registered.
						aManager.AdapterProtocols.Lock();
						foreach (AdapterProtocol aProtocol in aManager.AdapterProtocols)
						{
							if (aProtocol is IAutoConnectableProtocol)
							{
								RegisterAutoConnectableProtocol(aProtocol);
							}
						}
					}
					finally
					{
						aManager.AdapterProtocols.UnLock();
					}

					// Subscriptions are made after the existing protocols are registered; later
					// additions arrive through ListUpdated.
					try
					{
						aManager.AdapterProtocols.ListUpdated += AdapterProtocols_ListUpdated;
						aManager.OnMethodInvokedEvent += adapterManager_OnMethodInvokedEvent;
						aManager.WirelessProtocols.OnListItemMethodInvokedEvent += WirelessProtocols_OnListItemMethodInvokedEvent;
					}
					catch (Exception e)
					{
						Logging.Add(e);
					}
				}
			}
			catch (Exception e)
			{
				Logging.Add(e);
			}
		}

		/// <summary>
		/// called when an <see cref="AdapterProtocol"/> that is going to be registered with the <see cref="AutoConnectManager"/>
		/// does indeed inherit from <see cref="IAutoConnectableProtocol"/>
		/// </summary>
		/// <param name="adapterProtocol">The <see cref="AdapterProtocol"/> that is attempting to register.</param>
		private void RegisterAutoConnectableProtocol(AdapterProtocol adapterProtocol)
		{
			if (!(adapterProtocol is IAutoConnectableProtocol))
			{
				throw new Exception("Cannot register adapterProtocol, because it does not implement IAutoConnectableProtocol");
			}

			AutoConnectStateInformation stateInfo = null;
			lock (_stateList)
			{
				// There is only one state object per adapter protocol, so duplicate registrations
				// are ignored.
				if (!_stateList.ContainsKey(adapterProtocol))
				{
					stateInfo = new AutoConnectStateInformation(this, adapterProtocol);
					stateInfo.ProccessingRequired += new EventHandler(stateInfo_ProccessingRequired);
					adapterProtocol.OnMethodInvokedEvent += new EventHandler<ReplicationMethodInvoked>(adapterProtocol_OnMethodInvokedEvent);
					_stateList.Add(adapterProtocol, stateInfo);
				}
			}
		}
		
		/// <summary>
		/// called when an <see cref="AdapterProtocol"/> does not inherit at runtime, or is removed from
		/// the adapter manager.  It is unregistered, so ensure that no memory or resource management is
		/// occuring for the deteced adapter.
		/// </summary>
		/// <param name="adapterProtocol">The <see cref="AdapterProtocol"/> that is unregsitering.</param>
		private void UnregisterAutoConnectableProtocol(AdapterProtocol adapterProtocol)
		{
			AutoConnectStateInformation stateInfo = null;
			lock (_stateList)
			{
				if (_stateList.ContainsKey(adapterProtocol))
				{
					stateInfo = _stateList[adapterProtocol];
					_stateList.Remove(adapterProtocol);
					adapterProtocol.OnMethodInvokedEvent -= new EventHandler<ReplicationMethodInvoked>(adapterProtocol_OnMethodInvokedEvent);
				}
			}

			// Disposal happens outside the lock, after the entry is already unreachable by the
			// processing thread.
			if (stateInfo != null)
			{
				stateInfo.Dispose();
			}
		}
		#endregion
		
		#region Events
		/// <summary>
		/// Called when an object in the radio list is updated.
		/// </summary>
		/// <param name="sender">Always null.</param>
		/// <param name="e">Contains the old and new value of the item that is updated.</param>
		private void RadioList_OnListItemCachedPropertyUpdate(object sender, PropertyUpdateEventArgs e)
		{
			if (e.PropertyIdentifier is WirelessProtocol.Properties)
			{
				WirelessProtocol.Properties property = (WirelessProtocol.Properties)e.PropertyIdentifier;

				// Only pairing state changes wake the thread; other radio property updates are
				// ignored.
				if (property == WirelessProtocol.Properties.AuthenticationState)
				{
					WakeupProccessingThread();
				}
			}
		}

		/// <summary>
		/// Called when an object in the radio list has a method invoked
		/// </summary>
		/// <param name="sender">Always null.</param>
		/// <param name="e">Contains the ID of the method invoked</param>
		private void WirelessProtocols_OnListItemMethodInvokedEvent(object sender, ReplicationMethodInvoked e)
		{
			// Any method invoked on a wireless protocol counts as user interaction and pauses
			// auto-connect for 60 seconds.
			PauseManagerForUserInteraction();
		}

		private void adapterProtocol_OnMethodInvokedEvent(object sender, ReplicationMethodInvoked e)
		{
		}

		private void adapterManager_OnMethodInvokedEvent(object sender, ReplicationMethodInvoked e)
		{		
		}
		
		private void stateInfo_ProccessingRequired(object sender, EventArgs e)
		{
			WakeupProccessingThread();
		}

		private void AdapterProtocols_ListUpdated(object sender, ReplicatedList<AdapterProtocol>.ReplicatedListUpdatedEventArgs e)
		{
			// Other list update kinds are ignored.
			if (e.ListUpdate == ReplicatedListUpdateEnum.Added)
			{
				RegisterAutoConnectableProtocol(e.Item);
			}
			else if (e.ListUpdate == ReplicatedListUpdateEnum.Removed)
			{
				UnregisterAutoConnectableProtocol(e.Item);
			}
		}
		#endregion

		#region AutoConnectStateInfo class

		/// <summary>
		/// This class holds information about an <see cref="AdapterProtocol"/> that is registered with this <see cref="AutoConnectManagerServer"/>.
		/// </summary>
		class AutoConnectStateInformation : IDisposable
		{
			/// <summary> Indicates that this object has already been disposed. Used to avoid double-dispose calls. </summary>
			private bool _alreadyDisposed;

			/// <summary> The paret <see cref="AutoConnectManager"/> object linked to this state. </summary>
			private AutoConnectManagerServer _parent;

			/// <summary> The <see cref="AdapterProtocol"/> object that is to be auto-connected. </summary>
			private AdapterProtocol _adapterProtocol;

			/// <summary> The <see cref="WirelessProtocol"/> object that is being connected to. </summary>
			private WirelessProtocol _currentConnectAttempt;

			/// <summary> The queue of <see cref="WirelessProtocol"/> objects that we're tracking. </summary>
			private Queue<WirelessProtocol> _autoConnectQueue;

			public event EventHandler ProccessingRequired;

			/// <summary> The time at which the current connection attempt was started. </summary>
			private DateTime _connectionStartedAt = DateTime.MinValue;

			/// <summary>
			/// Constructor that initializes this class with needed information.
			/// </summary>
			/// <param name="parent">The <see cref="AutoConnectManager"/> object that is calling this object.</param>
			/// <param name="adapterProtocol">The <see cref="AdapterProtocol"/> object that this object will track.</param>
			public AutoConnectStateInformation(AutoConnectManagerServer parent, AdapterProtocol adapterProtocol)
			{
				_parent = parent;
				_adapterProtocol = adapterProtocol;
				_adapterProtocol.OnCachedPropertyUpdate += _adapterProtocol_OnCachedPropertyUpdate;
			}

			/// <summary>
			/// Destructed called by the garbage collector.
			/// </summary>
			~AutoConnectStateInformation()
			{
				Dispose(false);
			}

			/// <summary>
			/// Dispose the object from memory.
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Called by the public member Dispose method, and the deconstructor.
			/// </summary>
			/// <param name="isDisposing">True to indicate that the public member is called.</param>
			private void Dispose(bool isDisposing)
			{
				if (!_alreadyDisposed)
				{
					// Cleanup happens only on explicit Dispose. The finalizer path does nothing,
					// because referenced objects may already be finalized.
					if (isDisposing)
					{
						_alreadyDisposed = true;
						if (_adapterProtocol != null)
						{
							_adapterProtocol.OnCachedPropertyUpdate -= _adapterProtocol_OnCachedPropertyUpdate;
						}
						_adapterProtocol = null;
						if (_autoConnectQueue != null)
						{
							_autoConnectQueue.Clear();
						}
						_autoConnectQueue = null;
						_parent = null;
						_currentConnectAttempt = null;
						ProccessingRequired = null;
					}
				}
			}

			public void ClearAutoConnectQueue()
			{
				if (_autoConnectQueue != null)
				{
					_autoConnectQueue.Clear();
				}
			}

			/// <summary>
			/// Called by the main AutoConnectManager class, which does the actual proccessing.
			/// This object will make all calls related to the <see cref="AdapterProtocol"/> object and be placed
			/// into a sequential role.  
			/// <para>
			///	Once going through the <see cref="WirelessProtocol"/> list, it will try to see which 
			/// current object is 'Connectable' and try to connect with it.
			/// </para>
			/// <para>Carefully locking since it locks the 'AutoConnectableInterface' that is passed through</para>
			/// </summary>
			public void Proccess()
			{
				try
				{
					// Adapter protocols that are not yet initialized are skipped until a later
					// wakeup.
					if (_adapterProtocol.InitializationState == AdapterProtocolInitializationState.Enabled)
					{
						Logging.Add(string.Format("AutoConnectStateInformation.Proccess: Cur/Max Conections {0}/{1}", _adapterProtocol.CurrentNumberOfConnectionsInUse, _adapterProtocol.MaximumNumberOfConnectionsAllowed));
						bool retryBuildingQueue = false;
						bool queueSized = false;
						// Each call makes at most one connection attempt per adapter protocol:
						// retryBuildingQueue ends the loop after a Connect, and queueSized lets
						// the queue be rebuilt only once per call.
						while ((ConnectableInterface.AutoConnectionPossible) && (ConnectableInterface.ParticipateInAutoConnect) && (!retryBuildingQueue) && !queueSized)
						{
							// We only want to build the queue if it's empty.  If we connect, it application might cause new items to display in the radio list.
							if (_autoConnectQueue == null || _autoConnectQueue.Count == 0)
							{
								queueSized = true;
								_autoConnectQueue = _parent.GetQueue(ConnectableInterface.WirelessProtocolType);
							}

							Logging.Add(string.Format("AutoConnectStateInformation.Proccess: {0} Auto connect entries in queue", _autoConnectQueue.Count));
							while (ConnectableInterface.AutoConnectionPossible && _autoConnectQueue.Count > 0)
							{
								_currentConnectAttempt = _autoConnectQueue.Dequeue();
								Logging.Add(string.Format("AutoConnectStateInformation.Proccess: Dequeuing: {0}", _currentConnectAttempt.Name));
								if (_currentConnectAttempt.ConnectionState == WirelessProtocolConnectionState.Connectable)
								{
									retryBuildingQueue = true;
									Logging.Add(string.Format("AutoConnectStateInformation.Proccess: Attempting Connection: {0}", _currentConnectAttempt.Name));
									_adapterProtocol.Connect(_currentConnectAttempt);

									// This one-second pause runs while the caller holds the
									// _stateList lock, so pausing, stopping and registering block
									// for that time.
									Thread.Sleep(1000);
									// Leaving the loop keeps the remaining lower-priority radios
									// queued, so the next call resumes with them instead of
									// rebuilding from the top.
									break;
								}
								else
								{
									Logging.Add(string.Format("AutoConnectStateInformation.Proccess: {0} was not marked as IsConnectable - skipping.", _currentConnectAttempt.Name));
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					Logging.Add(e);
				}
			}
			
			/// <summary>
			/// Sends the <see cref="ProccessingRequired"/> event signalling that a proccessing loop should occur.
			/// </summary>
			private void SendProccessingREquiredEvent()
			{
				// The local copy keeps the null check and the call on the same delegate even if
				// Dispose clears the event on another thread.
				EventHandler handler = this.ProccessingRequired;
				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
			}
			
			/// <summary>
			/// Returns a reference to the adapterProtocol's IAutoConnectableInterface if supported.  This method
			/// cannot be called without first checking if the adapterProtocol support the interface 'IAutoConnectableInterface'.
			/// </summary>
			public IAutoConnectableProtocol ConnectableInterface
			{
				get
				{
					// This is null when the adapter protocol does not implement the interface.
					// Registration only admits ones that do.
					return _adapterProtocol as IAutoConnectableProtocol;
				}
			}
			
			private void _adapterProtocol_OnCachedPropertyUpdate(object sender, PropertyUpdateEventArgs e)
			{
				if (e.PropertyIdentifier is AdapterProtocol.Properties)
				{
					AdapterProtocol.Properties property = (AdapterProtocol.Properties)e.PropertyIdentifier;

					// A change in connections in use may free a slot, so the thread is woken to
					// try another connection.
					if (property == AdapterProtocol.Properties.CurrentNumberOfConnectionsInUse)
					{
						SendProccessingREquiredEvent();
					}
					else if (property == AdapterProtocol.Properties.InitializationState)
					{
						// When the protocol state changes, the Queue should be cleared to ensure proper auto-connect
						// Processing.
						if (_autoConnectQueue != null)
						{
							// Clearing makes the next pass rebuild the queue for the new protocol
							// state instead of draining stale entries.
							_autoConnectQueue.Clear();
						}

						SendProccessingREquiredEvent();
					}
				}
			}
			#endregion
		}
	}
}
