// Stand-in for the maker's TalriTro.Replication: the loopback TCP connection between the
// service and its clients. The port is the setting TALRITRO_REPLICATION_PORT (default 47811).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using TalriTro.Log;

namespace TalriTro.Replication
{
	/// <summary>The service's listener and its clients' connections, or a client's connection.</summary>
	internal sealed class ConnectionHost
	{
		private const int DefaultPort = 47811;

		private readonly List<Connection> _connections = new List<Connection>();
		private TcpListener _listener;
		private Thread _thread;
		private Connection _client;
		private volatile bool _closing;

		internal static int Port
		{
			get
			{
				int port;
				return int.TryParse(Environment.GetEnvironmentVariable("TALRITRO_REPLICATION_PORT"), out port) ? port : DefaultPort;
			}
		}

		internal bool Closing
		{
			get { return _closing; }
		}

		internal Connection ClientConnection
		{
			get { return _client; }
		}

		/// <summary>Listens on loopback for clients.</summary>
		internal static ConnectionHost Listen()
		{
			ConnectionHost host = new ConnectionHost();
			host._listener = new TcpListener(IPAddress.Loopback, Port);
			host._listener.Start();
			host._thread = new Thread(host.Accept);
			host._thread.Name = "ReplicationListener";
			host._thread.IsBackground = true;
			host._thread.Start();
			Logging.Add(String.Format("Replication is listening on port {0}", Port), MessageLevel.Debug);
			return host;
		}

		/// <summary>Connects to the service on its own thread, which then reads the service's messages.</summary>
		internal static ConnectionHost Connect()
		{
			ConnectionHost host = new ConnectionHost();
			host._thread = new Thread(host.ConnectAndRead);
			host._thread.Name = "ReplicationClient";
			host._thread.IsBackground = true;
			host._thread.Start();
			return host;
		}

		private void Accept()
		{
			while (!_closing)
			{
				TcpClient client;
				try
				{
					client = _listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}

				Connection connection = new Connection(this, client);
				lock (ReplicationManager.Sync)
				{
					connection.SendSnapshot();
					_connections.Add(connection);
				}
				connection.Start();
			}
		}

		private void ConnectAndRead()
		{
			try
			{
				TcpClient client = new TcpClient();
				client.Connect(IPAddress.Loopback, Port);
				_client = new Connection(this, client);
				Logging.Add(String.Format("Replication client {0} connected on port {1}", ClientReplication.ClientName, Port), MessageLevel.Debug);
				_client.Read();
			}
			catch (Exception exception)
			{
				Logging.Add(String.Format("Replication cannot reach the service: {0}", exception.Message), MessageLevel.Warning);
			}

			if (!_closing)
				ClientReplication.OnClientConnectionError();
		}

		/// <summary>Sends to every connection but origin. Callers hold ReplicationManager.Sync.</summary>
		internal void Send(byte[] message, Connection origin)
		{
			if (_client != null)
			{
				if (_client != origin)
					_client.Send(message);
				return;
			}

			foreach (Connection connection in _connections)
			{
				if (connection != origin)
					connection.Send(message);
			}
		}

		internal void Closed(Connection connection)
		{
			lock (ReplicationManager.Sync)
			{
				_connections.Remove(connection);
			}
		}

		internal void Close()
		{
			_closing = true;
			if (_listener != null)
				_listener.Stop();

			List<Connection> connections;
			lock (ReplicationManager.Sync)
			{
				connections = new List<Connection>(_connections);
			}
			if (_client != null)
				connections.Add(_client);

			foreach (Connection connection in connections)
				connection.Close();

			if (_thread != null && _thread != Thread.CurrentThread)
				_thread.Join(5000);
		}
	}

	/// <summary>One connection: sends messages and handles the other side's on its own thread.</summary>
	internal sealed class Connection
	{
		private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(30);

		private readonly ConnectionHost _host;
		private readonly TcpClient _client;
		private readonly Stream _stream;
		private readonly object _writeLock = new object();
		private readonly Dictionary<int, PendingCall> _calls = new Dictionary<int, PendingCall>();
		private readonly List<ReplicationBase> _received = new List<ReplicationBase>();
		private int _lastCall;
		private bool _snapshotDone;
		private Thread _thread;

		internal Connection(ConnectionHost host, TcpClient client)
		{
			_host = host;
			_client = client;
			_client.NoDelay = true;
			_stream = client.GetStream();
		}

		internal void Start()
		{
			_thread = new Thread(Read);
			_thread.Name = "ReplicationConnection";
			_thread.IsBackground = true;
			_thread.Start();
		}

		internal void Send(byte[] message)
		{
			lock (_writeLock)
			{
				try
				{
					_stream.Write(BitConverter.GetBytes(message.Length), 0, 4);
					_stream.Write(message, 0, message.Length);
				}
				catch (Exception exception)
				{
					Logging.Add(String.Format("Replication could not send: {0}", exception.Message), MessageLevel.Debug);
				}
			}
		}

		/// <summary>Every published item, then their values. Callers hold ReplicationManager.Sync.</summary>
		internal void SendSnapshot()
		{
			ReplicationBase[] items = ReplicationManager.PublishedItems();
			foreach (ReplicationBase item in items)
				Send(Wire.Create(item));
			foreach (ReplicationBase item in items)
				Send(Wire.Values(item));
			Send(Wire.SnapshotDone());
		}

		/// <summary>Runs a call on the other side and waits for its result.</summary>
		internal object Call(ReplicationBase item, object identifier, object[] args)
		{
			PendingCall call = new PendingCall();
			int callId;
			lock (_calls)
			{
				callId = ++_lastCall;
				_calls.Add(callId, call);
			}

			Send(Wire.Call(callId, item, identifier, args));
			bool answered = call.Done.WaitOne(CallTimeout);
			lock (_calls)
			{
				_calls.Remove(callId);
			}

			if (!answered)
				throw new TimeoutException(String.Format("The service did not answer {0}", identifier));
			if (call.Error != null)
				throw new InvalidOperationException(call.Error);
			return call.Result;
		}

		internal void Close()
		{
			try
			{
				_client.Close();
			}
			catch (Exception exception)
			{
				Logging.Add(exception);
			}

			if (_thread != null && _thread != Thread.CurrentThread)
				_thread.Join(5000);
		}

		/// <summary>Handles the other side's messages until the connection closes.</summary>
		internal void Read()
		{
			try
			{
				BinaryReader reader = new BinaryReader(_stream);
				while (true)
				{
					byte[] message = reader.ReadBytes(reader.ReadInt32());
					Handle(message);
				}
			}
			catch (Exception exception)
			{
				if (!_host.Closing && !(exception is EndOfStreamException))
					Logging.Add(String.Format("Replication connection closed: {0}", exception.Message), MessageLevel.Warning);
			}

			lock (_calls)
			{
				foreach (PendingCall call in _calls.Values)
				{
					call.Error = "The connection to the other side was closed";
					call.Done.Set();
				}
			}
			_host.Closed(this);
		}

		private void Handle(byte[] message)
		{
			WireReader reader = new WireReader(message);
			MessageKind kind = (MessageKind)reader.ReadByte();
			switch (kind)
			{
				case MessageKind.Create:
					Guid id = reader.ReadGuid();
					Guid itemGuid = reader.ReadGuid();
					ReplicationBase created = ReplicationManager.Find(id) ?? ReplicationManager.MakeItem(itemGuid, reader.ReadString());
					if (created != null && !created.Published)
					{
						created.Id = id;
						lock (ReplicationManager.Sync)
						{
							ReplicationManager.Add(created);
						}
						_received.Add(created);
					}
					break;

				case MessageKind.Values:
					ReplicationBase item = ReplicationManager.Find(reader.ReadGuid());
					foreach (KeyValuePair<object, object> value in reader.ReadValues())
					{
						if (item != null)
							item.StoreValue(value.Key, value.Value);
					}
					if (_snapshotDone && item != null)
						item.Initialize();
					break;

				case MessageKind.SnapshotDone:
					_snapshotDone = true;
					ReplicationManager.InitializeItems(_received);
					_received.Clear();
					ClientReplication.OnClientRegistered();
					break;

				case MessageKind.Property:
					ReplicationBase owner = ReplicationManager.Find(reader.ReadGuid());
					object identifier = reader.ReadValue();
					object propertyValue = reader.ReadValue();
					if (owner != null)
						owner.SetPropertyCore(identifier, propertyValue, this);
					break;

				case MessageKind.ListInsert:
				case MessageKind.ListRemoveAt:
					ReplicationBase listOwner = ReplicationManager.Find(reader.ReadGuid());
					IReplicatedList list = listOwner == null ? null : listOwner.GetList(reader.ReadValue());
					int index = reader.ReadInt32();
					if (list != null && kind == MessageKind.ListInsert)
						list.InsertReceived(index, reader.ReadValue() as ReplicationBase, this);
					else if (list != null)
						list.RemoveAtReceived(index, this);
					break;

				case MessageKind.Event:
					ReplicationBase source = ReplicationManager.Find(reader.ReadGuid());
					object eventIdentifier = reader.ReadValue();
					object args = reader.ReadValue();
					if (source != null)
						source.RaiseEventCore(eventIdentifier, args, this);
					break;

				case MessageKind.Delete:
					ReplicationBase deleted = ReplicationManager.Find(reader.ReadGuid());
					if (deleted != null)
						deleted.DeleteCore(this);
					break;

				case MessageKind.Call:
					HandleCall(reader);
					break;

				case MessageKind.Reply:
					int callId = reader.ReadInt32();
					PendingCall call;
					lock (_calls)
					{
						_calls.TryGetValue(callId, out call);
					}
					if (call != null)
					{
						if (reader.ReadBoolean())
							call.Result = reader.ReadValue();
						else
							call.Error = reader.ReadString();
						call.Done.Set();
					}
					break;
			}
		}

		private void HandleCall(WireReader reader)
		{
			int callId = reader.ReadInt32();
			ReplicationBase item = ReplicationManager.Find(reader.ReadGuid());
			object identifier = reader.ReadValue();
			object[] args = new object[reader.ReadInt32()];
			for (int index = 0; index < args.Length; index++)
				args[index] = reader.ReadValue();

			object result = null;
			Exception error = null;
			try
			{
				if (item == null)
					throw new ObjectDisposedException(identifier.ToString());
				result = item.InvokeReceived(identifier, args);
			}
			catch (Exception exception)
			{
				Logging.Add(exception);
				error = exception;
			}
			Send(Wire.Reply(callId, result, error));
		}

		private sealed class PendingCall
		{
			internal readonly ManualResetEvent Done = new ManualResetEvent(false);
			internal object Result;
			internal string Error;
		}
	}
}
