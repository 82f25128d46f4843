/*
 * Part of the room page that turns room-client callbacks into what appears on screen.
 * OnDisplayDataInternal takes an opened content item and its data blob, hides the current content
 * and routes the item to the view for its content type. Timers, surveys and profiles opened by
 * this client are sent to the server, using an opened-by-me item ID set beforehand by
 * onContentItemOpenedByMe. Settings toggles flip an in-memory flag, save it through VSettings and
 * update the settings view. Local and remote videos become floating VideoWhiteboard windows that
 * share floatingViews and the full-screen selection with the whiteboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Vclient;

using Xamarin.Essentials;
using Xamarin.Forms;
using Whiteboard;
using System.Net.NetworkInformation;
using Base.Content;
using System.IO;
using MyRoomUtil;
using static Base.Util;

namespace MiroBex
{
	public partial class RoomPage : ContentPage, IVclientRoomInterface, IKeysGesturesHandler, IDisposable
	{
		/// <summary>
		/// Each content type is handled by one branch that returns, so only one view is filled per
		/// call; types no branch claims fall through to the unknown-content view at the end.
		/// </summary>
		void OnDisplayDataInternal(DBItem dbitem, DBData dbdata)
		{
			// A null item, or any type other than left timer, left survey and profile, clears the
			// stage first: every content view is hidden, a playing local video is closed and the
			// image cache is emptied. The three excluded types open beside what is already shown,
			// so they leave it in place.
			if ((dbitem == null) || ((dbitem.type != CONTENT_TYPE.LeftTimer) && (dbitem.type != CONTENT_TYPE.LeftWygiwygSurvey)
				&& (dbitem.type != CONTENT_TYPE.Profile)))
			{
				ShowTaskList(false);
				ShowWhiteboard(false);
				ShowNotes(false);
				ShowUnknownContent(false);
				ShowHostedVideo(false);
				ShowTaskList(false);
				ShowWhiteboard(false);
				showTimerView(false);
				showSurveyView(false);
				ShowTable(false);
				ShowUrlView(false);
				CloseLocalVideo();

				ImageCache.clear();

				whiteboard.SetWaitingMode(false);
			}

			// Nothing to display for a folder or null item; only the full-screen choice is
			// repaired, falling back to the first floating window, or to none when there are no
			// floating windows.
			if ((dbitem == null) || (dbitem.type == CONTENT_TYPE.Folder))
			{
				if (floatingViews.Count == 0)
				{
					m_fullscreenView = null;
				}
				else
				{
					if (m_fullscreenView == null)
					{
						m_fullscreenView = floatingViews[0];
					}
				}
				return;
			}

			if (dbitem.type == CONTENT_TYPE.TaskList)
			{
				// The shared task view model is emptied before the view is pointed at the new
				// item, so steps from the previous list are not shown under the new name.
				if (roomClient != null)
				{
					roomClient.taskViewModel.Clear();
				}
				this.taskView.m_itemId = dbitem.itemID;
				taskView.SetTaskListName(dbitem.name);
				ShowTaskList(true);
				//Update the current step list view when the Steplist content is opened
				taskView.SetCurrentIndex(1, false);
				return;
			}

			if (dbitem.type == CONTENT_TYPE.TaskJson)
			{
				whiteboard.SetItem(dbitem);
				if (dbitem != null)
				{
					// Users with the ModifyTaskList permission also send the opened data to
					// VisionAR; the whiteboard is shown whether or not they have it.
					if (haveRoomPermission(RoomPermissions.ModifyTaskList))
					{
						SendContentToVisionAR(dbdata);	//Send TaskList to VisionAR
					}
					ShowWhiteboard(true);
					whiteboard.SetBackgroundImage(dbdata);
				}
				return;
			}

			if (dbitem.type == CONTENT_TYPE.WhiteboardJson)
			{
				// Pan and zoom on the whiteboard surface are reset before the new board is loaded,
				// so it does not open with the previous board's offset.
				PinchPanHelper.Reset(whiteboard.m_surface);
				whiteboard.SetItem(dbitem);
				if (dbitem != null)
				{
					if (haveRoomPermission(RoomPermissions.ModifyTaskList))
					{
						SendContentToVisionAR(dbdata);	//Send WhiteboardJson to VisionAR
					}
					ShowWhiteboard(true);
				}
				return;
			}

			if ((dbitem.type == CONTENT_TYPE.TaskJsonNotes) || (dbitem.type == CONTENT_TYPE.Notes))
			{
				m_notes.SetItem(dbitem, dbdata);
				if (dbitem != null)
				{
					ShowNotes(true);
				}
				return;
			}

			// Surveys with an empty blob are ignored. A survey already held by the view is only
			// shown again; a new one is loaded locally and then sent to the server only if this
			// client opened it.
			if (dbitem.type == CONTENT_TYPE.WygiwygSurvey)
			{
				Guid itemID = dbitem.itemID;
				string name = dbitem.name;
				int size = dbdata.size;
				byte[] blob = dbdata.blob;

				if ((dbitem != null) && (size > 0))
				{
					if (!m_surveyView.HasSurveyItem(itemID))
					{
						DisplayArea area = DisplayArea.LocalDisplay;

						// Loads the survey into the local display area before any server message
						// is sent, so the view knows the item when the start and share updates
						// below are applied.
						onSurveyData(itemID, area, name, size, blob);

						// Only send new survey to server if this user opened it.
						// Otherwise the new survey would be visible to all users.
						if ((m_surveyView.wasOpenedByMe(itemID)) && (roomClient != null))
						{
							roomClient.sendSurveyData(itemID, name, area, size, blob);

							// Auto-start and auto-share are applied only by the opening client,
							// and the local active and shared flags are set to match the messages
							// just sent.
							if (m_surveyView.needsAutoStart())
							{
								roomClient.sendSurveyStart(itemID);
								m_surveyView.updateIsActive(itemID, true);
							}

							if (m_surveyView.needsAutoShared())
							{
								roomClient.sendSurveyShare(itemID, true);
								m_surveyView.updateIsShared(itemID, true);
							}

							// Make sure there is no record of opening this survey.
							m_surveyView.onOpenedByMe(Guid.Empty);
						}
					}
					else
					{
						showSurveyView(true);
					}
				}
				return;
			}

			// Same flow as the survey branch above, but for the left display area and its own
			// survey view.
			if (dbitem.type == CONTENT_TYPE.LeftWygiwygSurvey)
			{
				Guid itemID = dbitem.itemID;
				string name = dbitem.name;
				int size = dbdata.size;
				byte[] blob = dbdata.blob;

				if ((dbitem != null) && (size > 0))
				{
					if (!m_leftSurveyView.HasSurveyItem(itemID))
					{
						DisplayArea area = DisplayArea.LeftDisplay;
						{
							onSurveyData(itemID, area, name, size, blob);
						}

						// Only send new survey to server if this user opened it.
						// Otherwise the new survey would be visible to all users.
						if ((m_leftSurveyView.wasOpenedByMe(itemID)) && (roomClient != null))
						{
							roomClient.sendSurveyData(itemID, name, area, size, blob);

							if (m_leftSurveyView.needsAutoStart())
							{
								roomClient.sendSurveyStart(itemID);
								m_leftSurveyView.updateIsActive(itemID, true);
							}

							if (m_leftSurveyView.needsAutoShared())
							{
								roomClient.sendSurveyShare(itemID, true);
								m_leftSurveyView.updateIsShared(itemID, true);
							}

							m_leftSurveyView.onOpenedByMe(Guid.Empty);
						}
					}
					else
					{
						showLeftSurveyView(true);
					}
				}
				return;
			}

			// The timer view is shown even when the blob is empty or the timer is already known;
			// only a new timer with data is decoded and opened.
			if (dbitem.type == CONTENT_TYPE.Timer)
			{
				if (m_timerView == null)
					return;
				Guid itemID = dbitem.itemID;
				DisplayArea area = DisplayArea.LocalDisplay;
				String name = dbitem.name;
				int size = dbdata.size;
				byte[] blob = dbdata.blob;
				if ((size > 0) && !m_timerView.HasTimerInfo(itemID))
				{
					// The blob is read in a fixed order: current time text, maximum elapsed
					// seconds, count-up flag, running flag. This must match the order the data was
					// written in.
					ObjectMsg msg = new ObjectMsg(blob, size);
					String currentTime = msg.ReadString();
					UInt32 maxElapsedSeconds = msg.ReadUInt32();
					bool bCountUp = msg.ReadBool();
					bool bRunning = msg.ReadBool();
					m_timerView.openTimer(itemID, area, name, currentTime, maxElapsedSeconds, bCountUp, bRunning);
					bool restartAfterChange = false;
					// Only the opening client tells the server: a running timer is sent as a
					// start, a stopped one as plain data. The opened-by-me record is then cleared
					// so later loads of this item are not sent again.
					if (m_timerView.wasOpenedByMe(itemID) && roomClient != null)
					{
						if (bRunning)
						{
							roomClient.sendTimerStart(itemID, name, currentTime, maxElapsedSeconds, bCountUp, area);
							restartAfterChange = true;
						}
						else
							roomClient.sendTimerData(itemID, name, currentTime, maxElapsedSeconds, bCountUp, area);
						m_timerView.onOpenedByMe(Guid.Empty);
					}
					bool stop = false;
					// The starting elapsed value depends on direction: a count-up timer starts at
					// 0, while a count-down timer with maxElapsedSeconds 300 passes 300.
					onTimerState(itemID, area, name, currentTime, maxElapsedSeconds, bCountUp ? 0 : maxElapsedSeconds, bCountUp, restartAfterChange, stop);
				}
				showTimerView(true);
				return;
			}

			// Mirror of the timer branch for the left display area and its own timer view.
			if (dbitem.type == CONTENT_TYPE.LeftTimer)
			{
				if (m_leftTimerView == null)
					return;
				Guid itemID = dbitem.itemID;
				DisplayArea area = DisplayArea.LeftDisplay;
				String name = dbitem.name;
				int size = dbdata.size;
				byte[] blob = dbdata.blob;
				if ((size > 0) && !m_leftTimerView.HasTimerInfo(itemID))
				{
					ObjectMsg msg = new ObjectMsg(blob, size);
					String currentTime = msg.ReadString();
					UInt32 maxElapsedSeconds = msg.ReadUInt32();
					bool bCountUp = msg.ReadBool();
					bool bRunning = msg.ReadBool();
					m_leftTimerView.openTimer(itemID, area, name, currentTime, maxElapsedSeconds, bCountUp, bRunning);
					bool restartAfterChange = false;
					if (m_leftTimerView.wasOpenedByMe(itemID) && roomClient != null)
					{
						if (bRunning)
						{
							roomClient.sendTimerStart(itemID, name, currentTime, maxElapsedSeconds, bCountUp, area);
							restartAfterChange = true;
						}
						else
							roomClient.sendTimerData(itemID, name, currentTime, maxElapsedSeconds, bCountUp, area);
						m_leftTimerView.onOpenedByMe(Guid.Empty);
					}
					bool stop = false;
					onTimerState(itemID, area, name, currentTime, maxElapsedSeconds, bCountUp ? 0 : maxElapsedSeconds, bCountUp, restartAfterChange, stop);
				}
				showLeftTimerView(true);
				return;
			}

			if (dbitem.type == CONTENT_TYPE.Table)
			{
				m_table.SetItem(dbitem, dbdata);
				if (dbitem != null)
				{
					ShowTable(true);
				}
				return;
			}

			if (dbitem.type == CONTENT_TYPE.HostedVideo)
			{
				m_hostedVideo.SetItem(dbitem, dbdata);
				if (dbitem != null)
				{
					ShowHostedVideo(true);
				}
				return;
			}

			// A profile with data is added once, sent to the server only by the client that opened
			// it, and the profile view is shown whether or not it was new.
			if (dbitem.type == CONTENT_TYPE.Profile)
			{
				Guid itemID = dbitem.itemID;
				string name = dbitem.name;
				int size = dbdata.size;
				byte[] blob = dbdata.blob;

				if ((dbitem != null) && (size > 0))
				{
					if (!m_profileView.HasItem(itemID))
					{
						m_profileView.AddProfile(itemID, name, size, blob);

						// Only send new profile to server if this user opened it.
						// Otherwise the profile would be visible to all users.
						if (m_profileView.WasOpenedByMe(itemID) && (roomClient != null))
						{
							roomClient.sendOpenProfileItem(itemID, name, size, blob);
							m_profileView.OnOpenedByMe(Guid.Empty);
						}
					}
					showProfileView(true);
				}
				return;
			}

			if (dbitem.type == CONTENT_TYPE.Url || dbitem.type == CONTENT_TYPE.UrlData)
			{
				m_urlView.SetItem(dbitem, dbdata);
				if (dbitem != null)
				{
					ShowUrlView(true);
					// Opening from the identified-item menu is remembered by item ID; the marker
					// is reset to Guid.Empty after use so it only affects this one opening.
					if (m_openedFromIdentifiedItemMenuCID == dbitem.itemID)
					{
						m_urlView.OpenedFromIdentifiedItemMenu();
						m_openedFromIdentifiedItemMenuCID = Guid.Empty;
					}
				}
				return;
			}
			// These types return without showing anything, yet the reset at the top has already
			// hidden the previous content.
			if (dbitem.type == CONTENT_TYPE.SassUrl || dbitem.type == CONTENT_TYPE.HtmlSassUrl || dbitem.type == CONTENT_TYPE.None)
			{
				// Sass content doesn't support this conversion method.
				return;
			}

			// Audio items whose name ends in .mp4, in any letter case, are played as local video,
			// but not while the content page is showing.
			if ((dbitem.type == CONTENT_TYPE.PcmAudio) && dbitem.name.EndsWith(".mp4",StringComparison.OrdinalIgnoreCase))
			{
				if (m_showingContentPage)
				{
					return;
				}
				string movieFileName = "myroom-temp.mp4";
				Int32 size = dbdata.size;
				byte[] movieData = dbdata.blob;
				string fileName = Path.Combine(BaseDevice.CreateNewInstance().GetStorageDir(), movieFileName);
				// The existing temp file is deleted first because FileMode.CreateNew throws an
				// IOException when the file already exists. Each such item overwrites the same
				// file name.
				if (File.Exists(fileName))
				{
					File.Delete(fileName);
				}
				var stream = new FileStream(fileName, FileMode.CreateNew);
				var writer = new BinaryWriter(stream);
				// Writes the whole blob array; closing the writer also closes the underlying file
				// stream before playback opens the file.
				writer.Write(movieData);
				writer.Close();
				PlayLocalVideo(dbitem.name, fileName, dbitem.itemID);
				return;
			}

			// Fallback for every type not handled above.
			m_unknownContent.SetItem(dbitem, dbdata);
			if (dbitem != null)
			{
				ShowUnknownContent(true);
			}
		}

		async public void onContentItemOpenedByMe(Guid itemId, CONTENT_TYPE contentType)
		{
			// This call-back method is used when a content item is opened by this client.
			// At that point SendGetSubitemsCheckData() wasn't called by RoomClient yet,
			// so we can't guarantee that we get an OnModifyContentSubitem() call from RoomClient.
			// Since for timers and surveys we dispatch incoming sub-item data content blob to these view classes,
			// it is hard to make the two view classes detect that they have been opened by this client.
			// And even if they detect that, they wouldn't know what the corresponding item ID is.
			// Therefore this method is used to communicate back to the two view classes the item ID.
			// The flag that was set when this client requested to open the item is flushed when timer or survey has
			// been fully loaded. This is used to determine that we need to send it to the server: otherwise
			// the timer/survey will match the display filter of other clients too.
			if (contentType == CONTENT_TYPE.Timer)
			{
				// A view that does not exist yet is skipped by the null-conditional call, so the
				// opened-by-me ID is lost for it.
				m_timerView?.onOpenedByMe (itemId);
			}
			else if (contentType == CONTENT_TYPE.LeftTimer)
			{
				m_leftTimerView?.onOpenedByMe(itemId);
			}
			else if (contentType == CONTENT_TYPE.WygiwygSurvey)
			{
				m_surveyView?.onOpenedByMe(itemId);
			}
			else if (contentType == CONTENT_TYPE.LeftWygiwygSurvey)
			{
				m_leftSurveyView?.onOpenedByMe(itemId);
			}
			else if (contentType == CONTENT_TYPE.Profile)
			{
				m_profileView?.OnOpenedByMe(itemId);
			}
			else if (contentType == CONTENT_TYPE.SassUrl || contentType == CONTENT_TYPE.HtmlSassUrl)
			{
				// The alert is only raised while the app is in the foreground; the method is async
				// void, so the caller does not wait for the alert.
				if (App.IsAppInForeground)
				{
					await this.DisplayAlert("", MiroBex.Resx.AppResources.Label_NoWebTours, MiroBex.Resx.AppResources.Button_OK);
				}
			}
		}

		async public void LaunchUrl(string aUrlString)
        {
			if (aUrlString.StartsWith("myroomcontent:"))
			{
				// If content URL then append ES to content path
				var rest = aUrlString.Remove(0,14);
				string url = "http://" + roomClient.ES + "/" + rest;
				await ((App)Xamarin.Forms.Application.Current).LaunchUrl(url);
			}
			else
			{
				await ((App)Xamarin.Forms.Application.Current).LaunchUrl(aUrlString);
			}
		}

		public void OnChatTyping(string typerName)
		{
		}

		public void OnToggleRingtone()
		{
			// Toggle pattern shared by the settings handlers: flip the flag, load the saved
			// settings, store the new value, save, then update the settings view if it exists.
			m_isRingtoneEnabled = !m_isRingtoneEnabled;
			IVSettings vSettings = Vclient.VSettings.load(false);
			vSettings.IsRingtoneEnabled = m_isRingtoneEnabled;
			vSettings.SaveSettings();
			m_settings?.setRingtoneState(m_isRingtoneEnabled);
		}

		/// <summary>
		/// Unlike the toggle, only the in-memory flag changes; nothing is saved and the settings
		/// view is not updated.
		/// </summary>
		public void SetRingtoneEnabled(bool enabled)
		{
			m_isRingtoneEnabled = enabled;
		}

		public void SetTaskListAutoAudio(bool enabled)
		{
			m_isTaskListAutoAudioEnabled = enabled;
		}

		public void OnToggleVideoResolution()
		{
			m_isVideoLargeResolutionEnabled = !m_isVideoLargeResolutionEnabled;
			IVSettings vSettings = Vclient.VSettings.load(false);
			vSettings.IsVideoLargeResolutionEnabled = m_isVideoLargeResolutionEnabled;
			vSettings.SaveSettings();
			m_settings?.setVideoLargeState(m_isVideoLargeResolutionEnabled);
			// While the settings page is open, the video restart is only flagged in
			// m_toggleVideoOnOff instead of being done now.
			if (m_showingSettingsPage)
			{
				m_toggleVideoOnOff = true;
			}
			else
			{
				// Runs the video button handler twice, the second time after 200 ms; the second
				// run is marshalled back to the main thread because Task.Run continues on a pool
				// thread.
				OnVideoButtonClicked();
				Task.Run(async () => {
						await Task.Delay(200);
						Device.BeginInvokeOnMainThread(() => {
							OnVideoButtonClicked();
						});
				});
			}
		}

		public void SetVideoResolution(bool largeVideoEnabled)
		{
			m_isVideoLargeResolutionEnabled = largeVideoEnabled;
			if (m_showingSettingsPage)
			{
				m_toggleVideoOnOff = true;
			}
		}

		public void SetUSBVideo(bool usbVideoEnabled)
		{
			// Only turns a running camera off, on the main thread; nothing is done when the camera
			// is already off.
			if (RoomState.IsCameraOn)
			{
				Device.BeginInvokeOnMainThread(() => {
					turnCameraOnOff(false);
				});
			}
		}

		public void OnToggleAudioSpeakerPhone(AudioOutputMode mode)
		{
			m_audioOutputMode = mode;
			IVSettings vSettings = Vclient.VSettings.load(false);
			vSettings.AudioOutputMode = mode;
			vSettings.SaveSettings();
			m_settings?.setAudioSpeakerPhoneState(mode);

			// The audio instance is rebuilt for the new output mode: the current packet ID is
			// kept, the old instance disposed and a fresh one requested with NewInstance rather
			// than the shared one. The room client, packet ID and speaker and mic states from
			// RoomState are then restored. Without an existing instance only the mode is stored.
			if (m_iAudio != null)
			{
				uint packetId = m_iAudio.GetCurrentPacketId();
				m_iAudio.Dispose();
				m_iAudio = null;
				Logger.DLog("iAudio ....Create new Instance");
				m_iAudio = DependencyService.Get<IAudio>(DependencyFetchTarget.NewInstance);
				m_iAudio.SetRoomClient(roomClient);
				m_iAudio.SetCurrentPacketId(packetId);
				if (RoomState.IsSpeakerOn)
				{
					m_iAudio.TurnSpeakerOn();
				}
				if (RoomState.IsMicOn)
				{
					m_iAudio.TurnMicOn();
				}
			}
		}

		/// <summary>
		/// Same audio rebuild as the toggle, but the mode is not saved to settings or shown in the
		/// settings view.
		/// </summary>
		public void SetAudioSpeakerPhoneMode(AudioOutputMode mode)
		{
			m_audioOutputMode = mode;
			if (m_iAudio != null)
			{
				uint packetId = m_iAudio.GetCurrentPacketId();
				m_iAudio.Dispose();
				m_iAudio = null;
				Logger.DLog("iAudio ....Create new Instance");
				m_iAudio = DependencyService.Get<IAudio>(DependencyFetchTarget.NewInstance);
				m_iAudio.SetRoomClient(roomClient);
				m_iAudio.SetCurrentPacketId(packetId);
				if (RoomState.IsSpeakerOn)
				{
					m_iAudio.TurnSpeakerOn();
				}
				if (RoomState.IsMicOn)
				{
					m_iAudio.TurnMicOn();
				}
			}
		}

		public void OnToggleNetworkHealth()
		{
			m_isNetworkHealthEnabled = !m_isNetworkHealthEnabled;
			IVSettings vSettings = Vclient.VSettings.load(false);
			vSettings.IsNetworkHealthEnabled = m_isNetworkHealthEnabled;
			vSettings.SaveSettings();
			m_settings?.setNetworkHealthState(m_isNetworkHealthEnabled);
			// The toolbar health meter follows the flag at once.
			m_toolbar?.EnableHealthMeter(m_isNetworkHealthEnabled);
		}

		public void SetNetworkHealthEnabled(bool enabled)
		{
			m_isNetworkHealthEnabled = enabled;
			m_toolbar?.EnableHealthMeter(m_isNetworkHealthEnabled);
		}

		public void SetAllowUDP(bool udpEnabled)
		{
			// The flag is always stored, but UDP only starts or stops now when a room client
			// exists.
			m_isUDPEnabled = udpEnabled;
			if (roomClient != null)
			{
				if (m_isUDPEnabled)
				{
					roomClient.StartRoomUdp();
				}
				else
				{
					roomClient.StopRoomUdp();
				}
			}
		}

		public void SetAllowP2P(bool p2pEnabled)
		{
			// As with UDP: the P2P mode changes now only when a room client exists, otherwise only
			// the flag is kept.
			m_isP2PEnabled = p2pEnabled;
			if (roomClient != null)
			{
				if (m_isP2PEnabled)
				{
					roomClient.TurnOnP2Pmode();
				}
				else
				{
					roomClient.TurnOffP2Pmode();
				}
			}

		}

		public void OnToggleTranslateChat()
		{
			// The translate flag lives on the room client, so without one nothing is flipped or
			// saved.
			if (roomClient == null)
			{
				return;
			}

			roomClient.bTranslateChat = (!roomClient.bTranslateChat);
			IVSettings vSettings = Vclient.VSettings.load(false);
			vSettings.IsTranslateChatEnabled = roomClient.bTranslateChat;
			vSettings.SaveSettings();

			m_settings?.setTranslateChatState(roomClient.bTranslateChat);
		}

		public void SetTranslateChatEnabled(bool translateChatEnabled)
		{
			if (roomClient == null)
			{
				return;
			}

			roomClient.bTranslateChat = translateChatEnabled;
		}

		public void SetShowEditWhiteboardButton(bool showEditWhiteboardButton)
		{
			m_isShowEditButtonEnabled = showEditWhiteboardButton;
			ShowEditWhiteboardButton();
		}

		public void OnToggleEnhancedCamera(bool aUseEnhancedCamera)
		{
			if (roomClient == null)
			{
				return;
			}
			// No in-memory flag is kept here; the choice is only saved, and only while a room
			// client exists.
			IVSettings vSettings = Vclient.VSettings.load(false);
			vSettings.IsEnhancedCameraEnabled = aUseEnhancedCamera;
			vSettings.SaveSettings();
		}

		public void PersistSnapshotResolution()
		{
			if (roomClient == null)
			{
				return;
			}
			IVSettings vSettings = Vclient.VSettings.load(false);
			// Copies the current Settings.UseMaxResSnapshot value into the saved settings.
			vSettings.IsMaxSnapshotResEnabled = Settings.UseMaxResSnapshot;
			vSettings.SaveSettings();
		}

		public void OnChatLine(string author, string time, string text)
		{
			// Chat lines are laid out as "author   time" followed by the text on a new line.
			String displayStr = string.Format("{0}   {1}\n{2}", author, time, text);
			if (haveRoomPermission(RoomPermissions.ModifyTaskList))
			{
				// Users with the ModifyTaskList permission also forward the line to VisionAR
				// through the "VisionARChatLine" message.
				MessagingCenter.Send<App, string>((App)Xamarin.Forms.Application.Current, "VisionARChatLine", displayStr);
			}
			if (haveRoomPermission(RoomPermissions.ChatText))
			{
				// When the chat view is missing or hidden, users with chat permission see the line
				// as an info message and hear the ringtone if it is enabled.
				if ((chatView == null) || (!chatView.IsVisible))
				{
					ShowInfoMsg(displayStr, false);
					if (m_isRingtoneEnabled)
					{
						BaseDevice.CreateNewInstance().PlayRingtone();
					}
				}
			}
			if (chatView != null)
			{
				chatView.DelayScrollToEnd();
			}
		}

		public void OnChatLoaded()
		{
			if (chatView != null)
			{
				chatView.DelayScrollToEnd();
			}
		}

		public void OnChatModelChanged()
		{
			if ((chatView != null) && (roomClient != null))
			{
				chatView.SetModel(roomClient.chatModel);
			}
		}

		public void OnContentModelChanged()
		{
			if (contentView != null)
			{
				contentView.UpdateModel();
			}
		}

		public void OnModifyContentItem(DBItem dbitem, bool update)
		{
			// The task list rename check is independent of the chain below, which renames at most
			// one other view.
			if ((dbitem.type == CONTENT_TYPE.TaskList) && (taskView != null) && (taskView.m_itemId == dbitem.itemID))
			{
				taskView.SetTaskListName(dbitem.name);
			}
			if (dbitem.type == CONTENT_TYPE.Table)
			{
				if ((m_table != null) && (m_table.m_dbitem.itemID == dbitem.itemID))
				{
					m_table.RenameTable(dbitem.name);
				}
			}
			else if (dbitem.type == CONTENT_TYPE.Notes)
			{
				if ((m_notes != null) && (m_notes.m_dbitem.itemID == dbitem.itemID))
				{
					m_notes.SetName(dbitem.name);
				}
			}
			else if (dbitem.type == CONTENT_TYPE.HostedVideo)
			{
				if ((m_hostedVideo != null) && (m_hostedVideo.m_dbitem.itemID == dbitem.itemID))
				{
					m_hostedVideo.SetName(dbitem.name);
				}
			}
			else if (dbitem.type == CONTENT_TYPE.Profile)
			{
				if ((m_profileView != null) && (m_profileView.m_CID == dbitem.itemID))
				{
					m_profileView.SetName(dbitem.name);
				}
			}
			else if (dbitem.type == CONTENT_TYPE.WhiteboardJson)
			{
				if ((whiteboard != null) && (whiteboard.m_dbitem.itemID == dbitem.itemID))
				{
					whiteboard.SetName(dbitem.name);
				}
			}
			else
			{
				// For other types the URL view, local video file view and unknown-content view are
				// tried in that order, and only the first one showing this item is renamed.
				if ((m_urlView != null) && (m_urlView.m_CID == dbitem.itemID))
				{
					m_urlView.SetName(dbitem.name);
				}
				else if ((m_videoFileView != null) && (m_videoFileView.m_Cid == dbitem.itemID))
				{
					m_videoFileView.m_itemName = dbitem.name;
					m_videoFileView.RenameVideo(this, new EventArgs());
				}
				else if ((m_unknownContent != null) && (m_unknownContent.m_CID == dbitem.itemID))
				{
					m_unknownContent.SetName(dbitem.name);
				}
			}
		}

		public void OnModifyContentSubitem(DBSubItem subitem)
		{
			// A sub-item goes to every view showing its item, so the whiteboard and the task view
			// can both receive the same one.
			if ((whiteboard != null) && (whiteboard.GetItemId() == subitem.itemID))
			{
				whiteboard.LoadSubitem(subitem, false);
			}
			if ((taskView != null) && (taskView.m_itemId == subitem.itemID))
			{
				taskView.OnAddContentSubItem(subitem);
			}
		}

		public void OnModifyData(DBData data)
		{
			// Hosted video and URL views only get data while visible; the task view gets it
			// whenever it exists.
			if (m_hostedVideo.IsVisible)
			{
				m_hostedVideo.OnModifyData(data);
			}
			if (taskView != null)
			{
				taskView.OnModifyData(data);
			}
			if (m_urlView.IsVisible)
			{
				m_urlView.OnModifyData(data);
			}
		}

		public ulong GetAudioGaps()
		{
			// Always reports zero audio gaps.
			return 0;
		}

		public void OnAudio(ObjectMsg msg)
		{
			// Audio arriving while no audio instance exists is dropped.
			if (m_iAudio != null)
			{
				m_iAudio.PlayAudioMsg(msg);
			}
		}

		public void OnRecvTextNotes(Guid dataID, byte[] buf)
		{
			if (m_notes != null)
			{
				m_notes.SetData(dataID, buf);
			}
		}
		
		public void OnSyncTaskListStep(Guid stepId)
		{
			// The step is kept even when no task view exists; with a task view, it is also shown
			// and sent to VisionAR.
			currentTaskListStep = stepId;
			if (taskView != null)
			{
				taskView.setStep(stepId);
				SendTaskViewToVisionAR(true);	//SEND Task List Step View
			}
		}

		public void OnHandUp(ulong uid)
		{
			if (roomClient == null)
			{
				return;
			}

			// Hand raising is ignored entirely on VRG devices.
			if (Util.IsVRG)
			{
				return;
			}

			if (m_handsUpList == null)
			{
				m_handsUpList = new Dictionary<ulong, string>();
			}
			UserRecord userRecord = roomClient.FindUser(uid);
			// Only users with a non-empty display name are listed. Dictionary.Add throws an
			// ArgumentException if the same uid is added again before a hand-down removes it.
			if ((userRecord != null) && (userRecord.displayName.Length > 0))
			{
				m_handsUpList.Add(uid, userRecord.displayName);
			}
			if (m_handsUpView != null)
			{
				m_handsUpView.Update(m_handsUpList);
				// Wearables show a message instead of the panel, to managers and to the user whose
				// hand went up. Elsewhere managers get the hands-up panel on top, and other users
				// see a message only for their own hand.
				if (App.IsWearable())
				{
					if ((userRecord != null) && ((uid == roomClient.userRecord.userId) ||
						haveRoomPermission(RoomPermissions.ManageMembers)))
					{
						ShowInfoMsg(String.Format(MiroBex.Resx.AppResources.Label_HandUpName, userRecord.displayName), true);
					}
				}
				else
				{
					if (haveRoomPermission(RoomPermissions.ManageMembers))
					{
						(Content as RelativeLayout).RaiseChild(m_handsUpView);
						m_handsUpView.Show();
					}
					else
					{
						if (uid == roomClient.userRecord.userId)
						{
							ShowInfoMsg(String.Format(MiroBex.Resx.AppResources.Label_HandUpName, userRecord.displayName), true);
						}
					}
				}
			}
		}

		public void OnHandDown(ulong uid)
		{
			if (roomClient == null)
			{
				return;
			}

			if (Util.IsVRG)
			{
				return;
			}

			if ((m_handsUpList != null) && m_handsUpList.ContainsKey(uid))
			{
				m_handsUpList.Remove(uid);
			}
			if (m_handsUpView != null)
			{
				m_handsUpView.Update(m_handsUpList);
				// The panel is hidden once no raised hands are left.
				if ((m_handsUpList == null) || (m_handsUpList.Count == 0))
				{
					m_handsUpView.Hide();
				}
			}
			// The local raised-hand flag is cleared only when the lowered hand is this user's own.
			if (uid == roomClient.userRecord.userId)
			{
				m_isMyHandUp = false;
			}
		}

		public void OnAllHandsDown()
		{
			if (Util.IsVRG)
			{
				return;
			}

			m_isMyHandUp = false;
			if (m_handsUpList != null)
			{
				m_handsUpList.Clear();
			}
			if (m_handsUpView != null)
			{
				m_handsUpView.Update(m_handsUpList);
				m_handsUpView.Hide();
			}
		}

		public void OnFolderChanged(Guid folderId)
		{
			if (contentView != null)
			{
				contentView.OnFolderChanged(folderId);
			}
		}

		public void CloseLocalVideo()
		{
			// Playback is paused and the video control buttons hidden before the window is looked
			// for.
			m_videoPlaying = false;
			m_videoFileView?.PauseVideo(this, new EventArgs());
			m_startVideoButton.ImageSource = "forwardBlack.png";
			m_startVideoButton.IsVisible = false;
			m_restartVideoButton.IsVisible = false;
			m_closeVideoButton.IsVisible = false;
			View newFullscreenView = m_fullscreenView;
			VideoWhiteboard windowToRemove = null;
			bool foundVideoFile = false;
			// Looks for the floating window that wraps a local video file; other video windows are
			// passed over.
			foreach (View wbView in floatingViews)
			{
				if (wbView is VideoWhiteboard vwb)
				{
					windowToRemove = vwb;
					if (vwb.BottomView() is VideoFileView)
					{
						foundVideoFile = true;
						break;
					}
				}
			}
			// Reset on each call, and set again only when the removed window was full screen, so
			// the next local video can take the full screen back.
			m_wasFullScreenView = false;
			if (foundVideoFile)
			{
				floatingViews.Remove(windowToRemove);
				if (windowToRemove == m_fullscreenView)
				{
					m_wasFullScreenView = true;
					newFullscreenView = null;
					// When the closed video held the full screen, it goes to the whiteboard (with
					// input re-enabled) if that is visible, otherwise to the first remaining
					// floating window, otherwise to none.
					if (whiteboard.IsVisible)
					{
						newFullscreenView = whiteboard;
						whiteboard.AllowInput(true);
					}
					else if (floatingViews.Count > 0)
					{
						newFullscreenView = floatingViews[0];
					}
				}
				(Content as RelativeLayout).Children.Remove(windowToRemove);
				windowToRemove.Dispose();
				windowToRemove = null;
				m_videoFileView = null;

				SetFullScreenWidget(newFullscreenView);
			}
		}

		public void PlayLocalVideo(string itemName, string fileName, Guid _id)
		{
			// The wrapper gets the same tap, shared double-tap and pinch-pan handling as remote
			// video windows.
			m_videoFileView = new VideoFileView(itemName, fileName, _id);
			VideoWhiteboard vwb = new VideoWhiteboard(m_videoFileView, roomClient, 0, 0);

			floatingViews.Add(vwb);
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (s, e) =>
			{
				OnViewTapped(s, e);
			};
			vwb.GestureRecognizers.Add(tapGestureRecognizer);
			vwb.GestureRecognizers.Add(m_whiteboardDoubleTapGR);
			vwb.Handler = new PinchPanHelper(this, vwb);

			VideoWhiteboard myVwb = GetMyVideoWhiteboard();

			View newFullscreenView = m_fullscreenView;

			// Full screen goes to the new video if the last closed local video had it. Otherwise,
			// while the whiteboard is hidden, it goes to the new video when nothing is full screen
			// or when the full-screen view is this user's own video window.
			if (m_wasFullScreenView)
			{
				newFullscreenView = vwb;
			}
			else if (!whiteboard.IsVisible)
			{
				if ((newFullscreenView == null) || (newFullscreenView == myVwb))
				{
					newFullscreenView = vwb;
				}
				if (floatingViews.Count < 1)
				{
					newFullscreenView = vwb;
				}
			}
			SetFullScreenWidget(newFullscreenView);
			vwb.IsVisible = true;
			m_videoFileView.IsVisible = true;
		}

		public void OnStartVideo(ushort streamId, ulong userId, StreamType type, MediaCodec codecType, string username, int w, int h)
		{
			// Cleared first, so the check below only picks a full-screen view from the current
			// full-screen state.
			m_wasFullScreenView = false;
			// Streams in a codec the device cannot handle are ignored.
			if (!BaseDevice.CreateNewInstance().IsCodecSupported(codecType, false))
			{
				return;
			}
			Console.WriteLine("OnStartVideo streamId = {0}, user = {1}, type = {2}, codec = {3}, w = {4}, h = {5} ", streamId, userId, type, codecType, w, h);
			if (type == StreamType.Video)
			{
				// A new camera stream replaces any paused-video placeholder for the same user.
				RemovePausedVideo(userId);
			}
			// A window already open for this stream and user is kept, and no second window is
			// made.
			if (GetVideoWhiteboard(streamId, userId) != null)
			{
				return;
			}
			// Missing sizes fall back to 640 by 480; for example 0 by 720 becomes 640 by 480.
			if ((w < 1) || (h < 1))
			{
				w = 640;
				h = 480;
			}
			VideoWhiteboard vwb = new VideoWhiteboard(new RemoteVideoView(userId, streamId,codecType, username, w, h, type), roomClient, userId, streamId);
			vwb.WidthRequest = w;
			vwb.HeightRequest = h;
			floatingViews.Add(vwb);
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (s, e) =>
			{
				OnViewTapped(s, e);
			};
			vwb.GestureRecognizers.Add(tapGestureRecognizer);
			vwb.GestureRecognizers.Add(m_whiteboardDoubleTapGR);
			vwb.Handler = new PinchPanHelper(this, vwb);

			VideoWhiteboard myVwb = GetMyVideoWhiteboard();

			View newFullscreenView = m_fullscreenView;

			// Same full-screen rules as PlayLocalVideo.
			if (m_wasFullScreenView)
			{
				newFullscreenView = vwb;
			}
			else if (!whiteboard.IsVisible)
			{
				if ((newFullscreenView == null) || (newFullscreenView == myVwb))
				{
					newFullscreenView = vwb;
				}
				if (floatingViews.Count < 1)
				{
					newFullscreenView = vwb;
				}
			}
			SetFullScreenWidget(newFullscreenView);
		}
	}
}
