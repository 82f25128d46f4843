/*
 * Builds a modal overlay where the user picks an invitee, either by tapping a contact in a grouped
 * list or by typing an email address, and then may choose a role for that invitee. The constructor
 * lays out the view and starts a one-shot loading timer. A later SetContacts call stops that timer
 * and fills the list from a tree of contact groups; if the timer fires first, the view switches to
 * the no-contacts message. A tap or a valid email is reported through ContactSelected or
 * EmailAddressEntered and remembered. The host then supplies roles with SetInviteRoles and calls
 * ShowRolesSelectionDlg, whose outcome comes back through RoleSelected. UpdateMyRoomContacts
 * refreshes the MyRoom group while keeping the current selection, and Close resets the invitee
 * state and raises Closed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Threading;
using Base;
using MiroBex.Resx;
using Vclient;
using Xamarin.Forms;

namespace MiroBex
{


    /// <summary>
    /// Holds the invitee state shared by its handlers: m_selectedContact or m_enteredEmail names
    /// the current invitee, m_inviteRoles feeds the role dialog, and SendRoleSelectedEvent clears
    /// the invitee after each role result.
    /// </summary>
    public class InviteToRoomDialog : ContentView
    {
        /// <summary>
        /// Seconds to wait for SetContacts before showing the no-contacts message. The constructor
        /// also uses its value, 10, as the phone padding and tablet spacing of the email row.
        /// </summary>
        private const int M_TIME_LIMIT_LOADING = 10;

        /// <summary>
        /// One-shot timer created only in the constructor. It is set to null once stopped and never
        /// recreated, so the loading timeout covers only the first load of each instance.
        /// </summary>
        private Timer m_gettingContactsTimer;
        private Label m_gettingContactsMsg;
        private Label m_noContactsMsg;
        private ListView m_contactsList;
        private Entry m_entryEmailAddress;
        private Button m_btnNext;
        private Label m_invalidEmailMsg;

        private StackLayout m_contactsContainer;
        /// <summary>
        /// Created lazily by ShowRolesSelectionDlg and set back to null by
        /// OnRolesSelectionDlgClosed, so each showing gets a new dialog.
        /// </summary>
        private InviteRoleSelectionDialog m_rolesSeletionDlg;

        /// <summary>
        /// Reused across SetContacts calls and bound as ItemsSource, so UpdateMyRoomContacts can
        /// edit one group in place and the list follows the change.
        /// </summary>
        private ObservableCollection<GroupedInviteContactsModel> m_groupedContacts;
        private List<InviteRole> m_inviteRoles;
        /// <summary>
        /// When set, the tapped contact takes precedence over m_enteredEmail, both as the name
        /// shown in the role dialog and as the target of RoleSelected.
        /// </summary>
        private InviteContactModel m_selectedContact;
        private String m_enteredEmail = "";

        /// <summary>
        /// True only while UpdateMyRoomContacts runs. OnRolesSelectionDlgClosed reads it to tell a
        /// dialog closed by the refresh from one cancelled by the user, so that a refresh keeps the
        /// selection and the roles.
        /// </summary>
        private bool m_isUpdatingMyRoomContacts = false;

        #region Events/Args

        public event EventHandler Closed;
        /// <summary>
        /// Raised on a list tap, and again when UpdateMyRoomContacts re-selects the previously
        /// chosen contact.
        /// </summary>
        public event EventHandler<ContactSelectedEventArgs> ContactSelected;
        /// <summary>
        /// Raised only after the typed address passes the pattern check in OnNextClicked; RoleId is
        /// always empty here.
        /// </summary>
        public event EventHandler<EmailAddressEventArgs> EmailAddressEntered;
        /// <summary>
        /// Carries UserId 0 when the invitee is a typed email. RoleId and RoleName are empty when
        /// no roles exist or the dialog was cancelled.
        /// </summary>
        public event EventHandler<RoleEventArgs> RoleSelected;

        public class ContactSelectedEventArgs : EventArgs
        {
            public String Name;
            public String EmailAddress;
            public String Phone;
            public ulong UserId;
            public String RoleId;
        }

        public class EmailAddressEventArgs : EventArgs
        {
            public String EmailAddress;
            public String RoleId;
        }

        public class RoleEventArgs : EventArgs
        {
            public ulong UserId;
            public String EmailAddress;
            public String RoleId;
            public String RoleName;
        }

        #endregion

        public InviteToRoomDialog()
        {
            StyleId = "hf_yes_number";

            Label hdrLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = UiUtils.FontSizeLarge,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = AppResources.Label_InviteToRoom,
            };

            // The header close icon calls Close, which resets the invitee state and raises Closed.
            TapGestureRecognizer closeCmd = new TapGestureRecognizer();
            closeCmd.Tapped += (s, e) => { Close(); };

            Image hdrCloseBtn = UiUtils.CreateCloseBtnImage();
            hdrCloseBtn.StyleId = "hf_make_clickable|" + AppResources.Button_Cancel;
            hdrCloseBtn.GestureRecognizers.Add(closeCmd);

            StackLayout hdrContainer = new StackLayout {Orientation = StackOrientation.Horizontal, Children = {hdrLabel, hdrCloseBtn}, Padding = 0};

            // Starts disabled and gray. OnEmailTextChanged enables it and turns it green once the
            // entry holds any non-blank text.
            m_btnNext = new Button()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = UiUtils.imageBtnWidth,
                HeightRequest = UiUtils.imageBtnHeight,
                BackgroundColor = Color.Gray,
                CornerRadius = UiUtils.roundBtnRadius,
                ImageSource = "forwardArrowWhite.png",
                StyleId = AppResources.Button_Next,
                IsEnabled = false
            };
            m_btnNext.Clicked += OnNextClicked;

            m_entryEmailAddress = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Email,
                ReturnType = ReturnType.Next,
                PlaceholderColor = Color.LightGray,
                Placeholder = AppResources.Label_Email,
                StyleId = AppResources.Label_Email
            };
            // Replaces the Email keyboard set in the initializer. The keyboard in effect is
            // therefore the default one, with capitalization, spellcheck and suggestions all off.
            m_entryEmailAddress.Keyboard = Keyboard.Create(KeyboardFlags.None);
            m_entryEmailAddress.TextChanged += OnEmailTextChanged;

            m_invalidEmailMsg = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Red,
                FontAttributes = FontAttributes.Italic,
                Text = AppResources.Label_EnterValidEmail,
                IsVisible = false
            };

            // Horizontal padding of the email row: 20 on tablets and 10 elsewhere, the value of
            // the loading-limit constant.
            int leftRightMargins = Device.Idiom == TargetIdiom.Tablet ? 20 : M_TIME_LIMIT_LOADING;  //if in tablet
            StackLayout enterEmailContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 10,
                Padding = new Thickness(0, 10),
                Children = {
                    new StackLayout{ Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(leftRightMargins, 2),Spacing = (Device.Idiom == TargetIdiom.Tablet ? M_TIME_LIMIT_LOADING : 6),
                            Children = {m_entryEmailAddress, m_btnNext}},
                    m_invalidEmailMsg
                }};

            // contacts, or loading/no contacts message
            m_gettingContactsMsg = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Italic,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = AppResources.Label_GettingContacts
            };

            m_noContactsMsg = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Italic,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = AppResources.Label_NoContactsAvailable,
                IsVisible = false
            };

            m_contactsList = new ListView();

            m_contactsList.ItemTemplate = new DataTemplate(typeof(InviteContactsListItemCell));
            m_contactsList.GroupHeaderTemplate = new DataTemplate(typeof(InviteContactsListGroupCell));
            m_contactsList.IsGroupingEnabled = true;
            m_contactsList.SeparatorVisibility = SeparatorVisibility.Default;
            m_contactsList.HasUnevenRows = true;
            m_contactsList.IsVisible = false;

            m_contactsList.ItemTapped += OnContactTapped;

            m_contactsContainer = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Padding = 0,
                Children = { m_contactsList }
            };

            // Children are laid out in order: header, loading message, no-contacts message, list,
            // then the email row. SetContacts and OnLoadingTimeout switch the two messages and the
            // list on and off between them.
            StackLayout mainContainer = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White,
                Margin = Device.Idiom == TargetIdiom.Phone ? 10 : 20,
                Padding = 4,
                Children = {  hdrContainer, m_gettingContactsMsg, m_noContactsMsg, m_contactsContainer, enterEmailContainer}
            };

            RelativeLayout parentContainer = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = UiUtils.Black50transparency
            };
            // The white panel is placed at the origin with the parent's full width and height; its
            // Margin lets the half-transparent backdrop show around it.
            parentContainer.Children.Add(mainContainer,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));

            Content = parentContainer;

            // create timeout timer in case of error getting contacts
            TimerCallback state = new TimerCallback(OnLoadingTimeout);
            // Fires OnLoadingTimeout once, 10 seconds after construction; the period of -1 ms
            // turns off repeats.
            m_gettingContactsTimer = new Timer(state, null, TimeSpan.FromSeconds(M_TIME_LIMIT_LOADING), TimeSpan.FromMilliseconds(-1));
        }

        /// <summary>
        /// Replaces the whole list from a group tree. It stops the loading timer so the timer
        /// cannot later swap a filled list for the no-contacts message, rebuilds m_groupedContacts,
        /// and sizes the list container from the counts.
        /// </summary>
        public void SetContacts(InviteContactsGroup contactsGroup)
        {
            StopLoadingTimer();
            m_gettingContactsMsg.IsVisible = false;

            // reset current data
            m_contactsList.ItemsSource = null;
            // InsertContactGroup fills both counters through ref across its whole recursion.
            int contactCnt = 0, groupCnt = 0;

            // ItemsSource was detached just above, so the collection is cleared and refilled while
            // the list is unbound. It is bound again only when there are contacts.
            if (m_groupedContacts == null)
            {
                m_groupedContacts = new ObservableCollection<GroupedInviteContactsModel>();
            }
            else
            {
                m_groupedContacts.Clear();
            }
            
            InsertContactGroup(contactsGroup, ref contactCnt, ref groupCnt);

            // The list gets an explicit height. Each contact row counts the Medium plus Small font
            // sizes plus 25, and each group header counts the Large size plus 20. For example,
            // with Medium 16, Small 14 and Large 22, three contacts in two groups give 3 × 55 + 2
            // × 42 = 249.
            if (contactCnt > 0)
            {
                // round up contact list
                double contactsHeight = contactCnt * (Device.GetNamedSize(NamedSize.Medium, typeof(Label)) + Device.GetNamedSize(NamedSize.Small, typeof(Label)) + 25);

                m_noContactsMsg.IsVisible = false;
                m_contactsList.IsVisible = true;
                m_contactsList.ItemsSource = m_groupedContacts;
                double groupHdrHeight = groupCnt * (Device.GetNamedSize(NamedSize.Large, typeof(Label)) + 20);
                m_contactsContainer.HeightRequest = groupHdrHeight + contactsHeight;
            }
            else
            {
                // m_noContactsMsg is hidden again by a later SetContacts call that has
                // contacts.
                m_noContactsMsg.IsVisible = true;
                // An empty tree, or one whose groups hold no contacts, lands here, and ItemsSource
                // stays null.
                m_contactsList.IsVisible = false;
            }
        }

        /// <summary>
        /// Stores the list as given. Close and a cancelled role dialog set it back to null, and
        /// without a new call ShowRolesSelectionDlg then sends an empty role instead of opening the
        /// dialog.
        /// </summary>
        public void SetInviteRoles(List<InviteRole> roles)
        {
            m_inviteRoles = roles;
        }

        /// <summary>
        /// Items that are not contact models are ignored. The tap only records and reports the
        /// contact; any earlier typed email is left in place, but the contact takes precedence
        /// later. The role is chosen afterwards through ShowRolesSelectionDlg.
        /// </summary>
        private void OnContactTapped(object sender, ItemTappedEventArgs e)
        {
            InviteContactModel contact = e.Item as InviteContactModel;
            if (contact != null)
            {
                Logger.DLog("Invite to room - OnContactTapped - name[{0}], email[{1}], roleId[{2}], userId[{3}]", contact.Name, contact.Email, contact.RoleId, contact.ContactId);

                m_selectedContact = contact;

                ContactSelected?.Invoke(this, new ContactSelectedEventArgs()
                {
                    Name = contact.Name,
                    EmailAddress = contact.Email,
                    Phone = contact.Phone,
                    UserId = contact.ContactId,
                    RoleId = contact.RoleId
                });
            }
        }

        /// <summary>
        /// Only checks for non-blank text; the address format is checked when Next is clicked.
        /// Every edit hides the invalid-address message.
        /// </summary>
        private void OnEmailTextChanged(object sender, TextChangedEventArgs e)
        {
            bool validEmailEntered = !string.IsNullOrWhiteSpace(m_entryEmailAddress.Text);
            m_btnNext.IsEnabled = validEmailEntered;
            m_btnNext.BackgroundColor = validEmailEntered ? UiUtils.draroroGreen : Color.Gray;
            m_invalidEmailMsg.IsVisible = false;
        }

        private void OnNextClicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(m_entryEmailAddress.Text))
            {

                string validatedEmail = m_entryEmailAddress.Text.Trim();
                Match match = Regex.Match(validatedEmail, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,4})+)$");
                if (match.Success)
                {
                    m_entryEmailAddress.Unfocus();
                    // The trimmed address becomes the invitee that ShowRolesSelectionDlg and
                    // SendRoleSelectedEvent use when no contact is selected.
                    m_enteredEmail = validatedEmail;
                    EmailAddressEntered?.Invoke(this, new EmailAddressEventArgs() { EmailAddress = m_enteredEmail, RoleId = ""});
                }
                else
                {
                    // error, show error message
                    m_invalidEmailMsg.IsVisible = true;
                }

            }
        }

        /// <summary>
        /// Hides the view rather than removing it, and leaves the contact list in place. Only the
        /// invitee, the roles and the loading timer are reset; stopping the timer keeps a later
        /// timeout from changing the hidden view.
        /// </summary>
        public void Close()
        {
            StopLoadingTimer();
            IsVisible = false;
            m_selectedContact = null;
            m_enteredEmail = "";
            m_inviteRoles = null;
            Closed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the view changes are posted to the main thread.
        /// </summary>
        private void OnLoadingTimeout(object state)
        {
            // loading contacts took too long, show no contacts available
            Device.BeginInvokeOnMainThread(() =>
            {
                m_gettingContactsMsg.IsVisible = false;
                m_noContactsMsg.IsVisible = true;
            });
        }
        /// <summary>
        /// Safe to call repeatedly: a second call finds the field null and does nothing.
        /// </summary>
        private void StopLoadingTimer()
        {
            // stop timer
            if (m_gettingContactsTimer != null)
            {
                m_gettingContactsTimer.Dispose();
                m_gettingContactsTimer = null;
            }
        }

        /// <summary>
        /// With no roles, reports an empty role at once instead of opening a dialog. Otherwise it
        /// creates the dialog on first use and fills it with the role names in list order. The
        /// invitee label is the tapped contact's name if there is one, else the typed email, else
        /// empty.
        /// </summary>
        public void ShowRolesSelectionDlg()
        {
            Logger.DLog("InviteToRoom.ShowRolesSelectionDlg ");
            // send empty string
            if (m_inviteRoles == null || m_inviteRoles.Count == 0)
            {
                Logger.DLog("Invite to room - no invite roles available. send back empty string.");
                SendRoleSelectedEvent("", "");
            }
            else
            {

                if (m_rolesSeletionDlg == null)
                {
                    m_rolesSeletionDlg = new InviteRoleSelectionDialog();
                    m_rolesSeletionDlg.ItemSelected += OnRoleSelected;
                    m_rolesSeletionDlg.Closed += OnRolesSelectionDlgClosed;

                    // The dialog is added only if Content is still the RelativeLayout built by the
                    // constructor. Like the main panel, it is sized to the full parent.
                    if (Content is RelativeLayout parent)
                    {
                        parent.Children.Add(m_rolesSeletionDlg, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(p => p.Width),
                            Constraint.RelativeToParent(p => p.Height));
                    }
                }


                List<string> roleNames = new List<string>();
                foreach (InviteRole role in m_inviteRoles)
                {
                    roleNames.Add(role.Name);
                }

                String invitee = "";
                if (m_selectedContact != null)
                {
                    invitee = m_selectedContact.Name;
                }
                else if (!String.IsNullOrWhiteSpace(m_enteredEmail))
                {
                    invitee = m_enteredEmail;
                }

                m_rolesSeletionDlg.SetInvitee(invitee);
                m_rolesSeletionDlg.SetMenuItems(roleNames);
            }
        }

        /// <summary>
        /// Outside a refresh, a close counts as a cancel: it sends an empty role and drops the
        /// roles and the selection. The empty role raises RoleSelected only if an invitee is still
        /// set, so if OnRoleSelected has already reported and cleared the invitee, nothing more is
        /// raised. In every case the handlers are removed and the dialog is taken off the layout,
        /// so the next ShowRolesSelectionDlg builds a new one.
        /// </summary>
        private void OnRolesSelectionDlgClosed(object sender, EventArgs e)
        {
            Logger.DLog("InviteToRoom.OnRolesSelectionDlgClosed: m_isUpdatingMyRoomContacts? {0} ", m_isUpdatingMyRoomContacts);
            if (!m_isUpdatingMyRoomContacts)
            {
                // cancel was selected, deselect contact and send back empty role
                SendRoleSelectedEvent("", "");
                m_contactsList.SelectedItem = null;
                m_selectedContact = null;
                m_enteredEmail = "";
                m_inviteRoles = null;
            }

            if (m_rolesSeletionDlg != null)
            {
                m_rolesSeletionDlg.ItemSelected -= OnRoleSelected;
                m_rolesSeletionDlg.Closed -= OnRolesSelectionDlgClosed;
                ((RelativeLayout)Content).Children.Remove(m_rolesSeletionDlg);
                m_rolesSeletionDlg = null;
            }
        }

        /// <summary>
        /// Maps the chosen display name back to a role id by scanning all roles. If names repeat,
        /// the last match wins; an unknown name gives an empty id.
        /// </summary>
        private void OnRoleSelected(object sender, InviteRoleSelectionDialog.ItemSelectedEventArgs e)
        {
            Logger.DLog("Role selected = {0} ", e.Text);

            String roleId = "";
            for (int i = 0; i < m_inviteRoles.Count; ++i)
            {
                if (m_inviteRoles[i].Name == e.Text)
                {
                    roleId = m_inviteRoles[i].Id;
                }
            }
            Logger.DLog("Role id = {0} ", roleId);

            SendRoleSelectedEvent(roleId, e.Text);
        }

        /// <summary>
        /// Walks the group tree depth first and adds one list group for each node that has at least
        /// one contact, counting contacts and groups through the ref counters. A placeholder-type
        /// node is replaced by the MyRoom contacts, and its own contacts and children are skipped.
        /// Names build a path: parent Team with child Sales gives Team/Sales, and its child East
        /// gives Team/Sales/East. A node with no name is shown under the Contacts label and passes
        /// a blank path on, so its children start a new path.
        /// </summary>
        private void InsertContactGroup(InviteContactsGroup contactsGroup, ref int contactCnt, ref int groupCnt, String parentGroupName = "")
        {
            if (contactsGroup.Type == "MyRoomTrayContactsPlaceHolder")
            {
                InsertMyRoomContacts(ref contactCnt, ref groupCnt);
                return;
            }

            String groupName = contactsGroup.Name;
            if (!String.IsNullOrWhiteSpace(parentGroupName) && !String.IsNullOrWhiteSpace(groupName))
            {
                groupName = $"{parentGroupName}/{groupName}";
            }
            
            if (contactsGroup.Contacts != null)
            {
                GroupedInviteContactsModel contactGrp = new GroupedInviteContactsModel
                {
                    GroupName = string.IsNullOrEmpty(groupName) ? AppResources.Label_Contacts : groupName,
                };

                foreach (Vclient.InviteContactModel contact in contactsGroup.Contacts)
                {
                    contactGrp.Add(contact);
                    contactCnt++;
                }
                // A node with an empty contact list adds no group, but its children are still
                // visited below.
                if (contactGrp.Count > 0)
                {
                    m_groupedContacts.Add(contactGrp);
                    groupCnt++;
                }
            }

            if (contactsGroup.ChildGroups != null)
            {
                foreach (InviteContactsGroup childGroup in contactsGroup.ChildGroups)
                {
                    InsertContactGroup(childGroup, ref contactCnt, ref groupCnt, groupName);
                }
            }

        }

        /// <summary>
        /// Flattens every buddy group of the manager client into one group under the MyRoom
        /// contacts label, skipping null buddies. Nothing is added when the client is null or has
        /// no buddies. These contacts get only name, email, phone and id.
        /// </summary>
        private void InsertMyRoomContacts(ref int contactCnt, ref int groupCnt)
        {
            ManagerClient managerClient = ((App)App.Current).GetManagerClient();
            if (managerClient != null)
            {
                GroupedInviteContactsModel contactGrp = new GroupedInviteContactsModel
                {
                    GroupName = AppResources.Label_MyRoomContacts,
                };

                for (int grpIdx = 0; grpIdx < managerClient.buddyRecord.buddyGroups.Count; grpIdx++)
                {

                    BuddyGroup grp = managerClient.buddyRecord.buddyGroups[grpIdx];
                    for (int budIdx = 0; budIdx < grp.buddies.Count; budIdx++)
                    {
                        Buddy buddy = grp.buddies[budIdx];
                        if (buddy != null)
                        {
                            Vclient.InviteContactModel contact = new Vclient.InviteContactModel
                            {
                                Name = buddy.displayName,
                                Email = buddy.email,
                                Phone = buddy.phone,
                                ContactId = buddy.buddyId
                            };

                            contactGrp.Add(contact);
                            contactCnt++;
                        }
                    }
                }
                if (contactGrp.Count > 0)
                {
                    m_groupedContacts.Add(contactGrp);
                    groupCnt++;
                }
            }

        }

        /// <summary>
        /// Refreshes the MyRoom group in place; nothing happens if SetContacts has not produced
        /// that group, because it is found by its display label. An open role dialog is closed
        /// while m_isUpdatingMyRoomContacts is set, so its Closed handler, if raised during the
        /// refresh, keeps the selection.
        /// </summary>
        public void UpdateMyRoomContacts()
        {
            m_isUpdatingMyRoomContacts = true;

            // get myroom contact group
            GroupedInviteContactsModel contactGrp = null;
            for (int i = 0; i < m_groupedContacts.Count; ++i)
            {
                if (m_groupedContacts[i].GroupName == AppResources.Label_MyRoomContacts)
                {
                    contactGrp = m_groupedContacts[i];
                    break;
                }
            }

            Logger.DLog("InviteToRoom.UpdateMyRoomContacts: has MyRoom Contacts? {0} ", contactGrp != null);
            if (contactGrp != null)
            {
                // remember what contact was selected
                InviteContactModel prevSelectedContact = m_contactsList.SelectedItem as InviteContactModel;

                // find corresponding updated contact
                InviteContactModel selContact = null;

                // dismiss roles dlg if visible
                if (m_rolesSeletionDlg != null && m_rolesSeletionDlg.IsVisible)
                {
                    m_rolesSeletionDlg.Close();
                }

                // remove old contacts
                contactGrp.Clear();
                ManagerClient managerClient = ((App)App.Current).GetManagerClient();
                if (managerClient != null)
                {
                    for (int grpIdx = 0; grpIdx < managerClient.buddyRecord.buddyGroups.Count; grpIdx++)
                    {

                        BuddyGroup grp = managerClient.buddyRecord.buddyGroups[grpIdx];
                        for (int budIdx = 0; budIdx < grp.buddies.Count; budIdx++)
                        {
                            Buddy buddy = grp.buddies[budIdx];
                            if (buddy != null)
                            {
                                Vclient.InviteContactModel contact = new Vclient.InviteContactModel
                                {
                                    Name = buddy.displayName,
                                    Email = buddy.email,
                                    Phone = buddy.phone,
                                    ContactId = buddy.buddyId
                                };

                                // Email is the match key for restoring the previous selection. If
                                // several buddies share that email, the last one is selected.
                                if (prevSelectedContact != null && prevSelectedContact.Email == contact.Email)
                                {
                                    selContact = contact;
                                }
                                contactGrp.Add(contact);
                            }
                        }
                    }
                }

                if (selContact != null)
                {
                    m_contactsList.SelectedItem = selContact;
                    // A synthetic tap sends the new item through the same path as a real tap, so
                    // it is recorded as the invitee and ContactSelected is raised with the fresh
                    // data.
                    OnContactTapped(m_contactsList, new ItemTappedEventArgs(contactGrp, m_contactsList.SelectedItem, 0));
                }
            }

            // Cleared after the work, so later dialog closes are treated as cancels again.
            m_isUpdatingMyRoomContacts = false;
        }

        /// <summary>
        /// Reports the role for the current invitee, preferring a tapped contact over a typed
        /// email; with neither, no event is raised. Both are cleared afterwards in every case, so
        /// each selection produces at most one role report.
        /// </summary>
        private void SendRoleSelectedEvent(String roleId, String roleName)
        {
            Logger.DLog("InviteToRoom.SendRoleSelectedEvent: roleId[{0}], roleName[{1}] ", roleId, roleName);
            if (m_selectedContact != null)
            {
                RoleSelected?.Invoke(this, new RoleEventArgs() { UserId = m_selectedContact.ContactId, EmailAddress = m_selectedContact.Email, RoleId = roleId, RoleName = roleName });
            }
            else if (!String.IsNullOrEmpty(m_enteredEmail))
            {
                RoleSelected?.Invoke(this, new RoleEventArgs() { UserId = 0, EmailAddress = m_enteredEmail, RoleId = roleId, RoleName = roleName });
            }

            // clear selection
            m_selectedContact = null;
            m_enteredEmail = "";
        }


    }


    /// <summary>
    /// A list group holds the contacts themselves plus the GroupName that the header cell shows
    /// through a binding.
    /// </summary>
    public class GroupedInviteContactsModel : ObservableCollection<InviteContactModel>
    {
        public string GroupName { get; set; }
    }


    /// <summary>
    /// Header cell for each group. Its binding context is the group model, so the label shows
    /// GroupName on a light blue strip. Its Large font size is the one SetContacts uses when
    /// estimating header height.
    /// </summary>
    class InviteContactsListGroupCell : ViewCell
    {
        public InviteContactsListGroupCell()
        {
            Label label = new Label
            {
                VerticalOptions = LayoutOptions.Center
            };
            label.SetBinding(Label.TextProperty, new Binding("GroupName"));
            label.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));

            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = UiUtils.lightBlue,
                Padding = new Thickness(6, 2),
                Spacing = 2,
                Children = { label }
            };

            View = stackLayout;
        }
    }
}
