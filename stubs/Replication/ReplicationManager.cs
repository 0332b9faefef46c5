// Stand-in for the maker's TalriTro.Replication: the table of published items, the endpoint
// and the replication's start and stop.
using System;
using System.Collections.Generic;
using System.Reflection;

using TalriTro.Log;

namespace TalriTro.Replication
{
	/// <summary>Holds the published items of this endpoint and joins it to the other side.</summary>
	public static class ReplicationManager
	{
		/// <summary>Taken for every change of a published item and every message sent.</summary>
		internal static readonly object Sync = new object();

		private static readonly List<ReplicationBase> Items = new List<ReplicationBase>();
		private static readonly Dictionary<Guid, ReplicationBase> ItemsById = new Dictionary<Guid, ReplicationBase>();
		private static readonly Dictionary<string, Type> ResolvedTypes = new Dictionary<string, Type>();
		private static List<Assembly> _assemblies = new List<Assembly>();
		private static ConnectionHost _host;

		public static ReplicationEndPoint ReplicationEndPoint { get; private set; }

		internal static OverrideEventSendDelegate SendEventDelegate { get; private set; }

		public static void RegisterEndPoint(ReplicationEndPoint endPoint)
		{
			ReplicationEndPoint = endPoint;
		}

		/// <summary>Every method uses the stand-in's loopback TCP connection.</summary>
		public static void RegisterIpcMethod(ReplicationIpc ipc)
		{
		}

		/// <summary>Keeps the list itself: assemblies added to it later count too.</summary>
		public static bool RegisterAssemblies(List<Assembly> assemblies)
		{
			_assemblies = assemblies;
			return assemblies != null;
		}

		public static void SetSendEventDelegate(OverrideEventSendDelegate sendDelegate)
		{
			SendEventDelegate = sendDelegate;
		}

		public static void EnablePersistentReplication(bool enable, string registryPath)
		{
			PersistentReplication.Enable(enable, registryPath);
		}

		/// <summary>
		/// The service listens on loopback; a client connects and receives the service's items.
		/// </summary>
		public static bool StartReplication()
		{
			lock (Sync)
			{
				if (_host != null)
					return false;

				try
				{
					if (ReplicationEndPoint == ReplicationEndPoint.Server)
						_host = ConnectionHost.Listen();
					else if (ReplicationEndPoint == ReplicationEndPoint.Client)
						_host = ConnectionHost.Connect();
				}
				catch (Exception exception)
				{
					Logging.Add(exception);
					return false;
				}
				return true;
			}
		}

		/// <summary>Closes the connections and empties the table of published items.</summary>
		public static bool StopReplication()
		{
			ConnectionHost host;
			lock (Sync)
			{
				host = _host;
				_host = null;
			}

			if (host != null)
				host.Close();

			lock (Sync)
			{
				foreach (ReplicationBase item in Items)
					item.Published = false;
				Items.Clear();
				ItemsById.Clear();
			}
			return true;
		}

		/// <summary>The connection to the service on a client, else null.</summary>
		internal static Connection ClientConnection
		{
			get
			{
				ConnectionHost host = _host;
				return host == null ? null : host.ClientConnection;
			}
		}

		/// <summary>Sends a message to every connection but origin. Callers hold Sync.</summary>
		internal static void Send(byte[] message, Connection origin)
		{
			if (_host != null)
				_host.Send(message, origin);
		}

		#region Items

		/// <summary>The first published item of the type or of a type derived from it.</summary>
		public static ReplicationBase GetItem(Type type)
		{
			lock (Sync)
			{
				return Items.Find(item => type.IsInstanceOfType(item));
			}
		}

		/// <summary>The published item of the type, else a new one made and published.</summary>
		public static ReplicationBase FindOrCreate(Type type)
		{
			ReplicationBase item = GetItem(type);
			if (item != null)
				return item;

			item = (ReplicationBase)Activator.CreateInstance(type, true);
			PersistentReplication.Restore(item);

			List<ReplicationBase> published = new List<ReplicationBase>();
			lock (Sync)
			{
				Publish(item, published);
			}
			InitializeItems(published);
			return item;
		}

		/// <summary>The non-abstract types derived from type in the registered assemblies.</summary>
		public static List<Type> GetDerivedTypes(Type type)
		{
			List<Type> derived = new List<Type>();
			foreach (Assembly assembly in RegisteredAssemblies())
			{
				foreach (Type candidate in LoadableTypes(assembly))
				{
					if (candidate != type && !candidate.IsAbstract && type.IsAssignableFrom(candidate) && !derived.Contains(candidate))
						derived.Add(candidate);
				}
			}
			return derived;
		}

		internal static ReplicationBase[] PublishedItems()
		{
			return Items.ToArray();
		}

		internal static ReplicationBase Find(Guid id)
		{
			lock (Sync)
			{
				ReplicationBase item;
				ItemsById.TryGetValue(id, out item);
				return item;
			}
		}

		internal static void Remove(ReplicationBase item)
		{
			lock (Sync)
			{
				if (Items.Remove(item))
					ItemsById.Remove(item.Id);
				item.Published = false;
			}
		}

		/// <summary>Puts an item received from the other side in the table.</summary>
		internal static void Add(ReplicationBase item)
		{
			item.Published = true;
			Items.Add(item);
			ItemsById[item.Id] = item;
		}

		/// <summary>Publishes the items a value refers to. Callers hold Sync.</summary>
		internal static void PublishReferences(object value, List<ReplicationBase> published)
		{
			if (ReplicationEndPoint == ReplicationEndPoint.Client)
				return;

			IReplicatedList list = value as IReplicatedList;
			if (list != null)
			{
				foreach (ReplicationBase item in list.Snapshot())
					Publish(item, published);
			}
			else
			{
				Publish(value as ReplicationBase, published);
			}
		}

		/// <summary>
		/// Puts the item and the items it refers to in the table and sends them; published lists
		/// them in the order their OnItemInitialized is due. Callers hold Sync.
		/// </summary>
		private static void Publish(ReplicationBase item, List<ReplicationBase> published)
		{
			if (item == null || item.Published || item.Destroyed || ReplicationTypeInfo.Get(item.GetType()).IsTemporary)
				return;

			Add(item);
			Send(Wire.Create(item), null);
			foreach (KeyValuePair<object, object> value in item.StoredValues())
				PublishReferences(value.Value, published);
			Send(Wire.Values(item), null);
			published.Add(item);
		}

		internal static void InitializeItems(List<ReplicationBase> items)
		{
			foreach (ReplicationBase item in items)
				item.Initialize();
		}

		/// <summary>
		/// Makes the item for a type of the other side: the [ReplicationClientItem] type of the
		/// registered assemblies with the same [ReplicationItem], else that type itself.
		/// </summary>
		internal static ReplicationBase MakeItem(Guid itemGuid, string typeName)
		{
			Type type = null;
			if (itemGuid != Guid.Empty)
			{
				foreach (Assembly assembly in RegisteredAssemblies())
				{
					type = Array.Find(LoadableTypes(assembly), candidate => !candidate.IsAbstract
						&& typeof(ReplicationBase).IsAssignableFrom(candidate)
						&& Attribute.IsDefined(candidate, typeof(ReplicationClientItemAttribute), false)
						&& ReplicationTypeInfo.Get(candidate).ItemAttribute != null
						&& ReplicationTypeInfo.Get(candidate).ItemAttribute.Guid == itemGuid);
					if (type != null)
						break;
				}
			}

			if (type == null)
				type = ResolveType(typeName);
			if (type == null || type.IsAbstract)
			{
				Logging.Add(String.Format("ReplicationManager: no type to make {0}", typeName), MessageLevel.Warning);
				return null;
			}

			// The constructor with the fewest parameters, given their default values.
			ConstructorInfo[] constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			Array.Sort(constructors, (first, second) => first.GetParameters().Length.CompareTo(second.GetParameters().Length));
			ParameterInfo[] parameters = constructors[0].GetParameters();
			object[] args = Array.ConvertAll(parameters, parameter => parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null);
			return (ReplicationBase)constructors[0].Invoke(args);
		}

		#endregion

		#region Types

		internal static string TypeName(Type type)
		{
			return type.FullName + ", " + type.Assembly.GetName().Name;
		}

		internal static Type ResolveType(string name)
		{
			lock (ResolvedTypes)
			{
				Type type;
				if (ResolvedTypes.TryGetValue(name, out type))
					return type;

				int comma = name.IndexOf(", ", StringComparison.Ordinal);
				string fullName = name.Substring(0, comma);
				string assemblyName = name.Substring(comma + 2);

				List<Assembly> candidates = RegisteredAssemblies();
				candidates.AddRange(AppDomain.CurrentDomain.GetAssemblies());
				Assembly found = candidates.Find(assembly => assembly.GetName().Name == assemblyName);
				type = found != null ? found.GetType(fullName) : Type.GetType(name);
				if (type != null)
					ResolvedTypes.Add(name, type);
				return type;
			}
		}

		private static List<Assembly> RegisteredAssemblies()
		{
			lock (_assemblies)
			{
				return new List<Assembly>(_assemblies);
			}
		}

		private static Type[] LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException exception)
			{
				return Array.FindAll(exception.Types, type => type != null);
			}
		}

		#endregion
	}

	/// <summary>The client's name and the events of its connection to the service.</summary>
	public static class ClientReplication
	{
		internal static string ClientName { get; private set; }

		/// <summary>Raised once the client holds every item of the service and has initialized them.</summary>
		public static event EventHandler ClientRegistered;

		/// <summary>Raised when the service can't be reached or the connection drops.</summary>
		public static event EventHandler ClientConnectionError;

		public static void RegisterClient(string clientName, Guid clientGuid)
		{
			ClientName = clientName;
		}

		internal static void OnClientRegistered()
		{
			EventHandler handler = ClientRegistered;
			if (handler != null)
				handler(null, EventArgs.Empty);
		}

		internal static void OnClientConnectionError()
		{
			EventHandler handler = ClientConnectionError;
			if (handler != null)
				handler(null, EventArgs.Empty);
		}
	}
}
