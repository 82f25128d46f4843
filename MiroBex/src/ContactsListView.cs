using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using MyRoomUtil;
using MiroBex.Resx;
using Vclient;
using Base;

namespace MiroBex
{
	/// <summary>
	/// Contact list view bound to the manager's buddy record, one group per buddy group. The record
	/// is the source of truth and the view models are rebuilt or patched from it.
	/// </summary>
	public class ContactsListView : ContentView, IDisposable
	{
		
		#region private members

		private bool disposedValue = false;

		private ManagerClient m_manager = null;
		private HomePage m_homePage = null;

		private ObservableCollection<ContactGroupViewModel> m_contactModel = null;
		private ListView m_contactsList;

		#endregion

		
		#region constructors

		public ContactsListView(ManagerClient aManager, HomePage aHomePage)
		{
			VerticalOptions = LayoutOptions.FillAndExpand;

			// Get client data.
			m_manager = aManager;
			m_homePage = aHomePage;

			// Create the contact list model
			m_contactModel = new ObservableCollection<ContactGroupViewModel>();

			// Create the contact list viewer.
			m_contactsList = new ListView()
			{
				GroupHeaderTemplate = new DataTemplate(typeof(ContactsListGroupCell)),
				ItemTemplate = new DataTemplate(typeof(ContactListCell)),
				SeparatorVisibility = SeparatorVisibility.None,
				HasUnevenRows = true,
				IsGroupingEnabled = true
			};
			Content = m_contactsList;
		}

		#endregion

		#region private methods


		/// <summary>
		/// Save the collapsed list of collapsed buddy groups.
		/// </summary>
		void SaveCollapsedGroups()
		{
			// Each collapsed group id is followed by a comma, so the stored string is either empty
			// or ends in a trailing comma, e.g. groups 3 and 7 collapsed give "3,7,".
			string groups = "";
			for (int i = 0; i < m_manager.buddyRecord.buddyGroups.Count; i++)
			{
				BuddyGroup group = m_manager.buddyRecord.buddyGroups[i];
				if (!group.IsExpanded)
				{
					groups += group.groupId.ToString();
					groups += ",";
				}
			}
			// The stored list is rebuilt from the buddy record, so the record's expansion state
			// must be set before this is called.
			IVSettings settings = VSettings.load(false);
			settings.CollapsedGroups = groups;
			settings.SaveSettings();
		}

		/// <summary>
		/// Returns the view model whose GroupId matches, or null when the group is not in the
		/// current model.
		/// </summary>
		ContactGroupViewModel FindGroupItem(ulong aGroupId)
		{
			// find if we already have the group ID
			for (int i = 0; i < m_contactModel.Count; i++)
			{
				ContactGroupViewModel grp = m_contactModel[i];
				if (grp.GroupId == aGroupId)
				{
					return grp;
				}
			}
			return null;
		}

		// Update the contact list MODEL with the underlying manager's buddy record.
		private async Task<string> UpdateContactModel()
		{
			// Close any open swipe menu view, async.
			await SwipeMenuView.CloseSwipeMenuViewAsync();

			// Collapsed group ids, comma-terminated in the same format as SaveCollapsedGroups
			// writes, returned to the caller.
			string groupsStr = "";

			// clear the model
			m_contactModel.Clear();

			// Populate the contacts list MODEL.
			for (int i = 0; i < m_manager.buddyRecord.buddyGroups.Count; i++)
			{
				BuddyGroup bGroup = m_manager.buddyRecord.buddyGroups[i];

				// IsExpanded is copied before the pending-chat check below, which sets it again
				// when the group is forced open.
				ContactGroupViewModel grp = new ContactGroupViewModel()
				{
					GroupId = bGroup.groupId,
					GroupName = bGroup.groupName,
					IsExpanded = bGroup.IsExpanded
				};

				// Commands receive their group through the command parameter rather than capturing
				// grp, so the handler works with whichever view model the cell is bound to.
				grp.AddContactCommand = new Command((parameter) =>
				{
					ContactGroupViewModel gp = parameter as ContactGroupViewModel;
					if (gp != null)
					{
						Logger.DLog("Add contact to group[{0}] ", gp.GroupName);
						m_homePage.OnAddContact(gp.GroupId);
					}
				});

				grp.EditGroupCommand = new Command((parameter) =>
				{
					ContactGroupViewModel gp = parameter as ContactGroupViewModel;
					if (gp != null)
					{
						Logger.DLog("Edit Group[{0}] ", gp.GroupName);
						m_homePage.OnRenameContactGroup(gp.GroupId);
					}
				});

				grp.DeleteGroupCommand = new Command((parameter) =>
				{
					ContactGroupViewModel gp = parameter as ContactGroupViewModel;
					if (gp != null)
					{
						Logger.DLog("Delete Group[{0}] ", gp.GroupName);
						m_homePage.OnDeleteContactGroup(gp.GroupId);
					}
				});

				grp.ExpandCollapseGroupCommand = new Command(async (parameter) =>
				{
					ContactGroupViewModel cgvm = parameter as ContactGroupViewModel;
					if (cgvm != null)
					{
						// Close any open swipe menu view, async.
						await SwipeMenuView.CloseSwipeMenuViewAsync();

						Logger.DLog("Expand/Collapse Group[{0}], isExpand? {1} ", cgvm.GroupName, cgvm.IsExpanded);
						ToggleExpandCollapse(ref cgvm);
					}
				});

				// A pending chat forces the buddy group open in the record and ahead of the
				// collapse check. Otherwise its contacts would be left out and the pending flag
				// would never be shown.
				if (GroupHasPendingChats(bGroup.groupId))
				{
					// Always display groups that have pending chat requests.
					bGroup.IsExpanded = true;
					grp.IsExpanded = true;
				}

				// Collapsed groups are still added to the model, but with no contacts, so their
				// headers stay visible.
				if (!bGroup.IsExpanded)
				{
					// NOTE: a collapsed group will not have any contacts to receive
					//  updates from the buddylist server!
					//  So, only collapse groups that we don't need updates from.
					groupsStr += bGroup.groupId.ToString();
					groupsStr += ",";
				}
				else
				{
					// This is an expanded group. Populate it's ViewModel.
					PopulateGroupViewModel(ref grp, bGroup);
				}
				m_contactModel.Add(grp);
			}

			return groupsStr;
		}

		/// <summary>
		/// Expansion changes are written to the record and to settings before the view model is
		/// rebuilt. Collapsing leaves the group empty.
		/// </summary>
		void ToggleExpandCollapse(ref ContactGroupViewModel cgvm)
		{
			cgvm.IsExpanded = !cgvm.IsExpanded;

			// Set the expansion state of the buddy group.
			SetBuddyGroupExpanded(cgvm.GroupId, cgvm.IsExpanded);

			// Clear any buddies in the view model for this group.
			cgvm.Clear();

			// If the group is expanded, find and add existing buddies to view model.
			if (cgvm.IsExpanded == true)
			{
				PopulateGroupViewModel(ref cgvm);
			}
		}

		/// <summary>
		/// When bg is null the group is looked up by id. If it is not found, the view model is left
		/// as it is.
		/// </summary>
		void PopulateGroupViewModel(ref ContactGroupViewModel gView, BuddyGroup bg = null)
		{
			// If no buddy group was passed, find it in the collection.
			if (bg == null)
			{
				bg = m_manager.buddyRecord.FindBuddyGroup(gView.GroupId);
			}

			// Was the group found in the buddy list?
			if (bg != null)
			{
				// Populate the buddy group with issaved buddies.
				for (int j = 0; j < bg.buddies.Count; j++)
				{
					Buddy bud = bg.buddies[j];

					// Should this contact be displayed?
					if (m_manager.buddyRecord.ShowOfflineContacts || bud.presenceState == Base.Util.PresenceState.VPRESENCE_ONLINE)
					{
						ContactItemView cv = new ContactItemView()
						{
							BuddyId = bud.buddyId,
							BuddyGroupId = bud.groupId,
							Name = bud.displayName,
							Icon = bud.statusIconString,
							IsPending = (bud.pendingState != Base.Util.PendingBuddyState.VPEND_NONE),
							HasPendingChat = (bud.pendingChat == 1)
						};

						cv.ChatCommand = new Command(async (parameter) =>
						{
							ContactItemView civ = parameter as ContactItemView;
							if (civ != null)
							{
								// Close any open swipe menu view, async.
								await SwipeMenuView.CloseSwipeMenuViewAsync();

								// A buddy id of 0 is treated as no buddy, and nothing happens.
								if (civ.BuddyId != 0)
								{
									Buddy b = m_manager.buddyRecord.FindBuddy(civ.BuddyId);
									// enter private chat with this buddy
									if (b != null)
									{
										m_homePage.ShowInfoMsg(String.Format(AppResources.Label_EnteringChat, civ.Name));
										EnterChatRoom(b.chatRoomId, b.buddyId);

										// Clear pending chat flag.
										civ.HasPendingChat = false;
										// The pending flag is cleared in both the view item and
										// the buddy record, so the next rebuild does not bring it
										// back.
										b.pendingChat = 0;
									}
								}
							}
						},
						(parameter) =>
						{
							// Chat and profile are disabled while the contact itself is still
							// pending.
							bool ok = false;
							ContactItemView civ = parameter as ContactItemView;
							if (civ != null)
							{
								ok = (civ.IsPending == false);
							}
							return ok;
						});

						cv.OpenProfileCommand = new Command((parameter) =>
						{
							ContactItemView civ = parameter as ContactItemView;
							if (civ != null)
							{
								Logger.DLog("Show profile view for {0} ", civ.Name);
								m_homePage.ShowContactDialog(civ.BuddyId);
							}
						},
						(parameter) =>
						{
							bool ok = false;
							ContactItemView civ = parameter as ContactItemView;
							if (civ != null)
							{
								ok = (civ.IsPending == false);
							}
							return ok;
						});

						cv.DeleteContactCommand = new Command((parameter) =>
						{
							ContactItemView civ = parameter as ContactItemView;
							if (civ != null)
							{
								Logger.DLog("Delete contact {0} ", civ.Name);
								m_homePage.OnDeleteContact(civ.BuddyId);
							}
						});

						if (m_manager.buddyRecord.ShowContactPictures == true)
						{
							// Show picture
							if (bud.imageSize > 0)
							{
								cv.Picture = ImageSource.FromStream(() => new MemoryStream(bud.imageBuf));
							}
						}
						else
						{
							// Show blank
							byte[] noPic = { };
							cv.Picture = ImageSource.FromStream(() => new MemoryStream(noPic));
						}
						// A pending contact shows a label suffix and no status icon, and IsPending
						// is set again here.
						if (bud.pendingState == Base.Util.PendingBuddyState.VPEND_PENDING)
						{
							cv.Name = bud.displayName + " " + AppResources.Label_Pending;
							cv.Icon = "";
							cv.IsPending = true;
						}
						gView.Add(cv);
					}
				}
			}
		}
		#endregion

		#region public methods

		public void SetBuddyGroupExpanded(ulong aBuddyGroupId, bool aIsExpanded)
		{
			m_manager.buddyRecord.SetBuddyGroupExpanded(aBuddyGroupId, aIsExpanded);

			// Save changes.
			SaveCollapsedGroups();
		}

		public void ExpandAllBuddyGroups()
		{
			m_manager.buddyRecord.ExpandAllBuddyGroups();

			// Populate any buddies in the expanded buddy groups.
			for (int i = 0; i < m_contactModel.Count; i++)
			{
				ContactGroupViewModel grp = m_contactModel[i];
				// Only groups that were collapsed are filled, so groups that are already expanded
				// do not get duplicate contacts.
				if (grp.IsExpanded == false)
				{
					grp.IsExpanded = true;
					// Find and add existing buddies to view model.
					PopulateGroupViewModel(ref grp);
				}
			}

			// Save preferences.
			IVSettings settings = VSettings.load(false);
			// An empty string means no group is collapsed.
			settings.CollapsedGroups = "";
			settings.SaveSettings();
		}

		public void CollapseAllBuddyGroups()
		{
			m_manager.buddyRecord.CollapseAllBuddyGroups();

			// Collapse all buddygroup views
			string collapsedGroups = "";
			// Every group id is written, including groups that were already collapsed, because all
			// of them end up collapsed.
			for (int i = 0; i < m_contactModel.Count; i++)
			{
				ContactGroupViewModel grp = m_contactModel[i];
				collapsedGroups += grp.GroupId.ToString();
				collapsedGroups += ",";
				if (grp.IsExpanded == true)
				{
					grp.IsExpanded = false;
					grp.Clear();
				}
			}

			// Save preferences.
			IVSettings settings = VSettings.load(false);
			settings.CollapsedGroups = collapsedGroups;
			settings.SaveSettings();
		}

		/// <summary>
		/// This is async void, so callers cannot await it. Setting changes are saved after the
		/// model has been rebuilt.
		/// </summary>
		public async void ToggleShowOfflineContacts()
		{
			m_manager.buddyRecord.ToggleShowOfflineContacts();

			// HACK - to fix the listview refresh bug after update:
			// empty the list so the bound items source is cleared
			m_contactsList.ItemsSource = null;

			// Add any changes to the contacts list MODEL.
			await UpdateContactModel();

			// Save setting changes.
			IVSettings settings = VSettings.load(false);
			settings.ShowOfflineContacts = m_manager.buddyRecord.ShowOfflineContacts;
			settings.SaveSettings();

			// HACK - to fix the listview refresh bug after update:
			// populate the list bound items source
			m_contactsList.ItemsSource = m_contactModel;
		}
	
		public async void ToggleShowContactPictures()
		{
			m_manager.buddyRecord.ToggleShowContactPictures();

			// HACK - to fix the listview refresh bug after update:
			// empty the list so the bound items source is cleared
			m_contactsList.ItemsSource = null;

			// Add any changes to the contacts list MODEL.
			await UpdateContactModel();

			// Save setting changes.
			IVSettings settings = VSettings.load(false);
			settings.ShowContactPictures = m_manager.buddyRecord.ShowContactPictures;
			settings.SaveSettings();

			// HACK - to fix the listview refresh bug after update:
			// populate the list bound items source
			m_contactsList.ItemsSource = m_contactModel;
		}

		public async void UpdateList()
		{
			// Empty the list so that all the items in the
			// view and model are cleared.
			m_contactsList.ItemsSource = null;

			// Update the model from manager data.
			await UpdateContactModel();

			// Create new items for the contacts list.
			m_contactsList.ItemsSource = m_contactModel;
		}

		/// <summary>
		/// Reads the record, not the view model, so contacts in collapsed groups are also checked.
		/// </summary>
		private bool GroupHasPendingChats(ulong groupId)
		{
			bool pchat = false;
			BuddyGroup bg = m_manager.buddyRecord.FindBuddyGroup(groupId);
			if (bg != null)
			{
				for (int j = 0; j < bg.buddies.Count; j++)
				{
					if (bg.buddies[j].pendingChat == 1)
					{
						pchat = true;
						break;
					}
				}
			}

			Logger.DLog("ContactsListView - group[{0}] has pending chats? {1} ", groupId, pchat);
			return pchat;
		}

		public bool HasPendingChats()
		{
			// See if any buddy group has pending chats.
			bool pchat = false;
			for (int i = 0; i < m_contactModel.Count; i++)
			{
				ContactGroupViewModel grp = m_contactModel[i];
				if (GroupHasPendingChats(grp.GroupId))
				{
					pchat = true;
					break;
				}
			}

			Logger.DLog("ContactsListView: has pending chats? {0} ", pchat);
			return pchat;
		}

		public void ClearPendingChat(ulong aChatBuddyId)
		{
			Buddy buddy = m_manager.buddyRecord.FindBuddy(aChatBuddyId);
			if (buddy != null)
			{
				buddy.pendingChat = 0;

				ContactGroupViewModel grp = FindGroupItem(buddy.groupId);
				// Only expanded groups hold contact items. For collapsed groups, only the record
				// is updated.
				if (grp != null && grp.Count > 0)
				{
					IEnumerable<ContactItemView> contacts = grp.Where(r => r.BuddyId == aChatBuddyId);
					if (contacts != null && contacts.Count() > 0)
					{
						ContactItemView civ = contacts.First();
						Logger.DLog("ContactsListView - clear pending chat for user[{0}] ", aChatBuddyId);
						civ.HasPendingChat = false;
					}
				}
			}
		}

		// Enter a chat room.
		void EnterChatRoom(ulong aChatRoomId, ulong aChatBuddyId)
		{
			Logger.DLog("ContactsListView: EnterChatRoom - roomId[{0}]", aChatRoomId);

			// store settings prior to actual chatroom entry
			m_manager.userRecord.roomEnterType = Base.Util.RoomEnterType.VROOM_ENTER_NORMAL;
			m_manager.userRecord.chatBuddyId = aChatBuddyId;
			// Set the room type so the room window will display
			// the correct MsgType_xxx_ENTER_ROOM response message.
			m_manager.userRecord.roomType = Base.Util.RoomType.VROOM_TYPE_PRIVATE;

			m_manager.SendEnterRoom(0, aChatRoomId, m_manager.userRecord.OldRoomToken);
		}

		#endregion

		#region Dispose methods

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// Only the manager reference is dropped. Commands already created still hold
					// this view.
					m_manager = null;
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
		}

		#endregion
	}
}
