/*
 * Shows the manager's rooms as a grouped, collapsible ListView and lets the user enter a room by
 * tapping it or by keyboard. UpdateList rebuilds the group models from m_manager.roomGroups and
 * m_manager.roomModel, then applies the favorites filter and restores collapsed groups. The
 * favorites filter and the collapsed group names persist in Application.Current.Properties, so
 * they survive restarts. For key handling, m_selectedItemGroupModel and m_selectedItemIdx track
 * the focused cell, and SetFocus seeds them before arrow keys can move anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Base;
using Vclient;
using MiroBex.Resx;
using MyRoomUtil;

namespace MiroBex
{
	public class RoomsListView : ContentView, IKeysGesturesHandler, IDisposable
	{
		/// <summary>
		/// Guards Dispose so its cleanup runs at most once.
		/// </summary>
		private bool disposedValue;
		private ManagerClient m_manager = null;
		private HomePage m_homePage = null;

		private ListView m_roomsList;
		private bool m_isShowOnlyFavorites = false;
		/// <summary>
		/// InitializeViewModel replaces this with a new sorted collection, so ItemsSource must be
		/// reassigned after it, which ApplyShowOnlyFavorites or ShowAllRooms does.
		/// </summary>
		private ObservableCollection<RoomGroupViewModel> m_allRooms;

		/// <summary>
		/// Only the first UpdateList reads the saved collapsed names; later calls take them from
		/// the live group models instead.
		/// </summary>
		private bool m_isFirstListChange = true;
		/// <summary>
		/// Holds group names, matched against GroupName, so a renamed group loses its collapsed
		/// state.
		/// </summary>
		private List<string> m_collapsedGroups = new List<string>();
		private RoomGroupViewModel m_selectedItemGroupModel = null;
		/// <summary>
		/// Index into m_selectedItemGroupModel: -1 means the group header cell, 0 and above a room
		/// within that group.
		/// </summary>
		private int m_selectedItemIdx = 0;

		public RoomsListView(ManagerClient aManager, HomePage aHomePage)
		{
			m_manager = aManager;
			m_homePage = aHomePage;

			this.BackgroundColor = Color.White;
			this.VerticalOptions = LayoutOptions.FillAndExpand;

			m_allRooms = new ObservableCollection<RoomGroupViewModel>();
			m_roomsList = new ListView()
			{
				BackgroundColor = Color.White,
				GroupHeaderTemplate = new DataTemplate(typeof(RoomsListGroupCell)),
				ItemTemplate = new DataTemplate(typeof(RoomsListCell)),
				SeparatorVisibility = SeparatorVisibility.None,
				HasUnevenRows = true,
				IsGroupingEnabled = true,
				IsPullToRefreshEnabled = false
			};
			// Clears the selection after each tap so no room row stays selected.
			this.m_roomsList.ItemTapped += (sender, e) =>
			{
				RoomViewModel curRoom = (RoomViewModel)(sender as ListView).SelectedItem;
				if (curRoom != null)
				{
					if (m_manager != null)
						this.EnterRoom(curRoom.roomRecord);
				}
				(sender as ListView).SelectedItem = null;
			};

			StackLayout stackLayout = new StackLayout();
			stackLayout.BackgroundColor = Color.White;
			stackLayout.Children.Add(m_roomsList);

			this.Content = stackLayout;


			// Paired with the Unsubscribe in Dispose; the message carries the room whose
			// isFavorite was already changed, and OnFavoriteStatusChanged forwards it to the
			// server.
			MessagingCenterX.Subscribe<App, RoomViewModel>(this, "RoomFavoriteStausChanged", (sender, arg) =>
			{
				if (arg != null)
				{
					var rm = arg as RoomViewModel;
					this.OnFavoriteStatusChanged(rm);
				}
			});

			// When Util.IsVRG is set, the saved filter is ignored and m_isShowOnlyFavorites stays
			// false.
			if (!Util.IsVRG && Application.Current.Properties.ContainsKey("ShowOnlyFavoriteRooms"))
			{
				m_isShowOnlyFavorites = (bool)Application.Current.Properties["ShowOnlyFavoriteRooms"];
				Logger.DLog($"RoomsListView - get app setting m_isShowOnlyFavorites = {m_isShowOnlyFavorites} ");
			}
		}

		public string Title()
		{
			string title_Name = "";
			// Returns an empty title when the organization name is empty; otherwise the name plus
			// the localized rooms title, separated by a space.
			if (m_manager.userRecord.organizationName.Length > 0)
			{
				title_Name = m_manager.userRecord.organizationName + " " + AppResources.Title_Rooms;
			}
			Logger.DLog($"Rooms List view - title = {title_Name}");
			return title_Name;
		}

		public void UpdateList()
		{
			Logger.DLog($"RoomsListView: UpdateList");
			// Blocks input while the models are rebuilt; the selection is reset because the old
			// models are about to be discarded.
			this.m_roomsList.InputTransparent = true;
			m_selectedItemGroupModel = null;
			this.m_roomsList.SelectedItem = null;

			if (m_isFirstListChange == true)
			{
				m_isFirstListChange = false;
				m_collapsedGroups.Clear();

				// SaveCollapsedGroupList stores the names joined with commas, so "A,B" splits back
				// into A and B.
				if (Application.Current.Properties.ContainsKey("CollapsedRoomGroups"))
				{
					string prop = Application.Current.Properties["CollapsedRoomGroups"] as string;
					m_collapsedGroups = prop.Split(',').ToList<string>();
				}
			}
			else
			{
				// Captured before InitializeViewModel, which clears m_allRooms and creates fresh
				// group models.
				m_collapsedGroups.Clear();
				foreach (RoomGroupViewModel grpModel in m_allRooms)
				{
					if (grpModel.IsExpanded == false)
						m_collapsedGroups.Add(grpModel.GroupName);
				}
			}

			this.InitializeViewModel();

			this.ApplyShowOnlyFavorites();

			// Applied after the filter has set ItemsSource; GetRoomGroup takes the first group
			// with the matching name, and names with no group are skipped.
			if (m_collapsedGroups.Count > 0)
			{
				foreach (string name in m_collapsedGroups)
				{
					RoomGroupViewModel grpModel = GetRoomGroup(name);
					if (grpModel != null)
						grpModel.IsExpanded = false;
				}
			}

			this.m_roomsList.InputTransparent = false;
		}

		public void EnterRoom(RoomRecord roomRecord)
		{
			Logger.DLog($"RoomsListView: EnterRoom - roomId[{roomRecord.rid}]");

			// ROOMS entries enter by room id with the old room token; every other type enters by
			// key, which is kept in CurrentRoomKey. Both paths reset chatBuddyId and set the room
			// type to SES.
			if (roomRecord != null)
			{
				if (roomRecord.enterRoomType == RoomRecord.VREnterRoomType.ROOMS)
				{
					m_manager.userRecord.roomEnterType = Util.RoomEnterType.RESERVE;
					m_manager.userRecord.roomType = Util.RoomType.SES;
					m_manager.userRecord.chatBuddyId = 0;
					m_manager.userRecord.CurrentRoomKey = "";
					m_manager.SendEnterRoom(0, roomRecord.rid, m_manager.userRecord.OldRoomToken);
				}
				else
				{
					Logger.DLog($"RoomsListView: EnterRoom - room key[{roomRecord.enterRoomKey}]");
					m_manager.userRecord.roomEnterType = Util.RoomEnterType.ENTERKEY;
					m_manager.userRecord.roomType = Util.RoomType.SES;
					m_manager.userRecord.chatBuddyId = 0;
					m_manager.userRecord.CurrentRoomKey = roomRecord.enterRoomKey;
					m_manager.SendEnterByKey(0, roomRecord.enterRoomKey, m_manager.userRecord.OldLogonToken, m_manager.userRecord.OldRoomToken);
				}
			}
		}

		public bool IsShowOnlyFavorites()
		{
			return m_isShowOnlyFavorites;
		}

		public void ToggleShowOnlyFavorites()
		{
			// Persists first, then reapplies; if favorites are turned on but none exist,
			// HandleNoFavorites turns the setting back off.
			this.SetShowOnlyFavorites(!m_isShowOnlyFavorites);
			this.ApplyShowOnlyFavorites();
		}

		public void ExpandCollapseAllGroups(bool isExpandAll)
		{
			// Covers every group, including ones hidden by the favorites filter.
			foreach (RoomGroupViewModel grpModel in m_allRooms)
			{
				grpModel.IsExpanded = isExpandAll;
			}
		}

		public void OnDisappearing()
		{
			SaveCollapsedGroupList();
		}

		private void SetShowOnlyFavorites(bool isShowOnlyFavs)
		{
			m_isShowOnlyFavorites = isShowOnlyFavs;
			Application.Current.Properties["ShowOnlyFavoriteRooms"] = m_isShowOnlyFavorites;
		}

		private void ApplyShowOnlyFavorites()
		{
			Logger.DLog($"RoomsListView: ApplyShowOnlyFavorites: m_isShowOnlyFavorites? {m_isShowOnlyFavorites} ");

			if (m_isShowOnlyFavorites)
			{
				// Lazy query over m_allRooms; it is evaluated by Count, by the loop, and again by
				// the ListView.
				IEnumerable<RoomGroupViewModel> filteredRooms = m_allRooms.Where(g => g.HasFavorites());
				if (filteredRooms.Count() > 0)
				{
					foreach (RoomGroupViewModel grpModel in filteredRooms)
					{
						grpModel.IsShowOnlyFavorites = true;
						grpModel.ShowRooms(true);
					}

					// Nulling ItemsSource first forces the ListView to rebind even when the same
					// collection is assigned.
					m_roomsList.ItemsSource = null;
					m_roomsList.ItemsSource = filteredRooms;
				}
				else
				{
					this.HandleNoFavorites();
				}
			}
			else
			{
				this.ShowAllRooms();
			}
		}

		private void HandleNoFavorites()
		{
			Logger.DLog($"RoomsListView: HandleNoFavorites ");

			// Request hide to ask alert to avoid "Attempt to move an element retaining focus between containers."
			m_homePage.ShowPopUpDialog(AppResources.Label_ShowOnlyFavorites, AppResources.Label_NoFavoriteRooms + "\n" + AppResources.Label_DesignateFavoriteRoomInstructions, AppResources.Button_OK, "");

			// Set to false and show all rooms accordingly
			this.SetShowOnlyFavorites(false);
			// Defers ShowAllRooms to a later main-thread pass, after this call and the popup
			// request have returned.
			Task.Delay(0).ContinueWith((_) =>
			{
				Device.BeginInvokeOnMainThread(() => this.ShowAllRooms());
			});
		}

		private void ShowAllRooms()
		{
			Logger.DLog($"RoomsList.ShowAllRooms ");

			foreach (RoomGroupViewModel grpModel in m_allRooms)
			{
				grpModel.IsShowOnlyFavorites = false;
				grpModel.ShowRooms(false);
			}

			m_roomsList.ItemsSource = null;
			m_roomsList.ItemsSource = m_allRooms;

		}

		private void InitializeViewModel()
		{
			// Server groups come first. Each room in m_manager.roomModel then joins the group with
			// its roomGroupId, or, for an organization room with id 0, the group named by its
			// ownerDescription. Any remaining room goes to sysGrp.
			m_allRooms.Clear();

			foreach (RoomGroupRecord grouprRecord in m_manager.roomGroups)
			{
				RoomGroupViewModel grpModel = new RoomGroupViewModel();
				grpModel.GroupName = grouprRecord.groupName;
				grpModel.RoomGroupId = grouprRecord.groupId;

				foreach (var roomRecord in grouprRecord.rooms)
				{
					var roomModel = new RoomViewModel();
					roomModel.roomRecord = roomRecord;
					grpModel.AddRoom(roomModel);
				}
				m_allRooms.Add(grpModel);
			}

			RoomGroupViewModel sysGrp = new RoomGroupViewModel();
			sysGrp.RoomGroupId = 0;
			sysGrp.GroupName = AppResources.Title_Rooms;
			foreach (RoomViewModel room in m_manager.roomModel)
			{
				RoomGroupViewModel grpModel = null;
				if (room.roomRecord.roomGroupId != 0)
				{
					// sysGrp is not in m_allRooms yet, so a room whose roomGroupId matches no
					// server group falls through to sysGrp.
					grpModel = GetRoomGroup(room.roomRecord.roomGroupId);
				}
				else
				{
					if (room.roomRecord.IsOrganizationRoom())
					{
						// An organization room whose owner description equals an existing group's
						// name joins that group; otherwise a new group with id 0 is created once
						// and reused by later rooms with the same owner.
						grpModel = GetRoomGroup(room.roomRecord.ownerDescription);
						if (grpModel == null)
						{
							// create another list based on owner description
							grpModel = new RoomGroupViewModel();
							grpModel.GroupName = room.roomRecord.ownerDescription;
							grpModel.RoomGroupId = 0;
							m_allRooms.Add(grpModel);
						}
					}
				}

				if (grpModel == null)
				{
					grpModel = sysGrp;
				}

				// Each placed room gets a new RoomViewModel wrapping the same record.
				grpModel.AddRoom(new RoomViewModel() { roomRecord = room.roomRecord });
			}

			// The natural comparer orders numbers by value, e.g. "Group 2" before "Group 10"; the
			// result is a new collection, not a reorder in place.
			m_allRooms = new ObservableCollection<RoomGroupViewModel>(m_allRooms.OrderBy(r => r.GroupName, new Util.NaturalStringComparer()));

			// Insert sysGrp after ordering by group names
			m_allRooms.Insert(0, sysGrp);
		}

		private RoomGroupViewModel GetRoomGroup(ulong id)
		{
			// Linear scan that returns the first match, or null when no group has the id.
			for (int i = 0; i < m_allRooms.Count; i++)
			{
				if (m_allRooms[i].RoomGroupId == id)
					return m_allRooms[i];
			}
			return null;
		}

		private RoomGroupViewModel GetRoomGroup(String name)
		{
			for (int i = 0; i < m_allRooms.Count; i++)
			{
				// Ordinal string equality; returns the first group with the name, or null.
				if (m_allRooms[i].GroupName == name)
					return m_allRooms[i];
			}
			return null;
		}

		private IList<RoomGroupViewModel> DisplayedGroups()
		{
			// Mirrors the filter used for ItemsSource so key navigation indexes match the
			// displayed groups. In favorites mode it returns a new list; otherwise it returns
			// m_allRooms itself.
			if (m_isShowOnlyFavorites)
				return m_allRooms.Where(g => g.HasFavorites()).ToList();
			return m_allRooms;
		}

		public void SaveCollapsedGroupList()
		{
			m_collapsedGroups.Clear();
			// Records every group, including groups currently hidden by the favorites filter.
			foreach (RoomGroupViewModel grpModel in m_allRooms)
			{
				if (grpModel.IsExpanded == false)
					m_collapsedGroups.Add(grpModel.GroupName);
			}

			String s = String.Join(",", m_collapsedGroups);
			Application.Current.Properties["CollapsedRoomGroups"] = s;

			// Work around UWP bug not storing object properties into LocalSettings to solve
			// not saving ShowRoomGroups.
			// See https://forums.xamarin.com/discussion/comment/365610/ - regression in Xamarin.Forms 3.3.
			Application.Current.SavePropertiesAsync();
		}

		#region Event Handlers

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// dispose managed state (managed objects)
					try
					{
						m_manager = null;
						m_roomsList.ItemsSource = null;
						m_allRooms.Clear();
						m_allRooms = null;
						
						MessagingCenterX.Unsubscribe<App, RoomViewModel>(this, "RoomFavoriteStausChanged");
					}
					catch (Exception e)
					{
						Logger.DLog($"{e.GetType().Name}: {e.Message}");
					}
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		private void OnFavoriteStatusChanged(RoomViewModel rmViewModel)
		{
			// The list stays input-transparent until the next UpdateList finishes, since that is
			// the only place that clears it.
			this.m_roomsList.InputTransparent = true;

			m_manager.SendChangeRoomFavoriteStatus(rmViewModel.roomRecord.rid, rmViewModel.roomRecord.isFavorite);
			m_homePage.ShowInfoMsg(AppResources.Label_SavingFavoriteStatus);
		}

		#endregion


		#region IKeysGesturesHandler interface methods

		// Set focus on the first cell of the group expanded
		public void SetFocus()
		{
			// Does nothing unless focus state is shown.
			if (!App.IsShowFocusState)
			{
				return;
			}

			Logger.DLog($"RoomsListView.SetFocus");

			// Prefers the first room of the first expanded, non-empty displayed group. Otherwise
			// it falls back to the first group's header with index -1. With no groups, nothing is
			// selected and m_selectedItemGroupModel stays null.
			if (this.m_roomsList.SelectedItem == null)
			{
				// Only set focus if no item as yet
				IList<RoomGroupViewModel> groups = this.DisplayedGroups();
				for (int i=0,count=groups.Count; i<count; i++)
				{
					var grpModel = groups[i];
					if (grpModel.IsExpanded == true && grpModel.Count > 0)
					{
						// Found expanded group, set focus to first cell
						m_selectedItemGroupModel = grpModel;
						m_selectedItemIdx = 0;

						RoomViewModel roomModel = grpModel[0];
						Logger.DLog($"RoomsListView.SetFocus: room name = {roomModel.Name} ");
						roomModel.IsSelected = true;
						this.m_roomsList.SelectedItem = roomModel;
						break;
					}
				}

				if (this.m_roomsList.SelectedItem == null && groups.Count > 0)
				{
					// No expanded group, select first group
					RoomGroupViewModel grpModel = groups[0];
					grpModel.IsSelected = true;
					this.m_roomsList.SelectedItem = grpModel;
					m_selectedItemGroupModel = grpModel;
					m_selectedItemIdx = -1;

					Logger.DLog($"RoomsListView.SetFocus: group name = {grpModel.GroupName} ");
				}
			}
		}


		public bool OnKeyPressedEvent(KeyCode keyCode)
		{
			Logger.DLog($"RoomsListView.OnKeyPressedEvent: keyCode = {keyCode} ");

			// With no focus yet, the first key only sets focus and is consumed.
			if (m_selectedItemGroupModel == null)
			{
				this.SetFocus();
				return true;
			}

			// ENTER enters the selected room, or toggles expansion when a group header is
			// selected.
			if (keyCode == KeyCode.ENTER)
			{
				var roomModel = this.m_roomsList.SelectedItem as RoomViewModel;
				if (roomModel != null)
				{
					if (m_manager != null)
					{
						Logger.DLog($"RoomsListView.OnKeyPressedEvent: enter room[{roomModel.Name}] ");
						this.EnterRoom(roomModel.roomRecord);
					}
				}
				else
				{
					var grpModel = this.m_roomsList.SelectedItem as RoomGroupViewModel;
					if (grpModel != null)
					{
						grpModel.IsExpanded = !grpModel.IsExpanded;
					}
				}
				return true;
			}

			// Shift key up and down by one cell, could be the group cell or a member room cell
			int nextIdx = m_selectedItemIdx;
			RoomGroupViewModel nextGroup = null;
			IList<RoomGroupViewModel> groups = this.DisplayedGroups();

			// On a header, keys other than DOWN, RIGHT, UP and LEFT leave nextGroup null, so the
			// method clears the selection and returns false.
			if (m_selectedItemIdx < 0)
			{
				// On the group or all rooms group cell
				if (keyCode == KeyCode.DOWN || keyCode == KeyCode.RIGHT)
				{
					// Move to first room cell of the group, if any
					if (m_selectedItemGroupModel.Count > 0)
					{
						nextGroup = m_selectedItemGroupModel;
						nextIdx = 0;
					}
					else
					{
						// No rooms, move to next group cell
						int idx = groups.IndexOf(m_selectedItemGroupModel);
						idx++;
						if (idx >=0 && idx < groups.Count)
						{
							nextGroup = groups[idx];
							nextIdx = -1;
						}
					}
				}
				else if (keyCode == KeyCode.UP || keyCode == KeyCode.LEFT)
				{
					// Move to last room cell of the previous group, if any
					// First check if it has rooms, unlike what the emulator sends, here we get another event when
					// we hit the group cell (as we move up, down was just the press)
					int idx = groups.IndexOf(m_selectedItemGroupModel);
					idx--;
					if (idx >= 0 && idx < groups.Count)
					{
						nextGroup = groups[idx];
						nextIdx = -1;
						// Moving up lands on the last room of the previous group, or on its header
						// if the group is empty. A collapsed group holds no rooms, so it counts as
						// empty.
						if (nextGroup.Count > 0)
						{
							nextIdx = nextGroup.Count - 1;
						}
					}
				}
			}
			else // On a room cell
			{
				// On a room cell, any key other than DOWN or RIGHT moves up. For example, at index
				// 2 of a three-room group, DOWN gives 3, which is not below Count, so the next
				// group's header is chosen, or null after the last group.
				if (keyCode == KeyCode.DOWN || keyCode == KeyCode.RIGHT)
					nextIdx = m_selectedItemIdx + 1;
				else
					nextIdx = m_selectedItemIdx - 1;

				nextGroup = m_selectedItemGroupModel;

				if (nextIdx < 0)
				{
					// Next should be the group cell
					nextGroup = m_selectedItemGroupModel;
					nextIdx = -1;
				}
				else if (nextIdx >= m_selectedItemGroupModel.Count)
				{
					// Next should be the next group cell
					int idx = groups.IndexOf(m_selectedItemGroupModel);
					idx++;
					if (idx >= 0 && idx < groups.Count)
					{
						nextGroup = groups[idx];
						nextIdx = -1;
					}
					else
					{
						nextGroup = null;
					}
				}
			}

			// Clears IsSelected on the old model, whether it was a room or a header.
			var curRoom = this.m_roomsList.SelectedItem as RoomViewModel;
			if (curRoom != null)
			{
				curRoom.IsSelected = false;
			}
			else
			{
				var curGroup = this.m_roomsList.SelectedItem as RoomGroupViewModel;
				if (curGroup != null)
				{
					curGroup.IsSelected = false;
				}
			}

			// Always clear out first 
			this.m_roomsList.SelectedItem = null;

			if (nextGroup == null)
			{
				// Let UI handle it
				Logger.DLog($"RoomsListView.OnKeyPressedEvent: return false ");
				// The stored group and index are left unchanged, while SelectedItem is now null.
				return false;
			}

			// We now have the new selected item
			m_selectedItemGroupModel = nextGroup;
			m_selectedItemIdx = nextIdx;

			if (m_selectedItemIdx >= 0)
			{
				var roomModel = m_selectedItemGroupModel[m_selectedItemIdx];
				Logger.DLog($"RoomsListView.OnKeyPressedEvent: new select room name = {roomModel.Name} ");
				roomModel.IsSelected = true;
				this.m_roomsList.SelectedItem = roomModel;
			}
			else
			{
				// Compute the group index based on ListView index
				int selectedGrpIdx = 0;
				for (int i = 0, count = groups.Count; i < count; i++)
				{
					var grpModel = groups[i];

					if (grpModel == m_selectedItemGroupModel)
						break;

					selectedGrpIdx++;

					if (grpModel.IsExpanded == true)
					{
						selectedGrpIdx += grpModel.Count;
					}
				}

				Logger.DLog($"RoomsListView.OnKeyPressedEvent: new select group name = {m_selectedItemGroupModel.GroupName}, selectedGrpIdx = {selectedGrpIdx} ");
				m_selectedItemGroupModel.IsSelected = true;
				m_selectedItemGroupModel.IndexInList = selectedGrpIdx;
				this.m_roomsList.SelectedItem = m_selectedItemGroupModel;
			}

			return true;
		}

		#endregion
	}
}
