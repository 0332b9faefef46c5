// Stand-in for the maker's TalriTro.Replication: the replicated item.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using TalriTro.Log;

namespace TalriTro.Replication
{
	/// <summary>
	/// An object whose properties, lists, methods and events are replicated between the service
	/// and its clients.
	/// </summary>
	public abstract class ReplicationBase : IDisposable
	{
		private readonly Dictionary<object, object> _values = new Dictionary<object, object>();
		private readonly List<IReplicatedList> _holders = new List<IReplicatedList>();
		private bool _initialized;

		protected ReplicationBase()
		{
			Id = Guid.NewGuid();
		}

		internal Guid Id { get; set; }

		/// <summary>True while the item is in ReplicationManager's table.</summary>
		internal bool Published { get; set; }

		public bool Destroyed { get; private set; }

		public event EventHandler Disposed;

		public event EventHandler<PropertyUpdateEventArgs> OnCachedPropertyUpdate;

		public event EventHandler<ReplicationMethodInvoked> OnMethodInvokedEvent;

		#region Properties

		protected T GetProperty<T>(object identifier)
		{
			lock (_values)
			{
				object value;
				if (_values.TryGetValue(identifier, out value))
					return (T)value;

				if (typeof(IReplicatedList).IsAssignableFrom(typeof(T)))
				{
					IReplicatedList list = (IReplicatedList)Activator.CreateInstance(typeof(T), true);
					list.Attach(this, identifier);
					_values[identifier] = list;
					return (T)list;
				}
			}

			object defaultValue = ReadProperty(identifier);
			return defaultValue is T ? (T)defaultValue : default(T);
		}

		protected void SetProperty<T>(object identifier, T value)
		{
			SetPropertyCore(identifier, value, null);
		}

		internal void SetPropertyCore(object identifier, object value, Connection origin)
		{
			object previous = ReadProperty(identifier);
			List<ReplicationBase> published = new List<ReplicationBase>();

			lock (ReplicationManager.Sync)
			{
				lock (_values)
				{
					_values[identifier] = value;
				}

				if (Equals(previous, value))
					return;

				if (Published)
				{
					ReplicationManager.PublishReferences(value, published);
					ReplicationManager.Send(Wire.Property(this, identifier, value), origin);
				}
			}

			ReplicationManager.InitializeItems(published);
			PersistentReplication.PropertyChanged(this, identifier, value);

			PropertyUpdateEventArgs args = new PropertyUpdateEventArgs(identifier);
			EventHandler<PropertyUpdateEventArgs> handler = OnCachedPropertyUpdate;
			if (handler != null)
				handler(this, args);

			foreach (IReplicatedList list in Holders)
				list.RaiseItemPropertyUpdate(args);
		}

		/// <summary>The value GetProperty would return, without making a list.</summary>
		internal object ReadProperty(object identifier)
		{
			lock (_values)
			{
				object value;
				if (_values.TryGetValue(identifier, out value))
					return value;
			}

			PropertyInfo property = ReplicationTypeInfo.Get(GetType()).FindProperty(identifier);
			if (property == null || typeof(IReplicatedList).IsAssignableFrom(property.PropertyType))
				return null;

			DefaultValueAttribute defaultValue = (DefaultValueAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultValueAttribute));
			if (defaultValue != null)
				return defaultValue.Value;

			return property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
		}

		/// <summary>Stores a value as received or restored, without events; an array fills the list.</summary>
		internal void StoreValue(object identifier, object value)
		{
			ReplicationBase[] items = value as ReplicationBase[];
			if (items != null)
			{
				IReplicatedList list = GetList(identifier);
				if (list != null)
					list.Load(items);
				return;
			}

			lock (_values)
			{
				_values[identifier] = value;
			}
		}

		internal KeyValuePair<object, object>[] StoredValues()
		{
			lock (_values)
			{
				return new List<KeyValuePair<object, object>>(_values).ToArray();
			}
		}

		internal IReplicatedList GetList(object identifier)
		{
			PropertyInfo property = ReplicationTypeInfo.Get(GetType()).FindProperty(identifier);
			return property == null ? null : property.GetValue(this, null) as IReplicatedList;
		}

		#endregion

		#region Lists holding this item

		internal IReplicatedList[] Holders
		{
			get
			{
				lock (_holders)
				{
					return _holders.ToArray();
				}
			}
		}

		internal void AddHolder(IReplicatedList list)
		{
			lock (_holders)
			{
				_holders.Add(list);
			}
		}

		internal void RemoveHolder(IReplicatedList list)
		{
			lock (_holders)
			{
				_holders.Remove(list);
			}
		}

		#endregion

		#region Methods

		protected void Invoke(object identifier, params object[] args)
		{
			Invoke<object>(identifier, args);
		}

		/// <summary>
		/// On a client with replication started, runs the call on the service and returns its
		/// result; anywhere else returns default(T).
		/// </summary>
		protected T Invoke<T>(object identifier, params object[] args)
		{
			Connection connection = ReplicationManager.ClientConnection;
			if (connection == null || !Published)
				return default(T);

			object result = connection.Call(this, identifier, args ?? new object[0]);
			return result == null ? default(T) : (T)result;
		}

		/// <summary>Runs a call received from the other side on the method marked with its identifier.</summary>
		internal object InvokeReceived(object identifier, object[] args)
		{
			MethodInfo method = ReplicationTypeInfo.Get(GetType()).FindMethod(identifier, args.Length);
			if (method == null)
				throw new MissingMethodException(GetType().FullName, identifier.ToString());

			object result;
			try
			{
				result = method.Invoke(this, args);
			}
			catch (TargetInvocationException exception)
			{
				throw exception.InnerException;
			}

			ReplicationMethodInvoked invoked = new ReplicationMethodInvoked(identifier);
			EventHandler<ReplicationMethodInvoked> handler = OnMethodInvokedEvent;
			if (handler != null)
				handler(this, invoked);

			foreach (IReplicatedList list in Holders)
				list.RaiseItemMethodInvoked(invoked);

			return result;
		}

		#endregion

		#region Events

		protected void RaiseEvent(object identifier, object args)
		{
			RaiseEventCore(identifier, args, null);
		}

		internal void RaiseEventCore(object identifier, object args, Connection origin)
		{
			lock (ReplicationManager.Sync)
			{
				if (Published)
					ReplicationManager.Send(Wire.Event(this, identifier, args), origin);
			}

			Delegate handlers = ReplicationTypeInfo.Get(GetType()).GetEventHandlers(this, identifier);
			if (handlers == null)
				return;

			object[] handlerArgs = new object[] { this, args };
			try
			{
				OverrideEventSendDelegate sendDelegate = ReplicationManager.SendEventDelegate;
				if (sendDelegate != null)
					sendDelegate(handlers, handlerArgs);
				else
					handlers.DynamicInvoke(handlerArgs);
			}
			catch (Exception exception)
			{
				Logging.Add(exception);
			}
		}

		#endregion

		#region Life time

		/// <summary>Called once the item is published with its values.</summary>
		protected virtual void OnItemInitialized()
		{
		}

		internal void Initialize()
		{
			lock (_holders)
			{
				if (_initialized)
					return;
				_initialized = true;
			}

			OnItemInitialized();
		}

		/// <summary>Takes the item out of every list that holds it and off the other side, then disposes it.</summary>
		public void Delete()
		{
			DeleteCore(null);
		}

		internal void DeleteCore(Connection origin)
		{
			foreach (IReplicatedList list in Holders)
				list.RemoveItem(this, origin);

			lock (ReplicationManager.Sync)
			{
				if (Published)
					ReplicationManager.Send(Wire.Delete(this), origin);
			}

			Dispose();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool isDisposing)
		{
			if (Destroyed)
				return;

			Destroyed = true;
			ReplicationManager.Remove(this);

			EventHandler handler = Disposed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		#endregion
	}
}
