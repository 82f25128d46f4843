using System;
using System.Collections.Generic;
using Base.Content;

namespace Vclient
{
	/// <summary>
	/// The room's content as far as it has been fetched: the item tree in arrival order, the
	/// sub-items and the data blocks. Data of a kind that never changes (DBData.ImmutableObject)
	/// is also kept past DeleteAll, so a reconnect does not fetch it again. contentSize and
	/// contentLimit are the room's bytes in use and its limit (0 is no limit).
	/// </summary>
	public class ContentCache
	{
		private List<DBItem> m_items = new List<DBItem>();
		private List<DBSubItem> m_subItems = new List<DBSubItem>();
		private Dictionary<Guid, DBData> m_data = new Dictionary<Guid, DBData>();
		private Dictionary<Guid, DBData> m_immutableData = new Dictionary<Guid, DBData>();
		private Dictionary<Guid, int> m_subItemSizes = new Dictionary<Guid, int>();
		public ulong contentLimit;
		public long contentSize;
		public bool treeReceived;

		public void AddItem(DBItem item)
		{
			ModifyItem(item);
		}

		public void ModifyItem(DBItem item)
		{
			int i = m_items.FindIndex(x => x.itemID == item.itemID);
			if (i < 0)
			{
				m_items.Add(item);
			}
			else
			{
				m_items[i] = item;
			}
		}

		public DBItem GetItem(Guid itemId)
		{
			return m_items.Find(x => x.itemID == itemId);
		}

		public List<DBItem> GetRoomTree()
		{
			return new List<DBItem>(m_items);
		}

		public void DelItem(Guid itemId)
		{
			m_items.RemoveAll(x => x.itemID == itemId);
			m_subItems.RemoveAll(x => x.itemID == itemId);
			m_subItemSizes.Remove(itemId);
		}

		public void AddSubItem(DBSubItem subItem)
		{
			ModifySubitem(subItem);
		}

		public void ModifySubitem(DBSubItem subItem)
		{
			int i = m_subItems.FindIndex(x => x.subitemID == subItem.subitemID);
			if (i < 0)
			{
				m_subItems.Add(subItem);
			}
			else
			{
				m_subItems[i] = subItem;
			}
		}

		public List<DBSubItem> GetSubItems(Guid itemId)
		{
			return m_subItems.FindAll(x => x.itemID == itemId);
		}

		public void DelSubitem(Guid subItemId)
		{
			m_subItems.RemoveAll(x => x.subitemID == subItemId);
		}

		/// <summary>
		/// Keeps the room's size in step when an item's sub-items, fetched before, come again
		/// with another total.
		/// </summary>
		public void UpdateSubitemSize(DBItem item, int totalSize)
		{
			int oldSize;
			if (m_subItemSizes.TryGetValue(item.itemID, out oldSize))
			{
				contentSize += totalSize - oldSize;
			}
			m_subItemSizes[item.itemID] = totalSize;
		}

		public void AddData(DBData data)
		{
			m_data[data.dataID] = data;
			if (DBData.ImmutableObject(data.type))
			{
				m_immutableData[data.dataID] = data;
			}
		}

		public void ModifyData(DBData data)
		{
			AddData(data);
		}

		public DBData GetData(Guid dataId, CONTENT_TYPE type, bool immutable)
		{
			DBData data;
			if (m_data.TryGetValue(dataId, out data) || (immutable && m_immutableData.TryGetValue(dataId, out data)))
			{
				m_data[dataId] = data;
				return data;
			}
			return null;
		}

		public void DelData(Guid dataId)
		{
			m_data.Remove(dataId);
			m_immutableData.Remove(dataId);
		}

		public void DeleteAll()
		{
			m_items.Clear();
			m_subItems.Clear();
			m_data.Clear();
			m_subItemSizes.Clear();
			treeReceived = false;
		}

		public void setContentLimit(ulong limit)
		{
			contentLimit = limit;
		}

		public void setContentSize(long size)
		{
			contentSize = size;
		}
	}
}
