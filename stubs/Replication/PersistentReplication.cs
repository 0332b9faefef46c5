// Stand-in for the maker's TalriTro.Replication: persistent values kept in the registry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Microsoft.Win32;

using TalriTro.Log;

namespace TalriTro.Replication
{
	/// <summary>
	/// Keeps the persistent properties of simple type of the single-instance items under the
	/// registry path, a subkey per type, and gives them back when such an item is made.
	/// </summary>
	public static class PersistentReplication
	{
		private static bool _enabled;
		private static string _registryPath;

		internal static void Enable(bool enable, string registryPath)
		{
			_enabled = enable;
			_registryPath = registryPath;
		}

		/// <summary>Writes the persistent values of every published single-instance item.</summary>
		public static void StoreAllPersistantValues()
		{
			if (!_enabled)
				return;

			ReplicationBase[] items;
			lock (ReplicationManager.Sync)
			{
				items = ReplicationManager.PublishedItems();
			}

			foreach (ReplicationBase item in items)
			{
				foreach (KeyValuePair<object, PropertyInfo> property in PersistentProperties(item))
					Write(item, property.Key, property.Value.GetValue(item, null));
			}
		}

		internal static void PropertyChanged(ReplicationBase item, object identifier, object value)
		{
			if (!_enabled || !item.Published)
				return;

			foreach (KeyValuePair<object, PropertyInfo> property in PersistentProperties(item))
			{
				if (property.Key.Equals(identifier))
					Write(item, identifier, value);
			}
		}

		/// <summary>Stores the values kept for the item's type in it.</summary>
		internal static void Restore(ReplicationBase item)
		{
			if (!_enabled)
				return;

			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath(item)))
				{
					if (key == null)
						return;

					foreach (KeyValuePair<object, PropertyInfo> property in PersistentProperties(item))
					{
						string text = key.GetValue(property.Key.ToString()) as string;
						if (text == null)
							continue;

						Type type = property.Value.PropertyType;
						item.StoreValue(property.Key, type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
					}
				}
			}
			catch (Exception exception)
			{
				Logging.Add(exception);
			}
		}

		private static List<KeyValuePair<object, PropertyInfo>> PersistentProperties(ReplicationBase item)
		{
			List<KeyValuePair<object, PropertyInfo>> persistent = new List<KeyValuePair<object, PropertyInfo>>();
			ReplicationTypeInfo info = ReplicationTypeInfo.Get(item.GetType());
			if (!info.IsSingleInstance)
				return persistent;

			foreach (KeyValuePair<object, PropertyInfo> property in info.Properties)
			{
				ReplicationPropertyAttribute attribute = (ReplicationPropertyAttribute)Attribute.GetCustomAttribute(property.Value, typeof(ReplicationPropertyAttribute));
				Type type = property.Value.PropertyType;
				if (attribute.IsPersistant && (type.IsPrimitive || type.IsEnum || type == typeof(string)))
					persistent.Add(property);
			}
			return persistent;
		}

		private static void Write(ReplicationBase item, object identifier, object value)
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath(item)))
				{
					key.SetValue(identifier.ToString(), Convert.ToString(value, CultureInfo.InvariantCulture));
				}
			}
			catch (Exception exception)
			{
				Logging.Add(exception);
			}
		}

		private static string KeyPath(ReplicationBase item)
		{
			return _registryPath + "\\" + item.GetType().FullName;
		}
	}
}
