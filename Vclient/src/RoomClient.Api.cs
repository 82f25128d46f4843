using System;
using System.Collections.Generic;
using Base;
using Base.Content;
using static Base.Util;

namespace Vclient
{
	/// <summary>
	/// The room requests the pages send. A message a room handler here reads is written as that
	/// handler reads it; the layout of the others is given at the sender.
	/// </summary>
	public partial class RoomClient : IMessageReceiver, IDisposable
	{
		public const string IdentifierHPESpeech = "HPESpeech";
		public const string IdentifierHPEVideoAnlaytics = "HPEVideoAnalytics";

		// OP_RECORDING states, as Rcv_OP_RECORDING reads them (1 is recording)
		private const int RECORDING_OFF = 0;
		private const int RECORDING_STARTED = 1;
		private const int RECORDING_PAUSED = 2;

		private const int SUBITEM_DELAY_MS = 100;

		private DBItem m_uploadItem;
		private byte[] m_uploadThumbnail;

		public enum IdentificationSourceType : byte
		{
			IST_VOICE = 0,
			IST_VIDEO = 1
		}

		/// <summary>
		/// An entry of the room's user list (OP_ES_ROOM_ADD_USER).
		/// </summary>
		public class RoomUser : UserRecord
		{
		}

		#region chat and people
		public void SendChat(ChatRecord chatRec)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_CHAT_LINE);
			chatRec.send(msg);
			SendNetworkMessage(msg);
		}

		public void sendRoomExit(Guid logonToken, RoomExitCode exitCode)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_ROOM_EXIT_V2);
			msg.SendGuid(logonToken);
			msg.SendUInt64(roomId);
			msg.SendUInt64(m_userRecord.userId);
			msg.SendByte((byte)exitCode);
			SendNetworkMessage(msg);
		}

		public void SendMicStatus(bool isOn)
		{
			SendMyUserId(isOn ? OpMessage.OP_MIC_ON : OpMessage.OP_MIC_OFF);
		}

		public void SendHandUp()
		{
			SendMyUserId(OpMessage.OP_HAND_UP);
		}

		public void SendHandDown()
		{
			SendMyUserId(OpMessage.OP_HAND_DOWN);
		}

		private void SendMyUserId(ushort opCode)
		{
			ObjectMsg msg = new ObjectMsg(opCode);
			msg.SendUInt64(m_userRecord.userId);
			SendNetworkMessage(msg);
		}

		public void Send_UserNameChanged(ulong userId, string displayName)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_USER_NAME_CHANGED);
			msg.SendUInt64(userId);
			msg.SendString(displayName);
			SendNetworkMessage(msg);
		}

		public void sendSetYesNo(Guid logonToken, YesNoState state)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_YES_NO);
			msg.SendGuid(logonToken);
			msg.SendUInt64(m_userRecord.userId);
			msg.SendUInt16(0);
			msg.SendByte((byte)state);
			SendNetworkMessage(msg);
		}

		public bool HaveRoomPermission(RoomPermissions permission)
		{
			return Util.haveRoomPermission(permissionCount, permissions, permission);
		}
		#endregion

		#region video and annotations
		public void SendNeedKeyFrame(ulong userId, ushort streamId)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_NEED_KEY_FRAME);
			msg.SendUInt64(userId);
			msg.SendUInt16(streamId);
			SendNetworkMessage(msg);
		}

		public void SendVideoAnnotation(Annotation anno, ulong userId, ushort streamId)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_VIDEO_ANNOTATION);
			msg.SendGuid(anno.m_subitemId);
			msg.SendByte((byte)anno.type);
			msg.SendByte(anno.r);
			msg.SendByte(anno.g);
			msg.SendByte(anno.b);
			msg.SendString(anno.txt);
			msg.SendUInt16((ushort)anno.points.Count);
			foreach (MyPoint pt in anno.points)
			{
				msg.SendInt16((short)Math.Round(pt.X));
				msg.SendInt16((short)Math.Round(pt.Y));
			}
			msg.SendUInt64(userId);
			msg.SendUInt16(streamId);
			SendNetworkMessage(msg);
		}

		public void Send_DeleteVideoAnnotation(Guid annoId, ulong userId, ushort streamId)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_VIDEO_ANNOTATION_DEL);
			msg.SendUInt64(userId);
			msg.SendUInt16(streamId);
			msg.SendGuid(annoId);
			SendNetworkMessage(msg);
		}

		public void Send_DeleteAllVideoAnnotations(ulong userId, ushort streamId)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_VIDEO_ANNOTATION_DEL_ALL);
			msg.SendUInt64(userId);
			msg.SendUInt16(streamId);
			SendNetworkMessage(msg);
		}

		public void Send_VideoZOrder(ulong userId, ushort streamId, DBSubItem subItem)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_VIDEO_ZORDER);
			msg.SendUInt64(userId);
			msg.SendUInt16(streamId);
			subItem.send(msg);
			SendNetworkMessage(msg);
		}
		#endregion

		#region content
		private ObjectMsg ContentRequest(ushort sqlRequest)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_CONTENT);
			msg.SendUInt16(sqlRequest);
			return msg;
		}

		/// <summary>
		/// Queued for SUBITEM_DELAY_MS, then sent by the postDelaySubitem flush.
		/// </summary>
		public void Send_AddContentSubitem(DBSubItem subItem)
		{
			lock (delaySubItemList)
			{
				delaySubItemList.Add(subItem);
				if (delaySubitemTimer == null)
				{
					delaySubitemTimer = new System.Timers.Timer(SUBITEM_DELAY_MS);
					delaySubitemTimer.AutoReset = false;
					delaySubitemTimer.Elapsed += (s, e) => PostThreadMessage(new ThreadMessage((int)ThreadOpcodes.postDelaySubitem));
					delaySubitemTimer.Start();
				}
			}
		}

		/// <summary>
		/// OP_CONTENT u16 SQL_modifySubItem, bool store (false: pass it on only), DBSubItem. A
		/// sub-item still waiting to be added is replaced there instead.
		/// </summary>
		public void ModifySubItem(DBSubItem subItem, bool store)
		{
			lock (delaySubItemList)
			{
				int i = delaySubItemList.FindIndex(x => x.subitemID == subItem.subitemID);
				if (i >= 0)
				{
					delaySubItemList[i] = subItem;
					return;
				}
			}
			ObjectMsg msg = ContentRequest(SqlMessage.SQL_modifySubItem);
			msg.SendBool(store);
			subItem.send(msg);
			StreamMessage(m_userRecord.contentStreamId, msg);
		}

		public void Send_DeleteSubItem(Guid subItemId)
		{
			ObjectMsg msg = ContentRequest(SqlMessage.SQL_delSubItem);
			msg.SendGuid(subItemId);
			StreamMessage(m_userRecord.contentStreamId, msg);
		}

		public void Send_DeleteSubItems(Guid itemId, List<Guid> deleteIds, List<Guid> keepIds)
		{
			ObjectMsg msg = ContentRequest(SqlMessage.SQL_delItemSubItems);
			msg.SendGuid(itemId);
			msg.SendInt32(deleteIds.Count);
			deleteIds.ForEach(msg.SendGuid);
			msg.SendInt32(keepIds.Count);
			keepIds.ForEach(msg.SendGuid);
			StreamMessage(m_userRecord.contentStreamId, msg);
		}

		public void SendGetSearchTags(Guid itemId)
		{
			ObjectMsg msg = ContentRequest(SqlMessage.SQL_getSearchTags);
			msg.SendGuid(itemId);
			SendNetworkMessage(msg);
		}

		// OP_CONTENT u16 SQL_modifySearchTags, then the body of SQL_getSearchTags_Result
		public void SendModifySearchTags(Guid itemId, Dictionary<string, string> tags, List<string> keywords)
		{
			ObjectMsg msg = ContentRequest(SqlMessage.SQL_modifySearchTags);
			msg.SendGuid(itemId);
			msg.SendInt32(tags.Count);
			foreach (KeyValuePair<string, string> tag in tags)
			{
				msg.SendString(tag.Key);
				msg.SendString(tag.Value);
			}
			msg.SendInt32(keywords.Count);
			keywords.ForEach(msg.SendString);
			SendNetworkMessage(msg);
		}

		public bool IsUnderContentLimit(long aBytes)
		{
			return cache.contentLimit == 0 || cache.contentSize + aBytes < (long)cache.contentLimit;
		}

		public void onContentLimitError()
		{
			vclientApi.onContentLimitError();
		}

		/// <summary>
		/// Uploads data as a new item of the folder shown, on the content stream, one
		/// uploadChunkSize piece each time the stream has room: OP_CONTENT u16 SQL_addItemAndData,
		/// DBItem, i32 total size, i32 offset, i32 n, n bytes. The thumbnail follows as a sub-item.
		/// The server answers the last piece with OP_CONTENT_OPERATION_RESPONSE (SQL_addItemAndData).
		/// </summary>
		public void DataToContent(Guid itemId, string name, CONTENT_TYPE type, byte[] data, byte[] thumbnail, int width, int height)
		{
			m_uploadItem = new DBItem { itemID = itemId, parentID = contentFolder, dataID = Guid.NewGuid(), type = type, name = name };
			m_uploadThumbnail = thumbnail;
			m_uploadingContentId = itemId;
			uploadBuffer = data;
			uploadBufferPos = 0;
			SendUploadChunk();
		}

		private void SendUploadChunk()
		{
			if (m_uploadingContentId == Guid.Empty || uploadBufferPos >= uploadBuffer.Length || !hasSpace(m_userRecord.contentStreamId))
			{
				return;
			}
			int n = Math.Min(uploadChunkSize, uploadBuffer.Length - uploadBufferPos);
			ObjectMsg msg = ContentRequest(SqlMessage.SQL_addItemAndData);
			m_uploadItem.send(msg);
			msg.SendInt32(uploadBuffer.Length);
			msg.SendInt32(uploadBufferPos);
			msg.SendInt32(n);
			msg.SendBytes(uploadBuffer, uploadBufferPos, n);
			uploadBufferPos += n;
			StreamMessage(m_userRecord.contentStreamId, msg);
			if (uploadBufferPos == uploadBuffer.Length && m_uploadThumbnail != null)
			{
				AddSubItem(new DBSubItem(Guid.NewGuid(), m_uploadingContentId, roomId, CONTENT_TYPE.IMAGE, m_uploadThumbnail, m_uploadThumbnail.Length), m_userRecord.contentStreamId);
			}
			vclientApi.OnContentUploadStatusChanged(m_uploadingContentId, ContentUploadState.Uploading, uploadBufferPos, uploadBuffer.Length);
		}

		private void EndUpload(bool succeeded)
		{
			Guid itemId = m_uploadingContentId;
			m_uploadingContentId = Guid.Empty;
			vclientApi.OnContentUploadStatusChanged(itemId, succeeded ? ContentUploadState.Finished : ContentUploadState.Failed, uploadBufferPos, uploadBuffer.Length);
			uploadBuffer = null;
			m_uploadThumbnail = null;
		}
		#endregion

		#region recording
		// OP_RECORDING as Rcv_OP_RECORDING reads it: i32 state, u64 userId, string title; a start
		// adds string description
		public void sendStartRecording(string title, string description)
		{
			ObjectMsg msg = RecordingMessage(RECORDING_STARTED, title);
			msg.SendString(description);
			SendNetworkMessage(msg);
		}

		public void sendPauseRecording(string title)
		{
			SendNetworkMessage(RecordingMessage(RECORDING_PAUSED, title));
		}

		public void sendStopRecording(string title)
		{
			SendNetworkMessage(RecordingMessage(RECORDING_OFF, title));
		}

		private ObjectMsg RecordingMessage(int state, string title)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_RECORDING);
			msg.SendInt32(state);
			msg.SendUInt64(m_userRecord.userId);
			msg.SendString(title);
			return msg;
		}

		// u64 userId (who stops the recording)
		public void SendForceStopRecording()
		{
			SendMyUserId(OpMessage.OP_RECORDING_FORCE_STOP);
		}

		// OP_GET_RECORDING_URL: u64 roomId, u64 userId, Guid itemId, Guid recordingId, byte link
		// type, i32 customId. The page's own timer posts the time-out (ThreadOpcodes.timeoutGetRecordingURLDisplay).
		public void SendHostedVideoUrlRequest(Guid itemId, Guid recordingId, byte linkType, int customId)
		{
			ObjectMsg msg = RoomAndUser(OpMessage.OP_GET_RECORDING_URL);
			msg.SendGuid(itemId);
			msg.SendGuid(recordingId);
			msg.SendByte(linkType);
			msg.SendInt32(customId);
			SendNetworkMessage(msg);
		}
		#endregion

		#region surveys, timers and profiles
		// Guid cid, u64 serverId, u16 port, Guid surveyId: how every survey message starts
		private ObjectMsg SurveyMessage(ushort opCode, Guid itemId)
		{
			ObjectMsg msg = new ObjectMsg(opCode);
			msg.SendGuid(itemId);
			msg.SendUInt64(0);
			msg.SendUInt16(0);
			msg.SendGuid(itemId);
			return msg;
		}

		public void sendSurveyData(Guid itemId, string name, DisplayArea area, int size, byte[] data)
		{
			ObjectMsg msg = SurveyMessage(OpMessage.OP_SURVEY_DATA, itemId);
			msg.SendString(name);
			msg.SendByte((byte)area);
			msg.SendInt32(size);
			msg.SendBytes(data, size);
			SendNetworkMessage(msg);
		}

		public void sendSurveyStart(Guid itemId)
		{
			SendNetworkMessage(SurveyMessage(OpMessage.OP_SURVEY_START, itemId));
		}

		public void sendSurveyShare(Guid itemId, bool share)
		{
			ObjectMsg msg = SurveyMessage(OpMessage.OP_SURVEY_SHARE, itemId);
			msg.SendBool(share);
			SendNetworkMessage(msg);
		}

		public void sendTimerStart(Guid itemId, string name, string currentTime, uint maxElapsedSeconds, bool countUp, DisplayArea area)
		{
			SendTimer(OpMessage.OP_TIMER_START, itemId, name, currentTime, maxElapsedSeconds, countUp, area);
		}

		public void sendTimerData(Guid itemId, string name, string currentTime, uint maxElapsedSeconds, bool countUp, DisplayArea area)
		{
			SendTimer(OpMessage.OP_TIMER_DATA, itemId, name, currentTime, maxElapsedSeconds, countUp, area);
		}

		private void SendTimer(ushort opCode, Guid itemId, string name, string currentTime, uint maxElapsedSeconds, bool countUp, DisplayArea area)
		{
			ObjectMsg msg = new ObjectMsg(opCode);
			msg.SendGuid(itemId);
			msg.SendByte((byte)area);
			msg.SendString(name);
			msg.SendString(currentTime);
			msg.SendUInt32(maxElapsedSeconds);
			msg.SendBool(countUp);
			SendNetworkMessage(msg);
		}

		public void sendOpenProfileItem(Guid itemId, string name, int size, byte[] data)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_OPEN_PROFILE_ITEM);
			msg.SendGuid(itemId);
			msg.SendString(name);
			msg.SendInt32(size);
			msg.SendBytes(data, size);
			SendNetworkMessage(msg);
		}

		public void SendCloseProfile(Guid itemId)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_CLOSE_PROFILE_ITEM);
			msg.SendGuid(itemId);
			SendNetworkMessage(msg);
		}
		#endregion

		#region remote control
		private ObjectMsg AvrcMessage(ushort opCode, ulong to)
		{
			ObjectMsg msg = new ObjectMsg(opCode);
			msg.SendUInt64(m_userRecord.userId);
			msg.SendUInt64(to);
			msg.SendUInt64(roomId);
			return msg;
		}

		private void SendAvrcBool(ushort opCode, ulong to, bool value)
		{
			ObjectMsg msg = AvrcMessage(opCode, to);
			msg.SendBool(value);
			SendNetworkMessage(msg);
		}

		public void Send_AVRC_EnableCamera(ulong to, bool enable)
		{
			SendAvrcBool(OpMessage.OP_AVRC_ENABLE_CAMERA, to, enable);
		}

		public void Send_AVRC_EnableLight(ulong to, bool enable)
		{
			SendAvrcBool(OpMessage.OP_AVRC_ENABLE_LIGHT, to, enable);
		}

		public void Send_AVRC_EnableMic(ulong to, bool enable)
		{
			SendAvrcBool(OpMessage.OP_AVRC_ENABLE_MICROPHONE, to, enable);
		}

		public void Send_AVRC_EnableSpeaker(ulong to, bool enable)
		{
			SendAvrcBool(OpMessage.OP_AVRC_ENABLE_SPEAKER, to, enable);
		}

		public void Send_AVRC_RequestControlResponse(ulong to, bool accepted)
		{
			SendAvrcBool(OpMessage.OP_AVRC_CONTROL_REQUEST_RESPONSE, to, accepted);
		}

		public void Send_AVRC_CameraZoom(ulong to, int level)
		{
			ObjectMsg msg = AvrcMessage(OpMessage.OP_AVRC_SET_CAMERA_ZOOM, to);
			msg.SendInt32(level);
			SendNetworkMessage(msg);
		}

		// in the order Rcv_OP_AVRC_GET_SETTINGS_RESPONSE reads: zoom, max zoom, width, height
		public void Send_AVRC_GetSettingsResponse(ulong to, string deviceName, bool micEnabled, bool speakerEnabled,
			bool cameraEnabled, bool lightEnabled, int micVolume, int speakerVolume, int cameraZoom, int cameraWidth,
			int cameraHeight, int maxZoom, List<MySize> resolutions)
		{
			ObjectMsg msg = AvrcMessage(OpMessage.OP_AVRC_GET_SETTINGS_RESPONSE, to);
			msg.SendString(deviceName);
			msg.SendBool(micEnabled);
			msg.SendBool(speakerEnabled);
			msg.SendBool(cameraEnabled);
			msg.SendBool(lightEnabled);
			msg.SendInt32(micVolume);
			msg.SendInt32(speakerVolume);
			msg.SendInt32(cameraZoom);
			msg.SendInt32(maxZoom);
			msg.SendInt32(cameraWidth);
			msg.SendInt32(cameraHeight);
			msg.SendInt32(resolutions.Count);
			foreach (MySize size in resolutions)
			{
				msg.SendInt32(size.width);
				msg.SendInt32(size.height);
			}
			SendNetworkMessage(msg);
		}

		public void onAVRC_slot_acceptControl()
		{
			m_AVRC_ControllerId = m_AVRC_pendingControllerId;
			m_AVRC_pendingControllerId = 0;
			Send_AVRC_RequestControlResponse(m_AVRC_ControllerId, true);
		}

		public void onAVRC_slot_declineControl()
		{
			Send_AVRC_RequestControlResponse(m_AVRC_pendingControllerId, false);
			m_AVRC_pendingControllerId = 0;
		}
		#endregion

		#region voip, invites, identification
		// u64 from, u64 to (0: the other user)
		public void SendVoipConfRequest()
		{
			SendVoip(OpMessage.OP_VOIP_CONF_REQUEST, 0);
		}

		public void SendVoipConfCancel()
		{
			SendVoip(OpMessage.OP_VOIP_CONF_CANCEL, 0);
		}

		public void SendVoipConfResponse(ulong to, bool accepted)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_VOIP_CONF_RESPONSE);
			msg.SendUInt64(m_userRecord.userId);
			msg.SendUInt64(to);
			msg.SendBool(accepted);
			SendNetworkMessage(msg);
		}

		private void SendVoip(ushort opCode, ulong to)
		{
			ObjectMsg msg = new ObjectMsg(opCode);
			msg.SendUInt64(m_userRecord.userId);
			msg.SendUInt64(to);
			SendNetworkMessage(msg);
		}

		private ObjectMsg RoomAndUser(ushort opCode)
		{
			ObjectMsg msg = new ObjectMsg(opCode);
			msg.SendUInt64(roomId);
			msg.SendUInt64(m_userRecord.userId);
			return msg;
		}

		public void SendGetContacts()
		{
			SendNetworkMessage(RoomAndUser(OpMessage.OP_GET_CONTACTS));
		}

		// then u64 inviteeUserId (0: by e-mail only), string email, string phone, string roleId
		public void SendGetInviteRolesAndOptions(ulong inviteeUserId, string email, string phone, string roleId)
		{
			SendNetworkMessage(Invitee(OpMessage.OP_GET_INVITE_ROLES_AND_OPTIONS, inviteeUserId, email, phone, roleId));
		}

		public void SendEmailInvite(ulong inviteeUserId, string email, string phone, string roleId, string roomKey)
		{
			ObjectMsg msg = Invitee(OpMessage.OP_SEND_EMAIL_INVITE_TO_ROOM, inviteeUserId, email, phone, roleId);
			msg.SendString(roomKey);
			SendNetworkMessage(msg);
		}

		private ObjectMsg Invitee(ushort opCode, ulong inviteeUserId, string email, string phone, string roleId)
		{
			ObjectMsg msg = RoomAndUser(opCode);
			msg.SendUInt64(inviteeUserId);
			msg.SendString(email);
			msg.SendString(phone);
			msg.SendString(roleId);
			return msg;
		}

		public void SendGetIdentifiableKeyWords()
		{
			SendNetworkMessage(RoomAndUser(OpMessage.OP_GET_IDENTIFIABLE_KEY_WORDS));
		}

		// then string identifier, byte source, string itemId, i32 confidence (0-100)
		public void SendItemIdentified(string identifier, IdentificationSourceType source, string itemId, int confidence)
		{
			ObjectMsg msg = RoomAndUser(OpMessage.OP_ITEM_IDENTIFIED);
			msg.SendString(identifier);
			msg.SendByte((byte)source);
			msg.SendString(itemId);
			msg.SendInt32(confidence);
			SendNetworkMessage(msg);
		}

		public void SendStartAnalytics()
		{
			SendNetworkMessage(RoomAndUser(OpMessage.OP_ANALYTICS_START));
		}

		public void SendStopAnalytics()
		{
			SendNetworkMessage(RoomAndUser(OpMessage.OP_ANALYTICS_STOP));
		}
		#endregion

		/// <summary>
		/// Invites the other user of a two-user room to a peer link (OP_P2P_INVITE_V2).
		/// </summary>
		public void TurnOnP2Pmode()
		{
			UserRecord buddy = users.Find(x => x.userId != m_userRecord.userId);
			if (m_p2pMode || m_p2p == null || users.Count != 2 || buddy == null || string.IsNullOrEmpty(m_myRemoteIpAddress))
			{
				return;
			}
			m_p2pMode = true;
			m_p2p.Begin(m_myRemoteIpAddress, encryptionKey, buddy.userId);
		}

		#region manager replies the page hands on
		// u64 userId, u16 seq, u64 roomId, byte key type, u16 n, n x {byte key type, byte role,
		// string key, string description, u64 expires} (as ManagerClient reads it)
		public void Rcv_From_Mgr_OP_GET_ROOM_KEYS_RESPONSE_V2(ObjectMsg msg)
		{
			msg.ReadUInt64();
			msg.ReadUInt16();
			ulong rid = msg.ReadUInt64();
			RoomKeyType keyType = (RoomKeyType)msg.ReadByte();
			int count = msg.ReadUInt16();
			string key = "";
			for (int i = 0; i < count; i++)
			{
				RoomKeyType type = (RoomKeyType)msg.ReadByte();
				msg.ReadByte();
				string k = msg.ReadString();
				msg.ReadString();
				msg.ReadUInt64();
				if (type == keyType)
				{
					key = k;
				}
			}
			if (key.Length > 0)
			{
				vclientApi.OnQuickKey(rid, key, keyType);
			}
		}

		// u64 userId, u16 seq, byte provider, byte key type, string key, i64 expiry (UTC file time)
		public void Rcv_From_Mgr_OP_GET_SPEECH_KEY_RESP(ObjectMsg msg)
		{
			msg.ReadUInt64();
			msg.ReadUInt16();
			speechProvider = (SpeechRequestProvider)msg.ReadByte();
			speechKeyType = (SpeechKeyType)msg.ReadByte();
			textTranslationToken = msg.ReadString();
			translationTokenExpiration = DateTime.FromFileTimeUtc(msg.ReadInt64());
		}

		// u64 userId, u16 seq, then the chat line translated (ChatRecord)
		public void Rcv_From_Mgr_OP_DO_TEXT_TRANS_RESP(ObjectMsg msg)
		{
			msg.ReadUInt64();
			msg.ReadUInt16();
			ChatRecord chatRec = new ChatRecord();
			chatRec.recv(msg);
			OnChatLine(chatRec, true);
		}
		#endregion
	}
}
