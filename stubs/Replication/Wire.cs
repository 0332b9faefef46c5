// Stand-in for the maker's TalriTro.Replication: the messages between the service and its
// clients, and how values are written in them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace TalriTro.Replication
{
	internal enum MessageKind : byte
	{
		Create = 1,
		Values,
		SnapshotDone,
		Property,
		ListInsert,
		ListRemoveAt,
		Event,
		Delete,
		Call,
		Reply
	}

	/// <summary>Builds the messages; each is sent as its length and its bytes.</summary>
	internal static class Wire
	{
		internal static byte[] Create(ReplicationBase item)
		{
			return Build(MessageKind.Create, writer =>
			{
				writer.Write(item.Id.ToByteArray());
				ReplicationItemAttribute attribute = ReplicationTypeInfo.Get(item.GetType()).ItemAttribute;
				writer.Write((attribute == null ? Guid.Empty : attribute.Guid).ToByteArray());
				writer.Write(ReplicationManager.TypeName(item.GetType()));
			});
		}

		internal static byte[] Values(ReplicationBase item)
		{
			return Build(MessageKind.Values, writer =>
			{
				writer.Write(item.Id.ToByteArray());
				writer.WriteValues(item);
			});
		}

		internal static byte[] SnapshotDone()
		{
			return Build(MessageKind.SnapshotDone, writer => { });
		}

		internal static byte[] Property(ReplicationBase item, object identifier, object value)
		{
			return Build(MessageKind.Property, writer =>
			{
				writer.Write(item.Id.ToByteArray());
				writer.WriteValue(identifier);
				writer.WriteValue(value);
			});
		}

		internal static byte[] ListInsert(IReplicatedList list, int index, ReplicationBase item)
		{
			return Build(MessageKind.ListInsert, writer =>
			{
				writer.Write(list.Owner.Id.ToByteArray());
				writer.WriteValue(list.Identifier);
				writer.Write(index);
				writer.WriteValue(item);
			});
		}

		internal static byte[] ListRemoveAt(IReplicatedList list, int index)
		{
			return Build(MessageKind.ListRemoveAt, writer =>
			{
				writer.Write(list.Owner.Id.ToByteArray());
				writer.WriteValue(list.Identifier);
				writer.Write(index);
			});
		}

		internal static byte[] Event(ReplicationBase item, object identifier, object args)
		{
			return Build(MessageKind.Event, writer =>
			{
				writer.Write(item.Id.ToByteArray());
				writer.WriteValue(identifier);
				writer.WriteValue(args);
			});
		}

		internal static byte[] Delete(ReplicationBase item)
		{
			return Build(MessageKind.Delete, writer => writer.Write(item.Id.ToByteArray()));
		}

		internal static byte[] Call(int callId, ReplicationBase item, object identifier, object[] args)
		{
			return Build(MessageKind.Call, writer =>
			{
				writer.Write(callId);
				writer.Write(item.Id.ToByteArray());
				writer.WriteValue(identifier);
				writer.Write(args.Length);
				foreach (object arg in args)
					writer.WriteValue(arg);
			});
		}

		internal static byte[] Reply(int callId, object result, Exception error)
		{
			return Build(MessageKind.Reply, writer =>
			{
				writer.Write(callId);
				writer.Write(error == null);
				if (error == null)
					writer.WriteValue(result);
				else
					writer.Write(error.GetType().Name + ": " + error.Message);
			});
		}

		private static byte[] Build(MessageKind kind, Action<WireWriter> body)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				WireWriter writer = new WireWriter(stream);
				writer.Write((byte)kind);
				body(writer);
				writer.Flush();
				return stream.ToArray();
			}
		}
	}

	internal enum ValueTag : byte
	{
		Null,
		Boolean,
		Byte,
		SByte,
		Int16,
		UInt16,
		Int32,
		UInt32,
		Int64,
		UInt64,
		Single,
		Double,
		Char,
		String,
		Enum,
		DateTime,
		TimeSpan,
		Guid,
		Bytes,
		Type,
		Bitmap,
		ItemReference,
		TemporaryItem,
		List,
		Structure
	}

	internal sealed class WireWriter : BinaryWriter
	{
		internal WireWriter(Stream stream)
			: base(stream)
		{
		}

		internal void WriteValues(ReplicationBase item)
		{
			KeyValuePair<object, object>[] values = item.StoredValues();
			Write(values.Length);
			foreach (KeyValuePair<object, object> value in values)
			{
				WriteValue(value.Key);
				WriteValue(value.Value);
			}
		}

		internal void WriteValue(object value)
		{
			if (value == null)
			{
				Write((byte)ValueTag.Null);
				return;
			}

			Type type = value.GetType();
			if (type.IsEnum)
			{
				Write((byte)ValueTag.Enum);
				Write(ReplicationManager.TypeName(type));
				Write(Convert.ToInt64(value));
				return;
			}

			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: Write((byte)ValueTag.Boolean); Write((bool)value); return;
				case TypeCode.Byte: Write((byte)ValueTag.Byte); Write((byte)value); return;
				case TypeCode.SByte: Write((byte)ValueTag.SByte); Write((sbyte)value); return;
				case TypeCode.Int16: Write((byte)ValueTag.Int16); Write((short)value); return;
				case TypeCode.UInt16: Write((byte)ValueTag.UInt16); Write((ushort)value); return;
				case TypeCode.Int32: Write((byte)ValueTag.Int32); Write((int)value); return;
				case TypeCode.UInt32: Write((byte)ValueTag.UInt32); Write((uint)value); return;
				case TypeCode.Int64: Write((byte)ValueTag.Int64); Write((long)value); return;
				case TypeCode.UInt64: Write((byte)ValueTag.UInt64); Write((ulong)value); return;
				case TypeCode.Single: Write((byte)ValueTag.Single); Write((float)value); return;
				case TypeCode.Double: Write((byte)ValueTag.Double); Write((double)value); return;
				case TypeCode.Char: Write((byte)ValueTag.Char); Write((char)value); return;
				case TypeCode.String: Write((byte)ValueTag.String); Write((string)value); return;
				case TypeCode.DateTime: Write((byte)ValueTag.DateTime); Write(((DateTime)value).ToBinary()); return;
			}

			if (value is TimeSpan)
			{
				Write((byte)ValueTag.TimeSpan);
				Write(((TimeSpan)value).Ticks);
			}
			else if (value is Guid)
			{
				Write((byte)ValueTag.Guid);
				Write(((Guid)value).ToByteArray());
			}
			else if (value is byte[])
			{
				Write((byte)ValueTag.Bytes);
				WriteBytes((byte[])value);
			}
			else if (value is Type)
			{
				Write((byte)ValueTag.Type);
				Write(ReplicationManager.TypeName((Type)value));
			}
			else if (value is Bitmap)
			{
				using (MemoryStream image = new MemoryStream())
				{
					((Bitmap)value).Save(image, ImageFormat.Png);
					Write((byte)ValueTag.Bitmap);
					WriteBytes(image.ToArray());
				}
			}
			else if (value is IReplicatedList)
			{
				ReplicationBase[] items = ((IReplicatedList)value).Snapshot();
				Write((byte)ValueTag.List);
				Write(items.Length);
				foreach (ReplicationBase item in items)
					WriteValue(item);
			}
			else if (value is ReplicationBase)
			{
				WriteItem((ReplicationBase)value);
			}
			else if (type.IsValueType)
			{
				FieldInfo[] fields = Fields(type);
				Write((byte)ValueTag.Structure);
				Write(ReplicationManager.TypeName(type));
				foreach (FieldInfo field in fields)
					WriteValue(field.GetValue(value));
			}
			else
			{
				throw new NotSupportedException("Replication cannot send a " + type.FullName);
			}
		}

		/// <summary>A temporary item by value, any other by reference.</summary>
		private void WriteItem(ReplicationBase item)
		{
			ReplicationTypeInfo info = ReplicationTypeInfo.Get(item.GetType());
			if (!info.IsTemporary)
			{
				Write((byte)ValueTag.ItemReference);
				Write(item.Id.ToByteArray());
				return;
			}

			Write((byte)ValueTag.TemporaryItem);
			Write(info.ItemAttribute.Guid.ToByteArray());
			Write(ReplicationManager.TypeName(item.GetType()));
			WriteValues(item);
		}

		private void WriteBytes(byte[] bytes)
		{
			Write(bytes.Length);
			Write(bytes);
		}

		internal static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			Array.Sort(fields, (first, second) => first.MetadataToken.CompareTo(second.MetadataToken));
			return fields;
		}
	}

	internal sealed class WireReader : BinaryReader
	{
		internal WireReader(byte[] message)
			: base(new MemoryStream(message))
		{
		}

		internal Guid ReadGuid()
		{
			return new Guid(ReadBytes(16));
		}

		internal KeyValuePair<object, object>[] ReadValues()
		{
			KeyValuePair<object, object>[] values = new KeyValuePair<object, object>[ReadInt32()];
			for (int index = 0; index < values.Length; index++)
			{
				object key = ReadValue();
				values[index] = new KeyValuePair<object, object>(key, ReadValue());
			}
			return values;
		}

		internal object ReadValue()
		{
			switch ((ValueTag)ReadByte())
			{
				case ValueTag.Null: return null;
				case ValueTag.Boolean: return ReadBoolean();
				case ValueTag.Byte: return ReadByte();
				case ValueTag.SByte: return ReadSByte();
				case ValueTag.Int16: return ReadInt16();
				case ValueTag.UInt16: return ReadUInt16();
				case ValueTag.Int32: return ReadInt32();
				case ValueTag.UInt32: return ReadUInt32();
				case ValueTag.Int64: return ReadInt64();
				case ValueTag.UInt64: return ReadUInt64();
				case ValueTag.Single: return ReadSingle();
				case ValueTag.Double: return ReadDouble();
				case ValueTag.Char: return ReadChar();
				case ValueTag.String: return ReadString();
				case ValueTag.Enum: return Enum.ToObject(RequireType(ReadString()), ReadInt64());
				case ValueTag.DateTime: return DateTime.FromBinary(ReadInt64());
				case ValueTag.TimeSpan: return new TimeSpan(ReadInt64());
				case ValueTag.Guid: return ReadGuid();
				case ValueTag.Bytes: return ReadBytes(ReadInt32());
				case ValueTag.Type: return ReplicationManager.ResolveType(ReadString());
				case ValueTag.Bitmap: return new Bitmap(new MemoryStream(ReadBytes(ReadInt32())));
				case ValueTag.ItemReference: return ReplicationManager.Find(ReadGuid());
				case ValueTag.TemporaryItem: return ReadTemporaryItem();
				case ValueTag.List:
					ReplicationBase[] items = new ReplicationBase[ReadInt32()];
					for (int index = 0; index < items.Length; index++)
						items[index] = ReadValue() as ReplicationBase;
					return items;
				case ValueTag.Structure:
					Type type = RequireType(ReadString());
					object structure = FormatterServices.GetUninitializedObject(type);
					foreach (FieldInfo field in WireWriter.Fields(type))
						field.SetValue(structure, ReadValue());
					return structure;
				default:
					throw new InvalidDataException("Unknown replication value");
			}
		}

		private ReplicationBase ReadTemporaryItem()
		{
			Guid itemGuid = ReadGuid();
			ReplicationBase item = ReplicationManager.MakeItem(itemGuid, ReadString());
			foreach (KeyValuePair<object, object> value in ReadValues())
			{
				if (item != null)
					item.StoreValue(value.Key, value.Value);
			}
			return item;
		}

		private static Type RequireType(string name)
		{
			Type type = ReplicationManager.ResolveType(name);
			if (type == null)
				throw new TypeLoadException("Replication cannot find " + name);
			return type;
		}
	}
}
