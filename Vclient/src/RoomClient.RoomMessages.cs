/*
 * Decodes inbound room-server messages and builds a few outbound ones, reading each field from the
 * ObjectMsg cursor in the fixed order the sender wrote it. Each handler then updates local state,
 * such as the sorted user list, the content cache, the pending-query and freshness sets, the
 * selection and display IDs, or the recording flag, and passes the result to a vclientApi
 * callback. Rcv_OP_CONTENT reads a sub-opcode and routes content results to the recv_SQL_*
 * handlers, which keep the cache and selection fields in step and then call DisplayItem or
 * OnContentModelChanged. User arrival and departure go through UserEnteredRoom and UserLeftRoom,
 * which re-sort users by display name and switch P2P mode off whenever the room does not hold
 * exactly two users. Fields a handler does not pass on are still read, because skipping any read
 * would shift every later field.
 */
using System;      
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Content;

//  Protocol support for STREAM_DATA_TYPE.TEXT_NOTES             defect: 4919
//  Protocol support for STREAM_DATA_TYPE.SYNC_TASK              defect: 4931

namespace Vclient
{
    public partial class RoomClient : IMessageReceiver, IDisposable
    {
        /// <summary>
        /// Reads a 16-bit sub-opcode that follows the main opcode and routes the remaining payload
        /// to the matching content handler. A sub-opcode with no case is ignored and its payload is
        /// left unread.
        /// </summary>
        void Rcv_OP_CONTENT(ObjectMsg msg)
		{
			ushort cmd = msg.ReadUInt16();					// reads Sub Opcode

			switch (cmd)
			{
				case (ushort)Opcodes.SQL_getRoomTree_Result:
					recv_SQL_getRoomTree_Result(msg);
					break;

				case (ushort)Opcodes.SQL_getItem_Result:
					recv_SQL_getItem_Result(msg);
					break;

				case (ushort)Opcodes.SQL_getSubItems_Result:
					recv_SQL_getSubItems_Result(msg);
					break;

				case (ushort)Opcodes.SQL_getThumbNail_Result:
					recv_SQL_getThumbNail_Result(msg);
					break;

				case (ushort)Opcodes.SQL_getData_Result:
					recv_SQL_getData_Result(msg);
					break;

                case (ushort)Opcodes.SQL_addItem_Result:
                    recv_SQL_addItem_Result(msg);
                    break;

                case (ushort)Opcodes.SQL_addSubItem_Result:
                    recv_SQL_addSubItem_Result(msg);
                    break;

                case (ushort)Opcodes.SQL_delItem_Result:
                    recv_SQL_delItem_Result(msg);
                    break;

                case (ushort)Opcodes.SQL_delSubItem_Result:
                    recv_SQL_delSubItem_Result(msg);
                    break;

                case (ushort)Opcodes.SQL_delItemSubItems_Result:
                    recv_SQL_delItemSubItems_Result(msg);
                    break;

                case (ushort)Opcodes.SQL_modifyItemList:
                    recv_SQL_modifyItemList(msg);
                    break;

                case (ushort)Opcodes.SQL_modifyItem_Result:
                    recv_SQL_modifyItem_Result(msg);
                    break;

                case (ushort)Opcodes.SQL_modifySubItem_Result:
                    recv_SQL_modifySubItem_Result(msg);
                    break;

                // The modifyItemSubItem result is decoded by the same handler as modifySubItem, so
                // both payloads are read as one DBSubItem.
                case (ushort)Opcodes.SQL_modifyItemSubItem_Result:
                    recv_SQL_modifySubItem_Result(msg);
                    break;

                case (ushort)Opcodes.SQL_modifyData_Result:
                    recv_SQL_modifyData_Result(msg);
                    break;

                case (ushort)Opcodes.SQL_delAllContent:
                    // The delete-all notice reads nothing from the message. The handler only
                    // resets the cache and the selection state.
                    recv_SQL_delAllContent();
                    break;
                case (ushort)Opcodes.SQL_getSearchTags_Result:
                    Recv_SQL_getSearchTags_Result(msg);
                    break;

                // The search-tag handlers are the only ones here whose names start with an
                // upper-case Recv.
                case (ushort)Opcodes.SQL_modifySearchTags_Notify:
                        Recv_SQL_modifySearchTags_Notify(msg);
                    break;

            }   // switch   Sub Opcode
        }   // Rcv_OP_CONTENT()

        void Rcv_OP_CHAT_LINE(ObjectMsg msg)
        {
            // A single live chat line is decoded and passed to OnChatLine with true. The bulk
            // history loader passes false for each record it replays.
            ChatRecord chatRec = new ChatRecord();
            chatRec.recv(msg);
            OnChatLine(chatRec, true);
        }

        void Rcv_OP_CHAT_BULK(ObjectMsg msg)
        {
            // Clearing first makes the bulk list replace the chat history instead of adding to it.
            chatModel.Clear();
            int count = msg.ReadInt32();
            for(int i=0;i<count;i++)
            {
                // Each record has a 32-bit length prefix. Entries with a length of zero or less
                // are skipped without reading any bytes. For example, with count 2 and lengths 40
                // and 0, one record is decoded and the second is skipped.
                int len = msg.ReadInt32();
                if (len > 0)
                {
                    // Wrapping exactly len bytes in a separate ObjectMsg limits ChatRecord.recv to
                    // that record. The outer cursor always advances by len, however much the
                    // record parser reads.
                    ObjectMsg tmpMsg = new ObjectMsg(msg.ReadBytes(len), len, null);
                    ChatRecord chatRec = new ChatRecord();
                    chatRec.recv(tmpMsg);
                    OnChatLine(chatRec, false);
                }
            }

            // Called once after the loop, even when count is 0, so the UI is told that loading
            // finished even for an empty history.
            vclientApi.OnChatLoaded();
        }

        void Rcv_OP_CHAT_TYPING(ObjectMsg msg)
        {
            string userName = msg.ReadString();
            vclientApi.OnChatTyping(userName);
        }

        void Rcv_OP_CHAT_DELETE()
        {
            // The local chat model is cleared before the UI is told the history was deleted.
            chatModel.Clear();
            vclientApi.OnDeleteChatHistory();
        }

        // room user enter list xx in response from OP_ES_ROOM_REQUEST_USERS request
        void Rcv_OP_ES_ROOM_ADD_USER(ObjectMsg msg)
        {
            // Each user entry is read in this order: user id, display name, email, connection id,
            // platform byte, client version, language, timezone, role byte, then length-prefixed
            // permissions. The id map is filled per entry. Dictionary.Add throws if the same user
            // id appears twice in one message.
            Dictionary<UInt64, UInt64> mapWk2UserConnectID = new Dictionary<UInt64, UInt64>();  // map user id to the user connection id.
            int userCount = msg.ReadInt32();

            for (int i = 0; i < userCount; i++)
            {
                RoomUser rec = new RoomUser();
                rec.userId = msg.ReadUInt64();
                // Any existing entry for this id is removed as soon as the id is read, before the
                // rest of the record. That removal fires OnWalkOut and runs the two-user P2P check
                // on the reduced count. For example, with two users present, re-sending one drops
                // the count to 1 and turns P2P off, even though UserEnteredRoom then restores the
                // count to 2.
                UserLeftRoom(rec.userId);
                rec.displayName = msg.ReadString();
                rec.email = msg.ReadString();
                UInt64 conx = msg.ReadUInt64();
                rec.platformCode = (Util.PlatformCode)msg.ReadByte();
                rec.clientVersion = msg.ReadString();
                rec.clientLang = msg.ReadString();
                rec.clientTimezone = msg.ReadString();
                rec.origMeetingRole = (Util.MeetingRoleType)msg.ReadByte();
                // The current role starts equal to the role sent by the server.
                rec.currentMeetingRole = rec.origMeetingRole;
                // The permission block has a one-byte length, so it holds at most 255 bytes. A
                // length of 0 passes a null array and 0 to SetRoomPermissions.
                byte permLength = msg.ReadByte();
                byte[] perm = null;
                if(permLength > 0)
                {
                    perm = msg.ReadBytes(permLength);
                }
                rec.SetRoomPermissions(perm, permLength);

                mapWk2UserConnectID.Add(rec.userId, conx);

                // UserEnteredRoom re-sorts the list and fires OnWalkIn once for each user in the
                // message.
                this.UserEnteredRoom(rec);

            }
        }
        //Notify
        void Rcv_OP_REQUEST_REMOTE_CONTROL(ObjectMsg msg)
        {
            // The target id is read only to advance the cursor. Only the requesting user is
            // forwarded to the UI.
            ulong requestingUserId = msg.ReadUInt64();
            ulong targetUserId = msg.ReadUInt64();
            vclientApi.onRequestRemoteControl(requestingUserId);
        }
        //Response
        void Rcv_OP_REQUEST_REMOTE_CONTROL_RESP(ObjectMsg msg)
        {
            // The response layout is requester id, target id, then an accepted flag. The requester
            // and the flag are forwarded.
            ulong requestingUserId = msg.ReadUInt64();
            ulong targetUserId = msg.ReadUInt64();
            bool accepted = msg.ReadBool();
            vclientApi.onRequestRemoteControlResp(requestingUserId, accepted);
        }
        //Notify
        void Rcv_OP_REQUEST_SHARE_SCREEN(ObjectMsg msg)
        {
            // Same layout as the remote-control request: requester, then target. Only the
            // requester is forwarded.
            ulong requestingUserId = msg.ReadUInt64();
            ulong targetUserId = msg.ReadUInt64();
            vclientApi.onRequestShareScreen(requestingUserId);
        }
        //Response
        void Rcv_OP_REQUEST_SHARE_SCREEN_RESP(ObjectMsg msg)
        {
            // Same layout as the remote-control response: two ids and an accepted flag.
            ulong requestingUserId = msg.ReadUInt64();
            ulong targetUserId = msg.ReadUInt64();
            bool accepted = msg.ReadBool();
            vclientApi.onRequestShareScreenResp(requestingUserId, accepted);
        }

        // room user leave 
        void Rcv_OP_ROOM_DEL_USER(ObjectMsg msg)
        {
            // A departure carries only the user id. Unknown ids are handled by UserLeftRoom.
            UInt64 userId = msg.ReadUInt64();
            this.UserLeftRoom(userId);
        }

        /// <summary>
        /// Adds or replaces a user record by userId, so one id never has two entries. The list is
        /// then rebuilt in display-name order. OnWalkIn receives the new count. P2P mode is turned
        /// off for any count other than 2; a third arrival making 3, for instance, switches it off.
        /// </summary>
        void UserEnteredRoom(UserRecord user)
        {
            // clear out any old info already in room list together with new arrival
            UserRecord old_user = FindUser(user.userId);
            if (old_user != null) {
                this.users.Remove(old_user);
            }
            this.users.Add(user);
            // OrderBy is a stable sort, so users with equal display names keep their insertion
            // order. ToList builds a new list and replaces the field instead of sorting in place.
            var sortedList = this.users.OrderBy(x => x.displayName);
            this.users = sortedList.ToList();
            this.vclientApi.OnWalkIn(user, this.users.Count);

            if(this.users.Count != 2)
            {
                TurnOffP2Pmode();
            }
        }

        void UserLeftRoom(ulong userId)
        {
            // When the id is not found, no OnWalkOut is raised, but the P2P check below still runs
            // against the unchanged count.
            UserRecord user = FindUser(userId);
            if (user != null)
            {
                this.users.Remove(user);
                var sortedList = this.users.OrderBy(x => x.displayName);
                this.users = sortedList.ToList();
                // OnWalkOut receives the removed record and the count after removal.
                this.vclientApi.OnWalkOut(user, this.users.Count);
            }

            // P2P mode is turned off for any count other than 2. A room dropping from 3 users to 2
            // leaves this check with nothing to do.
            if (this.users.Count != 2)
            {
                TurnOffP2Pmode();
            }
        }


        // map client ID to an active user record.

        public RoomUser FindUser (ulong userId)
        {
            // Linear scan that returns the first record with a matching userId, cast to RoomUser,
            // or null when none matches.
            foreach (UserRecord x in this.users)
            {
                if (x.userId == userId)
                {
                    return (RoomUser)x;
                }
            }
            return (RoomUser) null;
        }

        void Rcv_OP_USER_NAME_CHANGED(ObjectMsg msg)
        {
            ulong userId = msg.ReadUInt64();
            string displayName = msg.ReadString();
            // An unknown user id is ignored and no callback is raised.
            UserRecord user = FindUser(userId);
            if (user != null)
            {
                user.displayName = displayName;
                // The list is ordered by display name, so a rename must re-sort it to keep that
                // order.
                var sortedList = this.users.OrderBy(x => x.displayName);
                this.users = sortedList.ToList();
                this.vclientApi.OnUserNameChanged(user);
            }
        }

        void Rcv_OP_START_VIDEO(ObjectMsg msg)
        {
            // The start-video layout is stream id, source user, stream type byte, codec byte,
            // title, then frame width and height as 32-bit ints.
            ushort streamId = msg.ReadUInt16();
            ulong srcUserId = msg.ReadUInt64();
            Util.StreamType strmType = (Util.StreamType)msg.ReadByte();
            Util.MediaCodec mediaCodec = (Util.MediaCodec)msg.ReadByte();
            string streamTitle = msg.ReadString();
            int frameWidth = msg.ReadInt32();
            int frameHeight = msg.ReadInt32();
            Logger.DLog("Rcv_OP_START_VIDEO streamId: {0}", streamId);
            vclientApi.OnStartVideo(streamId, srcUserId, strmType, mediaCodec, streamTitle, frameWidth, frameHeight);
        }

        void Rcv_OP_STOP_VIDEO(ObjectMsg msg)
        {
            // Stop and pause carry only the stream id and the source user, in that order.
            ushort streamId = msg.ReadUInt16();
            ulong srcUserId = msg.ReadUInt64();
            Logger.DLog("Rcv_OP_STOP_VIDEO streamId: {0}", streamId);
            vclientApi.OnStopVideo(streamId, srcUserId);
        }

        void Rcv_OP_PAUSE_VIDEO(ObjectMsg msg)
        {
            ushort streamId = msg.ReadUInt16();
            ulong srcUserId = msg.ReadUInt64();
            Logger.DLog("Rcv_OP_PAUSE_VIDEO streamId: {0}", streamId);
            vclientApi.OnPauseVideo(streamId, srcUserId);
        }

        void Rcv_OP_STREAM_FRAME(ObjectMsg msg)
        {
            // Only the header ids are read here. The frame itself is left for the viewer.
            ulong srcUserId = msg.ReadUInt64();
            ushort streamId = msg.ReadUInt16();

            // Without the rewind, OnVideoFrame would receive a cursor already past the user id and
            // stream id it needs to parse the frame again.
            msg.Rewind();                   // reset for viewer
            vclientApi.OnVideoFrame(streamId, srcUserId, msg);
            return;


        }  // Rcv_OP_STREAM_FRAME

        void Rcv_OP_VIDEO_STREAM(ObjectMsg msg)
        {
            // Unlike the stream-frame message, this one starts with a leading byte before the user
            // id and stream id. That byte is consumed but not used.
            byte v1 = (byte)msg.ReadByte();

            ulong srcUserId = msg.ReadUInt64();
            ushort streamId = msg.ReadUInt16();

            // Rewound so the viewer parses the full message, including the leading byte, from the
            // start.
            msg.Rewind();                   // reset for viewer
            vclientApi.OnVideoFrame(streamId, srcUserId, msg);
        }

        void Rcv_OP_VIDEO_ANNOTATION(ObjectMsg msg)
        {
            Annotation anno = new Annotation();

            // The annotation id and type come first, then an RGB colour as three bytes, then the
            // text.
            anno.m_subitemId = msg.ReadGuid();
            anno.type = (AnnotationType)msg.ReadByte();

            anno.r = msg.ReadByte();
            anno.g = msg.ReadByte();
            anno.b = msg.ReadByte();

            anno.txt = msg.ReadString();

            // read number of points
            ushort nPoints = msg.ReadUInt16();

            // Point coordinates are signed 16-bit values widened to int. The count is an unsigned
            // 16-bit number, so there can be up to 65535 points.
            for (int i = 0; i < nPoints; i++)
            {
                int x = (int)msg.ReadInt16();
                int y = (int)msg.ReadInt16();
                anno.points.Add(new MyPoint(x, y));
            }

            // In this message the source user and stream id follow the points, whereas the delete
            // messages put them first.
            ulong srcUserId;

            // videoMsg 
            srcUserId = msg.ReadUInt64();

            // read streamId
            ushort streamId = msg.ReadUInt16();

            // Only NOTE annotations get a plain-text copy, made by stripping HTML from txt. For
            // other types plainText is left unset.
            if (anno.type == AnnotationType.NOTE)
                anno.plainText = anno.textFromHtml(anno.txt);

            vclientApi.OnVideoAnnotation(anno, srcUserId, streamId);
        }

        void Rcv_OP_VIDEO_ANNOTATION_DEL(ObjectMsg msg)
        {
            // read videoMsg 
            ulong srcUserId = msg.ReadUInt64();

            // read streamId
            ushort streamId = msg.ReadUInt16();

            // clientSubItemID
            Guid annoId = msg.ReadGuid();

            vclientApi.OnVideoDeleteAnnotation(annoId, srcUserId, streamId);
        }

        void Rcv_OP_VIDEO_ANNOTATION_DEL_ALL(ObjectMsg msg)
        {
            // read videoMsg 
            ulong srcUserId = msg.ReadUInt64();

            // read streamId
            ushort streamId = msg.ReadUInt16();

            vclientApi.OnVideoDeleteAllAnnotations(srcUserId, streamId);
        }

        void Rcv_OP_VIDEO_ZORDER( ObjectMsg msg )
        {
            // After the user id and stream id, the rest of the payload is parsed as a full
            // DBSubItem.
            DBSubItem subItem = new DBSubItem();

            // read videoMsg 
            ulong srcUserId = msg.ReadUInt64();

            // read streamId
            ushort streamId = msg.ReadUInt16();

            subItem.recv(ref msg);

            vclientApi.OnVideoZorder(srcUserId, streamId, subItem);
        }

        void Rcv_OP_LASER_INPUT(ObjectMsg msg)
        {
            // read streamId
            ushort streamId = msg.ReadUInt16();

            // read parent
            ulong docParentId, srcUserParentId;
            docParentId = msg.ReadUInt64();

            // read parent
            srcUserParentId = msg.ReadUInt64();

            int x, y, zLevel;

            x = msg.ReadInt32();
            y = msg.ReadInt32();
            zLevel = msg.ReadInt32();

            vclientApi.OnLaserPointer(streamId, docParentId, srcUserParentId, x, y, zLevel);
        }

        void Rcv_OP_EJECT(ObjectMsg msg)
        {
            // TryReadUInt64 is used, so a short message leaves the missing ids at their initial 0
            // instead of failing.
            ulong ejectVictimUserId = 0;
            msg.TryReadUInt64(out ejectVictimUserId);

            ulong ejectorUserId = 0;
            msg.TryReadUInt64(out ejectorUserId);

            vclientApi.OnEjected(ejectVictimUserId, ejectorUserId);
        }

        void Rcv_OP_EJECT_ALL(ObjectMsg msg)
        {
            ulong ejectorUserId = 0;
            msg.TryReadUInt64(out ejectorUserId);

            // Eject-all names no victim, so the local user is always reported as the one ejected.
            vclientApi.OnEjected(m_userRecord.userId, ejectorUserId);

        }

        // eject all particpants, monitors, and Students from the Room
        void Rcv_OP_EJECT_PARTICIPANTS(ObjectMsg msg)
        {
            // A missing ejector id stays 0.
            ulong ejectorUserId = 0;
            msg.TryReadUInt64(out ejectorUserId);

            // Only a user for whom isParticipant() is true is ejected. Anyone else ignores the
            // message.
            if (isParticipant())
            {
                vclientApi.OnEjected(m_userRecord.userId, ejectorUserId);
            }

        }

        void Rcv_OP_MOVE_TO_ROOM(ObjectMsg msg)
        {
            // The group id, server id, port and token are read to keep the cursor aligned. None of
            // them reaches the UI.
            Guid gid = msg.ReadGuid();
            ulong serverId = msg.ReadUInt64();
            ushort port = msg.ReadUInt16();          
            ulong roomId = msg.ReadUInt64();
            string roomName = msg.ReadString();
            ulong userId = msg.ReadUInt64();                 // adminID to collect token for join
            ulong token = msg.ReadUInt64();                  // token and adminEmail used to join this meeting
            string adminEmail = msg.ReadString();
            Base.Util.MeetingRoleType role = (Base.Util.MeetingRoleType)msg.ReadByte();
            // The current room id comes from this client's own field, and the new room id from the
            // message, so the UI receives both the source and the destination.
            vclientApi.OnMoveToRoom(userId, adminEmail, this.roomId, roomId, roomName, role);       // pass roomname down to GUI clients
        }

        void Rcv_OP_TEXT_NOTES(ObjectMsg msg)
        {
            // manual de-serialize the DBData content
            Guid tmpGuid = msg.ReadGuid();
            msg.ReadInt32();
            int tmpLen = msg.ReadInt32();
            byte[] tmpBytes = new byte[0];
            // A length of zero or less leaves an empty array, so the cached data and the callback
            // get zero bytes instead of null.
            if (tmpLen > 0)
            {
                tmpBytes = ((ObjectMsg)msg).ReadBytes(tmpLen);
            }
            DBData dataObj = new DBData();
            dataObj.dataID = tmpGuid;
            // The type is not in this payload, so it is always set to TEXT_NOTES.
            dataObj.type = Base.Content.CONTENT_TYPE.TEXT_NOTES;         // manual de-serialize the itemTpe to be STREAM_DATA_TYPE.TEXT_NOTES;
            dataObj.setData(tmpBytes, tmpBytes.Length);
            // The notes are cached before the UI is notified, so a callback that reads the cache
            // finds them.
            cache.AddData(dataObj);
            vclientApi.OnRecvTextNotes(tmpGuid, tmpBytes);
        }

        void Rcv_OP_SYNC_TASK_STEP(ObjectMsg msg)
        {
            // A sync step carries only the task-list id.
            Guid taskListID = msg.ReadGuid();
            vclientApi.OnSyncTaskListStep(taskListID);
        }

        void Rcv_OP_OCULUS_DATA(ObjectMsg msg)
        {
            // The message is forwarded unread, so its parsing is left to the callback.
            vclientApi.OnOculusData(msg);
        }

        void Rcv_OP_AVATAR_DATA_LIST(ObjectMsg msg)
        {
            int numAvatarData = msg.ReadInt32();
            for(int i=0;i<numAvatarData;i++)
            {
                // Each avatar entry is length-prefixed and wrapped in its own message. Entries
                // with length 0 or less, and wrapped messages whose Valid is false, are skipped
                // without raising a callback.
                int len = msg.ReadInt32();
                if(len>0)
                {
                    ObjectMsg tmpMsg = new ObjectMsg(msg.ReadBytes(len), len, null);
                    if (tmpMsg.Valid)
                    {
                        vclientApi.OnOculusData(tmpMsg);
                    }
                }
            }
        }

        void Rcv_OP_SET_SEAT_ASSIGNMENT(ObjectMsg msg)
        {
            ulong userId = msg.ReadUInt64();
            // The seat layout is user id, then seat number as a 32-bit int.
            int seat = msg.ReadInt32();

            vclientApi.OnSeatAssignment(userId, seat);
        }
        void Rcv_OP_HAND_UP(ObjectMsg msg)
        {
            ulong userId = msg.ReadUInt64();
            vclientApi.OnHandUp(userId); 
        }
        void Rcv_OP_HAND_DOWN(ObjectMsg msg)
        {
            ulong userId = msg.ReadUInt64();
            vclientApi.OnHandDown(userId); 
        }
        void Rcv_OP_HAND_DOWN_ALL()
        {
            vclientApi.OnAllHandsDown();
        }

        void Rcv_OP_CONTENT_POSITION(ObjectMsg msg)
        {
            // Content position, movie position and movie state are each sent as a single byte and
            // cast to their enum.
            Util.ContentPosition posId = (Util.ContentPosition)msg.ReadByte();
            vclientApi.OnContentPosition(posId);
        }
        void Rcv_OP_MOVIE_POSITION(ObjectMsg msg)
        {
            Util.MoviePlayerPosition posId = (Util.MoviePlayerPosition)msg.ReadByte();
            vclientApi.OnMoviePosition(posId);
        }

        void Rcv_OP_MOVIE_STATE(ObjectMsg msg)
        {
            Util.MoviePlayerState stateId = (Util.MoviePlayerState)msg.ReadByte();
            vclientApi.OnMovieState(stateId);
        }

        void Rcv_OP_MOVIE_SET_VOLUME(ObjectMsg msg)
        {
            // Volume is sent as an integer percentage and scaled to a fraction. For example, 75
            // becomes 0.75 and 100 becomes 1.0.
            float volume = (float)msg.ReadInt32() / (float)100;
            vclientApi.OnMovieSetVolume(volume);
        }

        void Rcv_OP_MOVIE_ENABLE_GREENSCREEN(ObjectMsg msg)
        {
            // A single bool switches the green-screen effect on or off.
            bool enableGreenScreen = msg.ReadBool();
            vclientApi.OnMovieEnableGreenScreen(enableGreenScreen);
        }

        void Rcv_OP_SET_CURRENT_CONTENT(ObjectMsg msg)
        {
            // The display-area byte is read to keep the cursor aligned, but it is not used here.
            Guid itemId = msg.ReadGuid();
            byte displayArea = msg.ReadByte();
            // Both the next and the current selection are set to the new item before DisplayItem
            // runs.
            this.nextSelectedItem = itemId;
            this.selectedItem = itemId;
            DBItem item = GetItem(this.selectedItem);
            if(item != null)
            {
                // For a MEDIA_CONTROL_INFO item, its cached data is removed before DisplayItem
                // runs.
                if (item.type == Base.Content.CONTENT_TYPE.MEDIA_CONTROL_INFO)
                    cache.DelData(item.dataID);
            }
            DisplayItem();
        }

        void Rcv_OP_LAUNCH_FOR_ALL(ObjectMsg msg)
        {
            // The layout is content id, then URL.
            Guid cid = msg.ReadGuid();
            string url = msg.ReadString();
            vclientApi.OnLaunchForAll(cid, url );
        }
        void Rcv_OP_RECORDING(ObjectMsg msg)
        {
            // signal from server for recording status change
            int onOffFlag = msg.ReadInt32();
            ulong srcId = msg.ReadUInt64();
            string baseFileName = msg.ReadString();
            // The local flag is true only when the value is exactly 1. Any other value counts as
            // off, but the raw value is still forwarded.
            m_recording = (onOffFlag == 1);
            vclientApi.OnRecordingStatus(onOffFlag, srcId, baseFileName);
        }

        void Rcv_OP_RECORDING_FORCE_STOP(ObjectMsg msg)
        {
            ulong meetingId = msg.ReadUInt64();
            vclientApi.OnRecordingForceStop(meetingId);
        }

        public void SendRecordingKeepAlive(ushort aRecordingStreamId)
        {
            // Written in the order stream id, room id, then the local user id.
            ObjectMsg m = new ObjectMsg((ushort)Opcodes.OP_RECORDING_KEEP_ALIVE);
            m.SendUInt16(aRecordingStreamId);
            m.SendUInt64(this.roomId);
            m.SendUInt64(this.m_userRecord.userId);
            this.SendNetworkMessage(m);
        }

        public void sendRequestRemoteControl(ulong targetUserId)
        {
            // The local user id is written first, then the target user, for both the
            // remote-control and the screen-share request.
            ObjectMsg m = new ObjectMsg((ushort)Opcodes.OP_REQUEST_REMOTE_CONTROL);
            m.SendUInt64(m_userRecord.userId);
            m.SendUInt64(targetUserId);
            this.SendNetworkMessage(m);
        }

        public void sendRequestShareScreen(ulong targetUserId)
        {
            ObjectMsg m = new ObjectMsg((ushort)Opcodes.OP_REQUEST_SHARE_SCREEN);
            m.SendUInt64(m_userRecord.userId);
            m.SendUInt64(targetUserId);
            this.SendNetworkMessage(m);
        }

        public void sendRequestRemoteControlResp(ulong requestingUserId, bool accepted)
        {
            // The responder's own id comes first, then the requester being answered, then the
            // accepted flag.
            ObjectMsg m = new ObjectMsg((ushort)Opcodes.OP_REQUEST_REMOTE_CONTROL_RESP);
            m.SendUInt64(m_userRecord.userId);
            m.SendUInt64(requestingUserId);
            m.SendBool(accepted);
            this.SendNetworkMessage(m);
        }

        public void sendRequestShareScreenResp(ulong requestingUserId, bool accepted)
        {
            ObjectMsg m = new ObjectMsg((ushort)Opcodes.OP_REQUEST_SHARE_SCREEN_RESP);
            m.SendUInt64(m_userRecord.userId);
            m.SendUInt64(requestingUserId);
            m.SendBool(accepted);
            this.SendNetworkMessage(m);
        }

        void Rcv_OP_ROOM_USERS_HEALTH(ObjectMsg msg)
        {
            // Only one byte is consumed. Nothing is stored or forwarded.
            msg.ReadByte();
        }

        void recv_SQL_getRoomTree_Result( ObjectMsg msg )
        {
            // The elapsed time is captured before any work here, so the logged figure covers only
            // the time until the tree arrived.
            Int64 contentDbTime = contentStartUpTime.ElapsedMilliseconds;
            // The UI and the cache are both wiped first, so the received tree replaces all content
            // instead of merging with it.
            vclientApi.OnDeleteAllData();
            cache.DeleteAll();

            // setting startup time when Room tree r receiver
            contentGUIstartUpTime.Start();

            int count = msg.ReadInt32();
            m_logger.DLog("Content Tree DB Load Time {0}, items {1} ", contentDbTime, count);
            vclientApi.OnBeginContentTreeReceived();
                // Each item is cached before OnAddContentItem runs for it, so the decoder can find
                // it in the cache.
                for(int i=0;i<count;i++)
                {
                DBItem dbItem = new DBItem();
                dbItem.recv(ref msg);
                cache.AddItem(dbItem);
                // client decoder
                OnAddContentItem(dbItem);
            }
            // The tree is marked received only after every item is cached.
            cache.treeReceived = true;
            vclientApi.OnEndContentTreeReceived();
            OnContentModelChanged();        // required

            // A content id selected before the reload is applied again with the new tree, using
            // display area 0.
            if (!currentContentID.Equals( Guid.Empty) ) 
                SetCurrentContentItem(currentContentID, 0, false);

            DisplayItem();

        }

        /// <summary>
        /// Handles the result of a single-item query. The item is cached and passed to the decoder,
        /// then cleared from pendingItemQueries, before DisplayItem runs.
        /// </summary>
        void recv_SQL_getItem_Result(ObjectMsg msg )
        {
            DBItem dbItem = new DBItem();
            dbItem.recv(ref msg);
            cache.AddItem(dbItem);
            // client decoder
            OnAddContentItem(dbItem);

            pendingItemQueries.Remove(dbItem.itemID);
            DisplayItem();
            OnContentModelChanged();        // required
        }

        void recv_SQL_getSubItems_Result(ObjectMsg msg)
        {
            // The parent is cleared from the pending set and marked as current even when the
            // parent item is not in the cache.
            Guid parentID = msg.ReadGuid();
            pendingSubItemQueries.Remove(parentID);
            if(!subItemsHaveLatest.Contains(parentID))
                subItemsHaveLatest.Add(parentID);
            DBItem item = cache.GetItem(parentID);

            List<DBSubItem> subItems = new List<DBSubItem>();
            // When the parent is not cached, neither the count nor the sub-items are read, and the
            // callback receives an empty list.
            if(item != null)
            {
                int totalSubItemSize = 0;
                int count = msg.ReadInt32();
                for(int i=0; i<count; i++ )
                {
                    DBSubItem subItem = new DBSubItem();
                    subItem.recv(ref msg);
                    cache.AddSubItem(subItem);          // client decoder
                    // The total data size of the parent's sub-items is recorded on the parent. For
                    // example, sub-items of 100, 200 and 50 bytes store 350.
                    totalSubItemSize += subItem.dataSize;
                    subItems.Add(subItem);
                }
                cache.UpdateSubitemSize(item, totalSubItemSize);
            }
            // DisplayItem runs before the download callback, whether or not the parent was found.
            DisplayItem();
            vclientApi.OnContentSubitemsDownloaded(parentID, subItems);
        }


        void recv_SQL_getThumbNail_Result( ObjectMsg msg )
        {
            DBSubItem subItem = new DBSubItem();
            subItem.recv(ref msg);
            cache.AddSubItem(subItem);          // client decoder
            vclientApi.OnAddContentSubItem(subItem);
        }

        void recv_SQL_getData_Result(ObjectMsg msg )
        {
            DBData data = new DBData();
            data.recv(ref msg);
            // The pending entry is removed whether or not the server found the data.
            pendingDataQueries.Remove(data.dataID);
            // Empty data is not cached. The current selection is cleared, and nextSelectedItem is
            // cleared only when it pointed at the same item.
            if (data.isEmpty())
            {
                m_logger.DLog("Server did not find data (DataID= {0}",data.dataID);
                if (nextSelectedItem.Equals(selectedItem)) nextSelectedItem = Guid.Empty;
                selectedItem = Guid.Empty;
            }
            else
                cache.AddData(data);

            DisplayItem();
            // The callback fires in both cases, so the UI also sees the empty result.
            vclientApi.OnContentDataDownloaded(data);
        }

        void recv_SQL_addItem_Result(ObjectMsg msg)
        {
            DBItem item = new DBItem();
            item.recv(ref msg);
            cache.AddItem(item);
            // client decoder
            OnAddContentItem(item);
            OnContentModelChanged();        // required
        }
        void recv_SQL_addSubItem_Result(ObjectMsg msg)
        {
            DBSubItem subitem = new DBSubItem();
            subitem.recv(ref msg);
            cache.AddSubItem(subitem);
            vclientApi.OnAddContentSubItem(subitem);
        }

        void recv_SQL_delItem_Result(ObjectMsg msg)
        {
            // Defect 21255 : Sometimes we receive multiple content delete msgs and crash when trying to delete it for 2nd time 
            // since item is already deleted from cache.
            Guid itemID = msg.ReadGuid();            
            // Deleting an unknown or already-deleted item does nothing, so repeated delete
            // messages are harmless.
            DBItem item = cache.GetItem(itemID);
            if (item != null)
            {                
                // Navigating back from a folder that is being deleted happens before its cache
                // entry is removed.
                if(contentFolder.Equals(itemID))
                    contentNavigateBack();
                // The UI is told before the cache entry is removed.
                vclientApi.OnDeleteContentItem(itemID);                
                cache.DelItem(itemID);
                // Every selection and display field that points at the deleted item is reset to
                // Guid.Empty. The center and left slots also get their content type reset to
                // EMPTY.
                if(currentContentID.Equals(itemID)) currentContentID = Guid.Empty;
                if(nextSelectedItem.Equals(itemID)) nextSelectedItem = Guid.Empty;
                if(selectedItem.Equals(itemID)) selectedItem = Guid.Empty;
                if(centerContentID.Equals(itemID))
                {
                    centerContentID = Guid.Empty;
                    m_centerContentType = Base.Content.CONTENT_TYPE.EMPTY;
                }
                if(leftContentID.Equals(itemID))
                {
                    leftContentID = Guid.Empty;
                    m_leftContentType = Base.Content.CONTENT_TYPE.EMPTY;
                }

                // The model-change event fires only when RemoveItemFromModel reports that it
                // removed something.
                if (RemoveItemFromModel(item.itemID))
                {
                    OnContentModelChanged();        // required
                }
            }
        }
        void recv_SQL_delSubItem_Result(ObjectMsg msg)
        {
            Guid subItemId = msg.ReadGuid();
            // The UI is notified before the sub-item leaves the cache.
            vclientApi.OnDeleteContentSubitem(subItemId);
            cache.DelSubitem(subItemId);
        }

        void recv_SQL_delItemSubItems_Result(ObjectMsg msg)
        {
            // Layout: parent id, a 32-bit count, then one sub-item id and one data id per entry.
            // The parent id and data ids are read only to advance the cursor.
            Guid parentId = msg.ReadGuid();
            int count = msg.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                Guid subItemId = msg.ReadGuid();
                Guid dataId = msg.ReadGuid();
                vclientApi.OnDeleteContentSubitem(subItemId);
                cache.DelSubitem(subItemId);
            }
        }

        void recv_SQL_modifyItemList(ObjectMsg msg)
        {
            // Items are read one after another until one with an empty itemID arrives. That
            // terminating item is read but not applied.
            DBItem item = new DBItem();
            item.recv(ref msg);
            while(item.itemID != Guid.Empty)
            {
                cache.ModifyItem(item);
                // Removing the id from subItemsHaveLatest undoes the mark that
                // recv_SQL_getSubItems_Result sets, so the item's sub-items no longer count as
                // current.
                subItemsHaveLatest.Remove(item.itemID);
                // The list form passes false, whereas the single-item result below passes true.
                vclientApi.OnModifyContentItem(item, false);

                item = new DBItem();
                item.recv(ref msg);
            }
            // The model-change event fires once after the whole list, not once per item.
            OnContentModelChanged();        // required
        }

        void recv_SQL_modifyItem_Result(ObjectMsg msg)
        {
            DBItem item = new DBItem();
            item.recv(ref msg);
            cache.ModifyItem(item);
            // Same freshness reset as the list form, for a single item.
            subItemsHaveLatest.Remove(item.itemID);
            vclientApi.OnModifyContentItem(item, true);

            OnContentModelChanged();        // required
        }
        void recv_SQL_modifySubItem_Result(ObjectMsg msg)
        {
            DBSubItem subItem = new DBSubItem();
            subItem.recv(ref msg);
            // A modified sub-item updates the cache before the UI is told.
            cache.ModifySubitem(subItem);
            vclientApi.OnModifyContentSubitem(subItem);
        }

        void recv_SQL_modifyData_Result(ObjectMsg msg)
        {
            DBData data = new DBData();
            data.recv(ref msg);
            // Modified data replaces the cached copy before the UI is told.
            cache.ModifyData(data);
            vclientApi.OnModifyData(data);
        }

        void recv_SQL_delAllContent()
        {
            // The cache is cleared before the UI, then every selection, folder and display slot is
            // reset and their content types set to EMPTY.
            cache.DeleteAll();
            vclientApi.OnDeleteAllData();
            currentContentID = Guid.Empty;
            nextSelectedItem = Guid.Empty;
            selectedItem = Guid.Empty;
            contentFolder = Guid.Empty;
            centerContentID = Guid.Empty;
            m_centerContentType = Base.Content.CONTENT_TYPE.EMPTY;
            leftContentID = Guid.Empty;
            m_leftContentType = Base.Content.CONTENT_TYPE.EMPTY;
            OnContentModelChanged();        // required
            // Passing null for both arguments gives the display nothing to show.
            vclientApi.OnDisplayData(null, null);
        }

        /// <summary>
        /// The getters return the ids as they are. After a delete or a reset, the value is
        /// Guid.Empty.
        /// </summary>
        public Guid GetCurrentContentID()
        {
            return currentContentID;
        }
        public Guid GetCenterContentID()
        {
            return centerContentID;
        }
        public Guid GetLeftContentID()
        {
            return leftContentID;
        }
        public Guid GetContentFolderID()
        {
            return contentFolder;
        }

        private void rcv_OP_YES_NO_SHOW(ObjectMsg msg)
        {
            // The content id, server id and port are read only to advance the cursor. Only the
            // show-to-manager flag is forwarded.
            Guid cid = msg.ReadGuid();
            ulong serverId = msg.ReadUInt64();
            ushort port = msg.ReadUInt16();
            bool showToManager = msg.ReadBool();

            vclientApi.onYesNoShow(showToManager);
        }

        private void rcv_OP_YES_NO(ObjectMsg msg)
        {
            // The layout is content id, session id, port, then a state byte cast to YesNoState.
            Guid cid = msg.ReadGuid();
            ulong sessionId = msg.ReadUInt64();
            ushort port = msg.ReadUInt16();
            YesNoState s = (YesNoState)msg.ReadByte();

            vclientApi.onYesNo(sessionId, s);
        }

        /// <summary>
        /// The clear message carries nothing that is read.
        /// </summary>
        private void rcv_OP_YES_NO_CLEAR(ObjectMsg msg)
        {
            vclientApi.onYesNoCleared();
        }

        private void rcv_OP_TIMER_STATE(ObjectMsg msg)
        {
            // The timer layout is content id, display area byte, heading, colour, minutes and
            // countdown as unsigned 32-bit values, then the stop, clear and remove flags.
            Guid cid = msg.ReadGuid();
            DisplayArea area = (DisplayArea)msg.ReadByte();
            String heading = msg.ReadString();
            String color = msg.ReadString();
            uint minutes = msg.ReadUInt32();
            uint countdown = msg.ReadUInt32();
            bool bStop = msg.ReadBool();
            bool bClear = msg.ReadBool();
            bool bRemove = msg.ReadBool();

            // When the remove flag is set, the content id is closed before the UI is notified, and
            // the flag is still forwarded.
            if (bRemove)
                OnCloseCID(cid);

            vclientApi.onTimerState(cid, area, heading, color, minutes, countdown, bStop, bClear, bRemove);
        }

        private void rcv_OP_SURVEY_START(ObjectMsg msg)
        {
            // The start layout is content id, server id, port, then the survey id. Only the survey
            // id is forwarded.
            Guid cid = msg.ReadGuid();
            ulong serverId = msg.ReadUInt64();
            ushort port = msg.ReadUInt16();
            Guid surveyid = msg.ReadGuid();

            vclientApi.onSurveyStart(surveyid);
        }

        private void rcv_OP_SURVEY_STOP(ObjectMsg msg)
        {
            Guid cid = msg.ReadGuid();
            ulong serverId = msg.ReadUInt64();
            ushort port = msg.ReadUInt16();
            Guid surveyid = msg.ReadGuid();
            bool bRemove = msg.ReadBool();

            // Here OnCloseCID receives the survey id, not the content id read at the start.
            if (bRemove)
                OnCloseCID(surveyid);

            vclientApi.onSurveyStop(surveyid, bRemove);
        }

        private void rcv_OP_SURVEY_SHARE(ObjectMsg msg)
        {
            // The share layout is the same header as start, followed by a share flag.
            Guid cid = msg.ReadGuid();
            ulong serverId = msg.ReadUInt64();
            ushort port = msg.ReadUInt16();
            Guid surveyid = msg.ReadGuid();
            Boolean  bShare = msg.ReadBool();

            vclientApi.onSurveyShare(surveyid, bShare);
        }

        private void rcv_OP_SURVEY_RESULTS(ObjectMsg msg)
        {
            Guid surveyid = msg.ReadGuid();
            // The layout is survey id, total, answer count, then exactly MAX_SURVEY_ANS 32-bit
            // tallies. That fixed count of tallies is always read, whatever ianswers holds.
            int  itotal = msg.ReadInt32();
            int ianswers = msg.ReadInt32();
            Int32[] answers = new Int32[MAX_SURVEY_ANS];
            for (int i = 0; i < MAX_SURVEY_ANS; ++i)
                answers[i] = msg.ReadInt32();

            vclientApi.onSurveyResults(surveyid, itotal, ianswers, answers);

        }
        // Make all surveys invisable
        private void rcv_OP_SURVEY_CLEAR(ObjectMsg msg)
        {
            // Only the final id is forwarded to clear the surveys. The content id, server id and
            // port are skipped.
            Guid cid = msg.ReadGuid();
            ulong serverId = msg.ReadUInt64();
            ushort port = msg.ReadUInt16();
            Guid msgid = msg.ReadGuid();

            vclientApi.onSurveyClear(msgid);
        }

        // Get survey data from room manager.
        private void rcv_OP_SURVEY_DATA(ObjectMsg msg)
        {
            // The layout is content id, server id, port, survey id, heading, area byte, then a
            // length-prefixed serialized payload.
            Guid cid = msg.ReadGuid();
            ulong serverId = msg.ReadUInt64();
            ushort port = msg.ReadUInt16();
            Guid surveyID = msg.ReadGuid();
            String heading = msg.ReadString();
            DisplayArea area = (DisplayArea)msg.ReadByte();
            int  sizeOfPayload = msg.ReadInt32();
            byte[] serializedSurveyData = msg.ReadBytes(sizeOfPayload);
            // Both the payload length and the bytes read are forwarded.
            vclientApi.onSurveyData(surveyID, area, heading, sizeOfPayload, serializedSurveyData);
        }

        void rcv_OP_INSERT_TABLE_HEADER(ObjectMsg msg)
        {
            // The header is parsed by TableHeader.recv right after the column index, at the
            // position where it should be inserted.
            Guid cid = msg.ReadGuid();                          // Cid being worked on
            uint columnIndex = msg.ReadUInt32();                // column index to be inserted
            TableHeader header = new TableHeader();
            header.recv(msg);
            vclientApi.OnInsertTableHeader(cid, columnIndex, header);
        }

        void rcv_OP_MODIFY_TABLE_HEADER(ObjectMsg msg)
        {
            // A header change carries no column index, only the content id and the header.
            Guid cid = msg.ReadGuid();                          // Cid being worked on
            TableHeader header = new TableHeader();
            header.recv(msg);
            vclientApi.OnModifyTableHeader(cid, header);
        }

        void rcv_OP_DELETE_TABLE_COLUMNS(ObjectMsg msg)
        {
            Guid cid = msg.ReadGuid();                          // Cid being worked on
            // A count of zero or less yields an empty index list, and no indices are read.
            int numColumns = msg.ReadInt32();         // columns to be deleted
            List<uint> columnIndices = new List<uint>();
            for (int i = 0; i < numColumns; ++i)
            {
                uint colIndex = msg.ReadUInt32();
                columnIndices.Add(colIndex);
            }
            vclientApi.OnDeleteTableColumns(cid, columnIndices);
        }

    }   // class RoomClient
}   // namespace Vclient
