using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Timers;
using Base;
using Base.Content;
using Newtonsoft.Json;

namespace Vclient
{
	/// <summary>
	/// The rest of the room dispatch and the helpers the other parts call. Where no other part
	/// writes a message, its layout is given at its handler.
	/// </summary>
	public partial class RoomClient : IMessageReceiver, IDisposable
	{
		private const int MAX_SURVEY_ANS = 10;

		public List<ContentViewModel> contentModel;
		public ObservableCollection<ChatViewModel> chatModel;
		public List<TaskViewModel> taskViewModel;

		/// <summary>
		/// An item speech can name, from OP_GET_IDENTIFIABLE_KEY_WORDS_RESP (JSON list).
		/// </summary>
		public class IdentifiableItem
		{
			public string ItemId { get; set; }
			public string ItemFullName { get; set; }
			public List<string> KeywordPhrases { get; set; } = new List<string>();
		}

		public void Rcv_OP_AUDIO(ObjectMsg msg)
		{
			vclientApi.OnAudio(msg);
		}

		// u64 userId, u16 streamId: a viewer asks userId for a key frame of that stream
		void Rcv_OP_NEED_KEY_FRAME(ObjectMsg msg)
		{
			ulong userId = msg.ReadUInt64();
			msg.ReadUInt16();
			if (userId == m_userRecord.userId)
			{
				vclientApi.OnNeedKeyFrame();
			}
		}

		void Rcv_OP_OPEN_PROFILE_ITEM(ObjectMsg msg)
		{
			Guid itemId = msg.ReadGuid();
			string name = msg.ReadString();
			int size = msg.ReadInt32();
			vclientApi.OnOpenProfileItem(itemId, name, size, msg.ReadBytes(size));
		}

		void Rcv_OP_MODIFY_PROFILE_ITEM(ObjectMsg msg)
		{
			Guid itemId = msg.ReadGuid();
			string name = msg.ReadString();
			int size = msg.ReadInt32();
			vclientApi.OnModifyProfileItem(itemId, name, size, msg.ReadBytes(size));
		}

		void Rcv_OP_CLOSE_PROFILE_ITEM(ObjectMsg msg)
		{
			vclientApi.OnCloseProfileItem(msg.ReadGuid());
		}

		void Rcv_OP_CONTENT_OPERATION_RESPONSE(ObjectMsg msg)
		{
			ushort requestCode = msg.ReadUInt16();
			ushort errorCode = msg.ReadUInt16();
			string errorMsg = msg.ReadString();
			if (requestCode == SqlMessage.SQL_addItemAndData && m_uploadingContentId != Guid.Empty)
			{
				EndUpload(errorCode == (ushort)Messages.ResultCode.Ok);
			}
			if (errorCode != (ushort)Messages.ResultCode.Ok)
			{
				vclientApi.OnContentOperationError(requestCode, errorCode, errorMsg);
			}
		}

		void Rcv_OP_DISPLAY_MENU_FOR_IDENTIFIED_ITEM(ObjectMsg msg)
		{
			string title = msg.ReadString();
			List<IdentifiedItemMenuItem> items = JsonConvert.DeserializeObject<List<IdentifiedItemMenuItem>>(msg.ReadString());
			vclientApi.OnDisplayMenuForIdentifiedItem(title, items ?? new List<IdentifiedItemMenuItem>());
		}

		void Rcv_OP_GET_CONTACTS_RESP(ObjectMsg msg)
		{
			vclientApi.OnInviteContacts(JsonConvert.DeserializeObject<InviteContactsGroup>(msg.ReadString()));
		}

		void Rcv_OP_GET_INVITE_ROLES_AND_OPTIONS_RESP(ObjectMsg msg)
		{
			vclientApi.OnInviteRolesAndOptions(JsonConvert.DeserializeObject<InviteeRolesOptions>(msg.ReadString()));
		}

		void Rcv_OP_GET_IDENTIFIABLE_KEY_WORDS_RESP(ObjectMsg msg)
		{
			identifiableKeywords = JsonConvert.DeserializeObject<List<IdentifiableItem>>(msg.ReadString());
		}

		// read by the page's hosted video view
		void Rcv_OP_GET_RECORDING_URL_RESP(ObjectMsg msg)
		{
			vclientApi.OnGetRecordingURL(msg);
		}

		// u64 recording owner, i32 status (0 offline)
		void Rcv_OP_REC_SVR_STATUS(ObjectMsg msg)
		{
			ulong recOwner = msg.ReadUInt64();
			vclientApi.OnRecordingServerStatus(recOwner, msg.ReadInt32());
		}

		void Rcv_OP_MIC_ON(ObjectMsg msg)
		{
			m_logger.DLog("Room: mic on for user {0}", msg.ReadUInt64());
		}

		void Rcv_OP_MIC_OFF(ObjectMsg msg)
		{
			m_logger.DLog("Room: mic off for user {0}", msg.ReadUInt64());
		}

		void Rcv_OP_NOTIFY_ROOM_RENAME(ObjectMsg msg)
		{
			ulong rid = msg.ReadUInt64();
			string name = msg.ReadString();
			if (rid == roomId)
			{
				defaultRoomName = name;
				vclientApi.OnRoomRename(name);
			}
		}

		void Rcv_OP_SUPPORT_AGENT_CLIENT_REQUEST(ObjectMsg msg)
		{
			string logonToken = msg.ReadString();
			ulong rid = msg.ReadUInt64();
			string agentInstanceId = msg.ReadString();
			string agentName = msg.ReadString();
			ushort requestType = msg.ReadUInt16();
			string title = msg.ReadString();
			vclientApi.OnSupportAgentClientRequest(logonToken, rid, agentInstanceId, agentName, requestType, title, msg.ReadString());
		}

		void Rcv_OP_VIDEO_ANALYSIS_DATA(ObjectMsg msg)
		{
			ulong userId = msg.ReadUInt64();
			ushort streamId = msg.ReadUInt16();
			int count = msg.ReadUInt16();
			List<Annotation> list = new List<Annotation>();
			for (int i = 0; i < count; i++)
			{
				Annotation anno = new Annotation();
				anno.recv(msg);
				list.Add(anno);
			}
			vclientApi.OnVideoAnalysisData(userId, streamId, list);
		}

		// request and cancel: u64 from, u64 to (0 is everyone else); response adds bool accepted
		void rcv_OP_VOIP_CONF_REQUEST(ObjectMsg msg)
		{
			ulong from = msg.ReadUInt64();
			if (ForMe(from, msg.ReadUInt64()))
			{
				vclientApi.OnVoipAudioRequest(from);
			}
		}

		void Rcv_OP_VOIP_CONF_RESPONSE(ObjectMsg msg)
		{
			ulong from = msg.ReadUInt64();
			ulong to = msg.ReadUInt64();
			bool accepted = msg.ReadBool();
			if (ForMe(from, to))
			{
				vclientApi.OnVoipAudioResponse(from, accepted);
			}
		}

		void rcv_OP_VOIP_CONF_CANCEL(ObjectMsg msg)
		{
			ulong from = msg.ReadUInt64();
			if (ForMe(from, msg.ReadUInt64()))
			{
				vclientApi.OnVoipAudioCancel(from);
			}
		}

		private bool ForMe(ulong from, ulong to)
		{
			return from != m_userRecord.userId && (to == 0 || to == m_userRecord.userId);
		}

		#region p2p
		// string: our address as the room server sees it; the page may then turn P2P on
		void Rcv_OP_P2P_TRY(ObjectMsg msg)
		{
			m_myRemoteIpAddress = msg.ReadString();
			vclientApi.OnRequestP2P();
		}

		// as P2P.Begin writes it: u64 from, u64 to, byte, IP internal, u16, u16, IP external,
		// u16, u16, u16 listen port, byte platform, string version
		void Rcv_OP_P2P_INVITE_V2(ObjectMsg msg)
		{
			ulong from = msg.ReadUInt64();
			ulong to = msg.ReadUInt64();
			msg.ReadByte();
			IPAddress ip = msg.ReadIPAddress();
			msg.ReadUInt16();
			msg.ReadUInt16();
			msg.ReadIPAddress();
			msg.ReadUInt16();
			msg.ReadUInt16();
			ushort port = msg.ReadUInt16();
			if (to == m_userRecord.userId && m_p2p != null)
			{
				m_p2pMode = true;
				m_p2p.Invited(ip, port, encryptionKey, from);
			}
		}

		// as P2P.Invited writes it: u64 inviter, u64 accepter, byte, IP, u16, u16, IP, u16, u16,
		// u16 listen port; the inviter connects to the accepter as well
		void Rcv_OP_P2P_ACCEPT(ObjectMsg msg)
		{
			ulong inviter = msg.ReadUInt64();
			msg.ReadUInt64();
			msg.ReadByte();
			IPAddress ip = msg.ReadIPAddress();
			msg.ReadUInt16();
			msg.ReadUInt16();
			msg.ReadIPAddress();
			msg.ReadUInt16();
			msg.ReadUInt16();
			ushort port = msg.ReadUInt16();
			if (inviter == m_userRecord.userId && m_p2pMode && m_p2p != null)
			{
				m_p2p.ConnectAsClient(ip, port);
			}
		}

		// reject and cancel: u64 from, u64 to
		void Rcv_OP_P2P_REJECT(ObjectMsg msg)
		{
			TurnOffP2Pmode();
		}

		void Rcv_OP_P2P_CANCEL(ObjectMsg msg)
		{
			TurnOffP2Pmode();
		}

		void Rcv_OP_P2P_METRICS(ObjectMsg msg)
		{
			m_logger.DLog("Room: P2P metrics, {0} bytes", msg.RemainingMessageSize);
		}

		public void TurnOffP2Pmode()
		{
			if (m_p2pMode)
			{
				m_p2pMode = false;
				m_p2p?.End();
				vclientApi.OnP2Pstatus(false);
			}
		}
		#endregion p2p

		void Recv_SQL_getSearchTags_Result(ObjectMsg msg)
		{
			Guid itemId = msg.ReadGuid();
			Dictionary<string, string> tags = new Dictionary<string, string>();
			int count = msg.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string tag = msg.ReadString();
				tags[tag] = msg.ReadString();
			}
			List<string> keywords = new List<string>();
			count = msg.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				keywords.Add(msg.ReadString());
			}
			vclientApi.OnSearchTagsResult(itemId, tags, keywords);
		}

		void Recv_SQL_modifySearchTags_Notify(ObjectMsg msg)
		{
			vclientApi.OnModifySearchTagsNotify(msg.ReadGuid());
		}

		/// <summary>
		/// Asks the server to add a sub-item: OP_CONTENT, u16 SQL_addSubItem, DBSubItem, sent on
		/// the given stream; the server answers with SQL_addSubItem_Result.
		/// </summary>
		void AddSubItem(DBSubItem subItem, ushort streamId)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_CONTENT);
			msg.SendUInt16(SqlMessage.SQL_addSubItem);
			subItem.send(msg);
			StreamMessage(streamId, msg);
		}

		void OnChatLine(ChatRecord chatRec, bool live)
		{
			string time = DateTime.FromFileTime(chatRec.fileTime).ToShortTimeString();
			chatModel.Add(new ChatViewModel
			{
				Name = chatRec.displayName,
				Chat = chatRec.text,
				Time = time,
				BackgroundColorHex = chatRec.userId == m_userRecord.userId ? "#87CEFA" : "#FFFFFF"
			});
			// lines of the history (OP_CHAT_BULK) are only listed
			if (live)
			{
				vclientApi.OnChatLine(chatRec.displayName, time, chatRec.text);
			}
		}

		// a timer or survey was removed: its area shows nothing
		public void OnCloseCID(Guid cid)
		{
			if (centerContentID == cid)
			{
				centerContentID = Guid.Empty;
				m_centerContentType = CONTENT_TYPE.EMPTY;
			}
			if (leftContentID == cid)
			{
				leftContentID = Guid.Empty;
				m_leftContentType = CONTENT_TYPE.EMPTY;
			}
		}

		// no OP_ENTER_ROOM reply within the manager's time-out
		void OnRmConnectTimeout(object source, ElapsedEventArgs e)
		{
			m_logger.DLog("Room connect timed out after {0} seconds", m_rmConnectTimeoutSeconds);
			vclientApi.OnRoomConnectionError(m_rmConnectTimeoutErrorMsg);
		}

		/// <summary>
		/// Reports the probes of this connect once all are decided: OP_ROOM_CONX_STATS u64 roomId,
		/// u64 userId, u16 n, n x {string dns, u16 port, byte proxy, byte result,
		/// u16 connect ms, u16 ping ms}.
		/// </summary>
		void SendRoomConnectionStats()
		{
			if (m_connectionAttempts.Count == 0)
			{
				return;
			}
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_ROOM_CONX_STATS);
			msg.SendUInt64(roomId);
			msg.SendUInt64(m_userRecord.userId);
			msg.SendUInt16((ushort)m_connectionAttempts.Count);
			foreach (ConnectionAttempt ca in m_connectionAttempts)
			{
				msg.SendString(ca.dns);
				msg.SendUInt16(ca.port);
				msg.SendByte(ca.proxy);
				msg.SendByte((byte)ca.result);
				msg.SendUInt16(ca.connection_time_ms);
				msg.SendUInt16(ca.ping_time_ms);
			}
			m_connectionAttempts.Clear();
			SendNetworkMessage(msg);
		}

		// as rcv_OP_SURVEY_STOP reads it: Guid cid, u64 serverId, u16 port, Guid surveyId, bool remove
		public void SendSurveyStop(Guid itemId, bool remove = false)
		{
			ObjectMsg msg = SurveyMessage(OpMessage.OP_SURVEY_STOP, itemId);
			msg.SendBool(remove);
			SendNetworkMessage(msg);
		}

		public void SendTimerStop(Guid itemId, bool remove = false)
		{
			ObjectMsg msg = new ObjectMsg(OpMessage.OP_TIMER_STOP);
			msg.SendGuid(itemId);
			msg.SendBool(remove);
			SendNetworkMessage(msg);
		}

		/// <summary>
		/// A stream has room again: a content upload sends its next piece.
		/// </summary>
		public void readyForMore(ushort aStreamId)
		{
			if (aStreamId == m_userRecord.contentStreamId)
			{
				SendUploadChunk();
			}
		}
	}
}
