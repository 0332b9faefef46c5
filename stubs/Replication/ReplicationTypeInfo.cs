// Stand-in for the maker's TalriTro.Replication: what the attributes say of a replicated type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TalriTro.Replication
{
	/// <summary>The replication attributes of one type and its base types, read once.</summary>
	internal sealed class ReplicationTypeInfo
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		private static readonly Dictionary<Type, ReplicationTypeInfo> Known = new Dictionary<Type, ReplicationTypeInfo>();

		private readonly Dictionary<object, PropertyInfo> _properties = new Dictionary<object, PropertyInfo>();
		private readonly List<KeyValuePair<object, MethodInfo>> _methods = new List<KeyValuePair<object, MethodInfo>>();
		private readonly Dictionary<object, FieldInfo> _events = new Dictionary<object, FieldInfo>();

		private ReplicationTypeInfo(Type type)
		{
			for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
			{
				if (ItemAttribute == null)
					ItemAttribute = (ReplicationItemAttribute)Attribute.GetCustomAttribute(current, typeof(ReplicationItemAttribute), false);

				foreach (PropertyInfo property in current.GetProperties(Members))
				{
					ReplicationPropertyAttribute attribute = (ReplicationPropertyAttribute)Attribute.GetCustomAttribute(property, typeof(ReplicationPropertyAttribute));
					if (attribute != null && !_properties.ContainsKey(attribute.Identifier))
						_properties.Add(attribute.Identifier, property);
				}

				foreach (MethodInfo method in current.GetMethods(Members))
				{
					ReplicationMethodAttribute attribute = (ReplicationMethodAttribute)Attribute.GetCustomAttribute(method, typeof(ReplicationMethodAttribute), false);
					if (attribute != null)
						_methods.Add(new KeyValuePair<object, MethodInfo>(attribute.Identifier, method));
				}

				foreach (EventInfo eventInfo in current.GetEvents(Members))
				{
					ReplicationEventAttribute attribute = (ReplicationEventAttribute)Attribute.GetCustomAttribute(eventInfo, typeof(ReplicationEventAttribute));
					if (attribute != null && !_events.ContainsKey(attribute.Identifier))
						_events.Add(attribute.Identifier, FindEventField(current, eventInfo));
				}
			}

			IsSingleInstance = Attribute.IsDefined(type, typeof(ReplicationSingleInstanceAttribute), false);
		}

		internal static ReplicationTypeInfo Get(Type type)
		{
			lock (Known)
			{
				ReplicationTypeInfo info;
				if (!Known.TryGetValue(type, out info))
				{
					info = new ReplicationTypeInfo(type);
					Known.Add(type, info);
				}
				return info;
			}
		}

		/// <summary>The nearest [ReplicationItem] of the type and its base types, or null.</summary>
		internal ReplicationItemAttribute ItemAttribute { get; private set; }

		internal bool IsTemporary
		{
			get { return ItemAttribute != null && ItemAttribute.IsTemporary; }
		}

		internal bool IsSingleInstance { get; private set; }

		internal IEnumerable<KeyValuePair<object, PropertyInfo>> Properties
		{
			get { return _properties; }
		}

		internal PropertyInfo FindProperty(object identifier)
		{
			PropertyInfo property;
			_properties.TryGetValue(identifier, out property);
			return property;
		}

		/// <summary>The method marked with the identifier that takes that many arguments.</summary>
		internal MethodInfo FindMethod(object identifier, int argumentCount)
		{
			foreach (KeyValuePair<object, MethodInfo> method in _methods)
			{
				if (method.Key.Equals(identifier) && method.Value.GetParameters().Length == argumentCount)
					return method.Value;
			}
			return null;
		}

		/// <summary>The handlers of the event marked with the identifier, or null.</summary>
		internal Delegate GetEventHandlers(object item, object identifier)
		{
			FieldInfo field;
			if (!_events.TryGetValue(identifier, out field) || field == null)
				return null;
			return field.GetValue(item) as Delegate;
		}

		/// <summary>The event's own backing field, else the single field of its handler type.</summary>
		private static FieldInfo FindEventField(Type declaringType, EventInfo eventInfo)
		{
			FieldInfo field = declaringType.GetField(eventInfo.Name, Members);
			if (field != null && field.FieldType == eventInfo.EventHandlerType)
				return field;

			field = null;
			foreach (FieldInfo candidate in declaringType.GetFields(Members))
			{
				if (candidate.FieldType == eventInfo.EventHandlerType)
				{
					if (field != null)
						return null;
					field = candidate;
				}
			}
			return field;
		}
	}
}
