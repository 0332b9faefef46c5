// Stand-in for the maker's TalriTro.Replication: a replicated list of items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace TalriTro.Replication
{
	/// <summary>What the replication needs of a ReplicatedList whatever its item type.</summary>
	internal interface IReplicatedList
	{
		void Attach(ReplicationBase owner, object identifier);
		ReplicationBase Owner { get; }
		object Identifier { get; }
		ReplicationBase[] Snapshot();
		void Load(ReplicationBase[] items);
		void InsertReceived(int index, ReplicationBase item, Connection origin);
		void RemoveAtReceived(int index, Connection origin);
		void RemoveItem(ReplicationBase item, Connection origin);
		void RaiseItemPropertyUpdate(PropertyUpdateEventArgs e);
		void RaiseItemMethodInvoked(ReplicationMethodInvoked e);
	}

	/// <summary>
	/// A list property of a replicated item. Changes of a published list reach the other side;
	/// Lock and UnLock hold the list's monitor.
	/// </summary>
	public class ReplicatedList<T> : IEnumerable<T>, IReplicatedList where T : ReplicationBase
	{
		private readonly List<T> _items = new List<T>();

		protected internal ReplicatedList()
		{
		}

		/// <summary>Raised for each item added or removed.</summary>
		public event EventHandler<ReplicatedListUpdatedEventArgs> ListUpdated;

		/// <summary>Raised, with a null sender, when a property of an item of the list changes.</summary>
		public event EventHandler<PropertyUpdateEventArgs> OnListItemCachedPropertyUpdate;

		/// <summary>Raised, with a null sender, when a client's call ran on an item of the list.</summary>
		public event EventHandler<ReplicationMethodInvoked> OnListItemMethodInvokedEvent;

		private ReplicationBase Owner { get; set; }

		ReplicationBase IReplicatedList.Owner
		{
			get { return Owner; }
		}

		object IReplicatedList.Identifier
		{
			get { return _identifier; }
		}

		private object _identifier;

		void IReplicatedList.Attach(ReplicationBase owner, object identifier)
		{
			Owner = owner;
			_identifier = identifier;
		}

		public int Count
		{
			get { lock (_items) return _items.Count; }
		}

		public T this[int index]
		{
			get { lock (_items) return _items[index]; }
		}

		public void Lock()
		{
			Monitor.Enter(this);
		}

		public void UnLock()
		{
			Monitor.Exit(this);
		}

		public bool Contains(T item)
		{
			lock (_items) return _items.Contains(item);
		}

		public int IndexOf(T item)
		{
			lock (_items) return _items.IndexOf(item);
		}

		public T[] ToArray()
		{
			lock (_items) return _items.ToArray();
		}

		/// <summary>Enumerates a copy, so the list may change meanwhile.</summary>
		public IEnumerator<T> GetEnumerator()
		{
			return ((IEnumerable<T>)ToArray()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Add(T item)
		{
			Insert(-1, item, null);
		}

		public void Insert(int index, T item)
		{
			Insert(index, item, null);
		}

		public bool Remove(T item)
		{
			return RemoveAt(-1, item, null);
		}

		public void Clear()
		{
			foreach (T item in ToArray())
				Remove(item);
		}

		/// <summary>Inserts at index, or at the end when index is -1.</summary>
		private void Insert(int index, T item, Connection origin)
		{
			List<ReplicationBase> published = new List<ReplicationBase>();
			lock (ReplicationManager.Sync)
			{
				lock (_items)
				{
					if (index < 0)
						index = _items.Count;
					_items.Insert(index, item);
				}

				if (item != null)
					item.AddHolder(this);

				if (Owner != null && Owner.Published)
				{
					ReplicationManager.PublishReferences(item, published);
					ReplicationManager.Send(Wire.ListInsert(this, index, item), origin);
				}
			}

			ReplicationManager.InitializeItems(published);
			OnListUpdated(ReplicatedListUpdateEnum.ItemAdded, item);
		}

		/// <summary>Removes the item at index, or the first occurrence of item when index is -1.</summary>
		private bool RemoveAt(int index, T item, Connection origin)
		{
			lock (ReplicationManager.Sync)
			{
				lock (_items)
				{
					if (index < 0)
						index = _items.IndexOf(item);
					if (index < 0 || index >= _items.Count)
						return false;
					item = _items[index];
					_items.RemoveAt(index);
				}

				if (item != null)
					item.RemoveHolder(this);

				if (Owner != null && Owner.Published)
					ReplicationManager.Send(Wire.ListRemoveAt(this, index), origin);
			}

			OnListUpdated(ReplicatedListUpdateEnum.ItemRemoved, item);
			return true;
		}

		private void OnListUpdated(ReplicatedListUpdateEnum update, T item)
		{
			EventHandler<ReplicatedListUpdatedEventArgs> handler = ListUpdated;
			if (handler != null)
				handler(this, new ReplicatedListUpdatedEventArgs(update, item));
		}

		ReplicationBase[] IReplicatedList.Snapshot()
		{
			return ToArray();
		}

		void IReplicatedList.Load(ReplicationBase[] items)
		{
			lock (_items)
			{
				foreach (ReplicationBase item in items)
				{
					if (item != null)
					{
						_items.Add((T)item);
						item.AddHolder(this);
					}
				}
			}
		}

		void IReplicatedList.InsertReceived(int index, ReplicationBase item, Connection origin)
		{
			Insert(index, (T)item, origin);
		}

		void IReplicatedList.RemoveAtReceived(int index, Connection origin)
		{
			RemoveAt(index, null, origin);
		}

		void IReplicatedList.RemoveItem(ReplicationBase item, Connection origin)
		{
			while (RemoveAt(-1, (T)item, origin))
			{
			}
		}

		void IReplicatedList.RaiseItemPropertyUpdate(PropertyUpdateEventArgs e)
		{
			EventHandler<PropertyUpdateEventArgs> handler = OnListItemCachedPropertyUpdate;
			if (handler != null)
				handler(null, e);
		}

		void IReplicatedList.RaiseItemMethodInvoked(ReplicationMethodInvoked e)
		{
			EventHandler<ReplicationMethodInvoked> handler = OnListItemMethodInvokedEvent;
			if (handler != null)
				handler(null, e);
		}

		/// <summary>Tells which item was added or removed.</summary>
		public class ReplicatedListUpdatedEventArgs : EventArgs
		{
			internal ReplicatedListUpdatedEventArgs(ReplicatedListUpdateEnum listUpdate, T item)
			{
				ListUpdate = listUpdate;
				Item = item;
			}

			public ReplicatedListUpdateEnum ListUpdate { get; private set; }

			public T Item { get; private set; }
		}
	}
}
