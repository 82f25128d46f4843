/*
 * Declares the callback contract that a room client implements, plus two enums. Nearly every
 * interface member returns void, so the implementer only receives notifications about room state,
 * content, chat, media, tables, surveys, recording, events and other room activity. Two members,
 * getFileTypeAsString and GetAudioGaps, instead return a value to whoever calls them. Both enums
 * give some numeric values a second name, and that affects how those values are switched on and
 * printed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using Base;
using Base.Content;
using Newtonsoft.Json;

namespace Vclient
{
    /// <summary>
    /// Every member must be implemented by any class that implements this interface, so adding or
    /// changing a signature here breaks every implementer until it is updated. Member casing is
    /// mixed (OnXxx and onXxx), so implementations must match each name exactly as declared.
    /// </summary>
    public interface IVclientRoomInterface
    {
        /// <summary>
        /// Carries two separate ushort codes, a command code and a response code, so an implementer
        /// can tell which command failed as well as how it failed.
        /// </summary>
        void OnRoomError(ushort commandCode, ushort responseCode);
        void OnEnterRoom();
        void OnRoomSettings();
        void UpdateRoomTheme();
        void OnLostRoomConnection();
        void OnP2Pstatus(bool on);
        void OnRequestP2P();
        void OnUDPstatus();
        void OnCodecUpdate();

        /// <summary>
        /// These two members take the same ObjectMsg type and differ only by name, so an
        /// implementer has to rely on which member was called, not on the argument, to tell the two
        /// cases apart.
        /// </summary>
        void SendMgrMessage(ObjectMsg msg);
        void RcvMgrMessage(ObjectMsg msg);

        void OnContentDataDownloaded(DBData dbdata);
        void OnContentSubitemsDownloaded(Guid itemId, List<DBSubItem> list);
        void OnBeginContentTreeReceived();
        void OnEndContentTreeReceived();
        void OnAddContentItem(DBItem item);
        void OnAddContentSubItem(DBSubItem subitem);
        void OnDeleteAllData();
        void OnDeleteContentItem(Guid itemId);
        void OnDeleteContentSubitem(Guid subitemId);
        void OnWaitingToDisplayItem(DBItem dbitem);
        void OnDisplayData(DBItem dbitem, DBData dbdata);
        void OnContentModelChanged();

        void OnChatLine(string author, string time, string text);
        void OnNeedInviteChatBuddy(ulong aInviteeId, bool aOfflineOK);
        void OnDeleteChatHistory();
        void OnChatModelChanged();
        void OnChatTyping(string typerName);
        void OnChatLoaded();

        void OnModifyContentItem(DBItem dbitem, bool update);
        void OnModifyContentSubitem(DBSubItem subitem);
        void OnModifyData(DBData data);

        /// <summary>
        /// Unlike most members this returns a value, so an implementer must build and return a
        /// string from the item name and CONTENT_TYPE rather than only react to an event.
        /// </summary>
        string getFileTypeAsString(string aItemName, CONTENT_TYPE aItemType);

        void OnAudio(ObjectMsg msg);
        /// <summary>
        /// Also returns a value (a ulong) rather than only receiving a notification.
        /// </summary>
        ulong GetAudioGaps();

        void OnOculusData(ObjectMsg msg);

        void OnNeedKeyFrame();

        void OnGetRecordingURL(ObjectMsg msg);
        void OnGetRecordingURLTimeout();
        void OnRecordingServerStatus(ulong aRecOwner, int aStatus);


        void OnFolderChanged(Guid folderId);

        //Remote Control
        void onRequestRemoteControl(ulong fromId);
        void onRequestRemoteControlResp(ulong fromId, bool b);
        //Shared screen
        void onRequestShareScreen(ulong fromId);
        void onRequestShareScreenResp(ulong fromId, bool b);

        void OnWalkIn(UserRecord user, int totalUsers);
        void OnWalkOut(UserRecord user, int totalUsers);
        void OnUserNameChanged(UserRecord aUser);

        /// <summary>
        /// The streamId and userId given here are the same pair passed to OnStopVideo, OnPauseVideo
        /// and OnVideoFrame, so an implementer tracking streams can key them on that pair. The
        /// width and height come with the start notification only.
        /// </summary>
        void OnStartVideo(ushort streamId, ulong userId, Base.Util.StreamType type, Base.Util.MediaCodec codecType,
            string username, int w, int h);
        void OnStopVideo(ushort streamId, ulong userId);
        void OnPauseVideo(ushort streamId, ulong userId);
        void OnVideoFrame(ushort streamId, ulong userId, ObjectMsg msg);
        /// <summary>
        /// Annotations are scoped by uid and streamId. A single annotation is removed by its Guid
        /// through OnVideoDeleteAnnotation, and a whole stream's annotations through
        /// OnVideoDeleteAllAnnotations.
        /// </summary>
        void OnVideoAnnotation(Base.Annotation a, ulong uid, UInt16 streamId);

        void OnVideoDeleteAnnotation(Guid aid, ulong uid, UInt16 streamId);
        void OnVideoDeleteAllAnnotations(ulong uid, UInt16 streamId);

        void OnVideoZorder(ulong uid, ushort streamId, DBSubItem subitem);

        void OnLaserPointer(ushort streamId, ulong streamOwner, ulong laserOwner, int x, int y, int type);

        void OnEjected(ulong me, ulong kickedBy);
        void OnSeatAssignment(ulong uid, int seat);
        void OnHandUp(ulong uid);
        void OnHandDown(ulong uid);
        void OnAllHandsDown();

        void OnContentPosition(Base.Util.ContentPosition contentPosition);

        void OnMoviePosition(Base.Util.MoviePlayerPosition moviePlayerPosition);

        void OnMovieState(Base.Util.MoviePlayerState moviePlayerState);

        void OnMovieSetVolume(float volume);

        void OnMovieEnableGreenScreen(bool enabled);

        void OnInsertTableHeader(Guid itemId, UInt32 beforeHeaderId, Base.TableHeader tableHeader);

        void OnModifyTableHeader(Guid itemId, Base.TableHeader tableHeader);

        void OnDeleteTableColumns(Guid itemId, List<UInt32> headerIds);

        void OnTableRowsInserted(Guid itemId, UInt32 beforeRowId, List<UInt32> rowIds);

        void OnModifyTableRow(Guid itemId, Base.TableRow tableRow);

        void OnDeleteTableRows(Guid itemId, List<UInt32> rowIds);

        void OnClearTable(Guid itemId);

        void OnUpdateTableCell(Guid itemId, Base.TableCell tableCell);

        void OnClearTableCells(Guid itemId, List<UInt32> cellIds);

        void OnRecvTextNotes(Guid dataID, byte[] buf);

        void OnSyncTaskListStep(Guid stepId);

        /// <summary>
        /// Passes both the source and the target room ids together with the meeting role assigned
        /// for the target room.
        /// </summary>
        void OnMoveToRoom(ulong initiatingUserId, string initiatingUserName, ulong sourceRoomId, ulong targetRoomId,
            string targetRoomName, Base.Util.MeetingRoleType assignedMeetingRole);

        void OnRecordingStatus(int status, ulong id, string name);
        void OnRecordingForceStop(ulong aId);

        void OnNetworkHealth(Base.Util.RoomUserHealth aHealth);

        void onAVRC_ControlRequest(ulong senderId);
        void onAVRC_GetSettings(ulong senderId);
        void onAVRC_EnableMicrophone(ulong senderId, bool enabled);
        void onAVRC_EnableSpeaker(ulong senderId, bool enabled);
        void onAVRC_EnableCamera(ulong senderId, bool enabled);
        void onAVRC_EnableLight(ulong senderId, bool enabled);
        void onAVRC_SetMicVolume(ulong senderId, int value);
        void onAVRC_SetCameraZoom(ulong senderId, int value);
        void onAVRC_SetSpeakerVolume(ulong senderId, int value);
        void onAVRC_SetCameraResolution(ulong senderId, int width, int height);
        void onAVRC_ControlFinished(ulong senderId);
        void onAVRC_GetCameraSnap(ulong senderId);

        void onAVRC_ControlRequestResponse(ulong senderId, bool accepted);

        /// <summary>
        /// Delivers every reported device setting as one flat parameter list. Adding another
        /// setting changes this signature and so every implementer.
        /// </summary>
        void onAVRC_GetSettingsResponse(ulong senderId, string deviceName,
            bool micEnabled, bool speakerEnabled, bool cameraEnabled, bool lightEnabled,
            int micVolume, int speakerVolume, int cameraZoom, int cameraWidth, int cameraHeight,
            int maxZoom, List<MySize> resolutions);

        void onContentLimitError();

        void onYesNoShow(bool showYesNo);
        void onYesNo(ulong theUserId, YesNoState yesNoState);
        void onYesNoCleared();

        /// <summary>
        /// Passes the timer's whole state in one call (duration, minutes, count direction, running
        /// and closed flags) rather than as separate events.
        /// </summary>
        void onTimerState(Guid itemId, DisplayArea displayArea, string name, string message,
            uint duration, uint minutes, bool countUp, bool running, bool closed);

        void onSurveyStart(Guid itemId);
        void onSurveyStop(Guid itemId, bool stopped);
        void onSurveyShare(Guid itemId, bool shared);
        /// <summary>
        /// voteCnt is passed as an array alongside the pop and totalCnt counts.
        /// </summary>
        void onSurveyResults(Guid itemId, int pop, int totalCnt, int[] voteCnt);
        void onSurveyClear(Guid itemId);
        /// <summary>
        /// The payload arrives as a byte array with a separate dataSize, a pattern repeated by the
        /// profile item callbacks.
        /// </summary>
        void onSurveyData(Guid itemId, DisplayArea displayArea, string qname, int dataSize, byte[] dataBuf);

        void onContentItemOpenedByMe(Guid itemId, CONTENT_TYPE contentType);

        //Profile items
        void OnOpenProfileItem(Guid itemId, string name, int dataSize, byte[] dataBuf);
        void OnModifyProfileItem(Guid itemId, string name, int dataSize, byte[] dataBuf);
        void OnCloseProfileItem(Guid itemId);


        void OnLaunchForAll(Guid launchCid, string launchedBy);

        void OnPermissionsChanged();

        void OnMeetingRoleChanged(ulong aUserId, Base.Util.MeetingRoleType aNewMeetingRole);

        void OnRoomRename(string newName);

        void OnVoipAudioRequest(ulong aFromUserId);
        void OnVoipAudioCancel(ulong aFromUserId);
        void OnVoipAudioResponse(ulong aFromUserId, bool aAcceptedCall);

        //Quick Key
        void OnQuickKey(ulong rid, string key, Base.Util.RoomKeyType type);

        void OnEventInfo(ulong aRoomId, ulong aEventId, string aEventName,
            int aSecondsUntilEventStarts, string aEventInfo, Int16 aEventCapacity);
        void OnEventEnd(ulong aRoomId, ulong aEventId, Base.Util.EndEventMsgType aEndType, int aSecondsUntilEventEnds);
        void OnEventDeleted(ulong aRoomId, ulong aEventId);

        //support agent

        void OnSupportAgentClientRequest(string aLogonToken, ulong aRoomId, string agentInstanceId, string agentName,
            ushort requestType, string aQuestionTitle, string aQuestionMsg);

        void OnDisplayMenuForIdentifiedItem(string menuTitle, List<IdentifiedItemMenuItem> menuItems);

        //Data analysis
        void OnVideoAnalysisData(ulong aUserId, ushort aStreamId, List<Base.Annotation> aList);

        //Search Tags results
        void OnSearchTagsResult(Guid aItemId, Dictionary<string, string> aTags, List<string> aKeywords);

        void OnModifySearchTagsNotify(Guid aItemId);
        void OnContentOperationError(UInt16 aContentRequestCode, UInt16 aErrorCode, string aErrorMsg);

        //Invite Contacts
        void OnInviteContacts(InviteContactsGroup contactsGroup);
        void OnInviteRolesAndOptions(InviteeRolesOptions inviteeRolesOptions);

        void OnRoomConnectionError(string aErrorMsg);

        void OnContentUploadStatusChanged(Guid aItemId, ContentUploadState aState, int aBytesSent, int aTotalBytes);
    }

    /// <summary>
    /// RM_PRO is 0, so it is the value of default(ServerType) and of any uninitialised ServerType
    /// field.
    /// </summary>
    public enum ServerType
    {
        RM_PRO = 0,
        RM_BETA = 1,
        RM_BETA2 = 2,
        RM_ALPHA1 = 3,
        RM_ALPHA2 = 4,
        RM_DEVBOX = 5,
        RM_ONPREMISE = 6,
        RM_JalvaviaPOC = 7,
        /// <summary>
        /// These aliases reuse existing values, so ALPHA and RM_ALPHA1 are the same value, for
        /// example. A switch cannot list both names as case labels because that is a duplicate
        /// case, and ToString on such a value may give either name.
        /// </summary>
        ALPHA = RM_ALPHA1,
        ALPHA2 = RM_ALPHA2,
        BETA = RM_BETA,
        BETA2 = RM_BETA2,
        POC = RM_JalvaviaPOC,
        SANDBOX = RM_DEVBOX
    }
    /// <summary>
    /// YesNoOff is 0, so default(YesNoState) means off.
    /// </summary>
    public enum YesNoState
    {
        YesNoOff = 0,
        YesOn = 1,
        NoOn = 2,
        /// <summary>
        /// YESNO_YES equals YesOn (1) and YESNO_NO equals NoOn (2). Comparisons treat each pair as
        /// one value, and a switch may use only one name from each pair.
        /// </summary>
        YESNO_YES = YesOn,
        YESNO_NO = NoOn
    }
}
