// Stand-in for the maker's TalriTro.Replication: attributes, enumerations, delegates and
// event arguments the project uses.
using System;

namespace TalriTro.Replication
{
	public enum ReplicationEndPoint
	{
		Unknown,
		Client,
		Server
	}

	/// <summary>Both kinds use the stand-in's loopback TCP connection.</summary>
	public enum ReplicationIpc
	{
		Unknown,
		WCF,
		TcpSocket
	}

	/// <summary>Kind of change reported by ReplicatedList.ListUpdated.</summary>
	public enum ReplicatedListUpdateEnum
	{
		ItemAdded,
		ItemRemoved,
		Added = ItemAdded,
		Removed = ItemRemoved
	}

	public delegate void ReplicationEventHandler<T>(object sender, T e);

	/// <summary>Raises an event's handlers in place of a direct call.</summary>
	public delegate void OverrideEventSendDelegate(Delegate del, object[] args);

	/// <summary>A replicated type; temporary ones (event arguments) are sent by value.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ReplicationItemAttribute : Attribute
	{
		public ReplicationItemAttribute(string guid)
		{
			Guid = new Guid(guid);
		}

		public Guid Guid { get; private set; }

		public bool IsTemporary { get; set; }
	}

	/// <summary>The type a client makes for a service item of the same ReplicationItem.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ReplicationClientItemAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ReplicationServerItemAttribute : Attribute
	{
	}

	/// <summary>One instance a service; its persistent values are kept in the registry.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ReplicationSingleInstanceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Enum)]
	public sealed class ReplicationIdentifierAttribute : Attribute
	{
		public ReplicationIdentifierAttribute(string guid)
		{
			Guid = new Guid(guid);
		}

		public Guid Guid { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ReplicationPropertyAttribute : Attribute
	{
		public ReplicationPropertyAttribute(object identifier)
		{
			Identifier = identifier;
		}

		public object Identifier { get; private set; }

		public bool IsPersistant { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ReplicationMethodAttribute : Attribute
	{
		public ReplicationMethodAttribute(object identifier)
		{
			Identifier = identifier;
		}

		public object Identifier { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Event)]
	public sealed class ReplicationEventAttribute : Attribute
	{
		public ReplicationEventAttribute(object identifier)
		{
			Identifier = identifier;
		}

		public object Identifier { get; private set; }
	}

	public class PropertyUpdateEventArgs : EventArgs
	{
		internal PropertyUpdateEventArgs(object propertyIdentifier)
		{
			PropertyIdentifier = propertyIdentifier;
		}

		public object PropertyIdentifier { get; private set; }
	}

	public class ReplicationMethodInvoked : EventArgs
	{
		internal ReplicationMethodInvoked(object methodIdentifier)
		{
			MethodIdentifier = methodIdentifier;
		}

		public object MethodIdentifier { get; private set; }
	}

	/// <summary>Base of the temporary items passed with replicated events.</summary>
	public class ReplicationEventArgs : ReplicationBase
	{
		protected ReplicationEventArgs()
		{
		}
	}
}
