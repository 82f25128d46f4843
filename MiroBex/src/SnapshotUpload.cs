/*
 * Keeps one pending snapshot upload in a shared singleton so it can be sent, or sent again, to a
 * room client until success is reported. A null _name means nothing is pending. Upload records the
 * data, a new item id and the current room, then calls TryUploadIfAny, which sends only while the
 * client is still in that room and otherwise drops the snapshot. OnUploadSucceeded matches the
 * reported id, hands back the name and size, and clears the state. Most members lock on the
 * instance.
 */
using Base;
using System;
using Vclient;
using Content = Base.Content;

namespace MiroBex
{
	public class SnapshotUpload
	{
		public static SnapshotUpload Instance = new SnapshotUpload();

		private string _name;
		private byte[] _fileData;
		private byte[] _thumbnailData;
		private int _w;
		private int _h;
		private UInt64 _roomId;
		private Guid _itemId = Guid.Empty;

		#region public
		public bool OKToUpload
		{
			get
			{
				lock (this)
				{
					// SetAboutToUpload sets an empty, non-null name, so this returns false from
					// then until Clear runs.
					return _name == null;
				}
			}
		}
		public void SetAboutToUpload()
		{
			_name = String.Empty;
		}

		public bool IsSnapshotItem(Guid id)
		{
			lock (this)
			{
				return _itemId.Equals(id);
			}
		}

		public void Upload(RoomClient roomClient, string name, byte[] filedata, byte[] thumbnailData, int imgW, int imgH)
		{
			lock (this)
			{
				// Each call gets a fresh id, so a success reported for an earlier snapshot no
				// longer matches.
				_itemId = Guid.NewGuid();
				_name = name;
				_fileData = filedata;
				_thumbnailData = thumbnailData;
				_w = imgW;
				_h = imgH;
				_roomId = roomClient.roomId;
			}

			TryUploadIfAny(roomClient);
		}

		public void TryUploadIfAny(RoomClient roomClient)
		{
			lock (this)
			{
				if (_name == null)
					return;

				if (roomClient.roomId != _roomId)
				{
					// The client has moved to another room, so the snapshot is discarded instead
					// of being sent there; Clear takes the same lock again, which a Monitor lock
					// allows on the same thread.
					Clear();
					return;
				}

				Logger.Log(LogSeverity.info, LogCategory.other, "SnapshotUpload.TryUploadIfAny: upload snap; id[{0}], name[{1}]",
					_itemId, _name);

				roomClient.DataToContent(_itemId, _name, Content.CONTENT_TYPE.binary, _fileData, _thumbnailData, _w, _h);
			}
		}

		public bool OnUploadSucceeded(Guid id, ref string name, ref int w, ref int h)
		{
			bool isSnapshotUploadId;
			lock (this)
			{
				// With nothing pending, the ref arguments are left untouched and false is
				// returned.
				if (_name == null)
					return false;

				isSnapshotUploadId = _itemId.Equals(id);
				if (isSnapshotUploadId)
				{
					name = _name;
					w = _w;
					h = _h;

					Clear();
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public void Clear()
		{
			lock (this)
			{
				_name = null;
				_itemId = Guid.Empty;
				_fileData = _thumbnailData = null;
				_w = _h = 0;
				_roomId = 0;
			}
		}
		#endregion
	}
}
