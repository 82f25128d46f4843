/*
 * A modal add-contact overlay: the user types an e-mail address, Next checks its format, rejects
 * the user's own address and existing contacts, then sends a search request and starts a one-shot
 * timeout. The outcome arrives through OnBuddySearchSuccess, which offers Add, or through
 * OnBuddySearchFailed or the timeout, which offers Yes to send an invite. Add uses the group id
 * from the constructor and the id from the search result, while Yes uses the validated address
 * kept in m_email. Every exit goes through Close, which stops the timer, hides the view and raises
 * Closed. Editing the address hides any earlier result so its buttons cannot act on a new address.
 */
using System;
using Vclient;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace MiroBex
{
    public class AddContactDialog : ContentView
    {
        /// <summary>
        /// Seconds to wait for a search reply before showing the not-found state.
        /// </summary>
        private const int M_TIME_LIMIT_LOADING = 10;

        /// <summary>
        /// One-shot timer for a pending search; it is null when no search is waiting.
        /// </summary>
        System.Threading.Timer m_gettingContactsTimer;

        Label m_searchingMsg;
        Label m_notFoundMsg;
        Entry m_entryEmailAddress;
        Button m_btnNext;
        Label m_invalidEmailMsg;
        Label m_errorMsg;
        Label m_contactFoundName;
        Label m_contactFoundCompany;
        Label m_accountFoundMsg;
        Button m_addButton;
        Button m_yesButton;
        Button m_cancelButton;
        /// <summary>
        /// Group the found contact is added to by the Add button; fixed at construction.
        /// </summary>
        ulong m_buddyGroupId;
        /// <summary>
        /// Id of the contact found by the last successful search; 0 when there is none.
        /// </summary>
        ulong m_buddyId;
        /// <summary>
        /// Address that passed validation and was searched; the invite is sent to it. It is cleared
        /// to empty when the address is rejected.
        /// </summary>
        string m_email;

        public event EventHandler Closed;

        public AddContactDialog(ulong aBuddyGroupId)
        {
                        // The contact id starts at 0 because no search has yet succeeded.
                        m_buddyGroupId = aBuddyGroupId;
            m_buddyId = 0;

            Label contactStoreLbl = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Resx.AppResources.Label_AddContact
            };

            // The close icon takes the same path as the Cancel button.
            Button closeBtn = new Button()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                ImageSource = "closeBlack.png",
                WidthRequest = 36,
                HeightRequest = 36,
                BackgroundColor = Color.Transparent,
                StyleId = Resx.AppResources.Button_Cancel
            };

            closeBtn.Clicked += (s, e) =>
            {
                Close();
            };

            StackLayout titleLayout = new StackLayout()
            {
                Padding = 0,
                Orientation = StackOrientation.Horizontal,
                Children = { contactStoreLbl, closeBtn }
            };

            // Next starts disabled and gray; OnEmailTextChanged enables it and turns it green once
            // the entry holds non-blank text.
            m_btnNext = new Button()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = UiUtils.imageBtnWidth,
                HeightRequest = UiUtils.imageBtnHeight,
                BackgroundColor = Color.Gray,
                CornerRadius = UiUtils.roundBtnRadius,
                ImageSource = "forwardArrowWhite.png",
                StyleId = Resx.AppResources.Button_Next,
                IsEnabled = false
            };
            m_btnNext.Clicked += OnNextClicked;

            m_entryEmailAddress = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Keyboard = Keyboard.Email,
                ReturnType = ReturnType.Next,
                PlaceholderColor = Color.LightGray,
                Placeholder = Resx.AppResources.Label_Email,
                StyleId = Resx.AppResources.Label_Email
            };
            // This replaces the Email keyboard set in the initializer; with KeyboardFlags.None
            // there is no auto-capitalization, spellcheck or suggestion.
            m_entryEmailAddress.Keyboard = Keyboard.Create(KeyboardFlags.None);
            m_entryEmailAddress.TextChanged += OnEmailTextChanged;

            m_invalidEmailMsg = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Red,
                FontAttributes = FontAttributes.Italic,
                Text = Resx.AppResources.Label_EnterValidEmail,
                IsVisible = false
            };

            m_errorMsg = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Red,
                FontAttributes = FontAttributes.Italic,
                Text = Resx.AppResources.Label_AlreadyHaveThatContact,
                IsVisible = false
            };
            // Tablets get wider side padding than phones: 20 against 10.
            Int32 marginSize = (Device.Idiom == TargetIdiom.Tablet) ? 20 : 10;

            StackLayout contentLayout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0, 10),
                Spacing = 10,
                Children = {
                    new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(marginSize, 2),
                        Spacing = (Device.Idiom == TargetIdiom.Tablet) ? 10 : 6,
                        Children = { m_entryEmailAddress, m_btnNext }
                    },
                    m_invalidEmailMsg,
                    m_errorMsg
                }
            };

            m_searchingMsg = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Italic,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = Resx.AppResources.Label_SearchingForContact,
                IsVisible = false
            };

            m_accountFoundMsg = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Resx.AppResources.Label_AccountFound,
                IsVisible = false
            };

            m_contactFoundName = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                Text = "",
                IsVisible = false
            };

            m_contactFoundCompany = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                Text = "",
                IsVisible = false
            };

            m_notFoundMsg = new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Italic,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = Resx.AppResources.Label_AccountNotFoundSendInvite,
                IsVisible = false
            };

            // The Add, Yes and Cancel buttons all start hidden; only a search result or a timeout
            // makes them visible.
            m_addButton = new Button()
            {
                Text = " " + Resx.AppResources.Button_Add + " ",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                BackgroundColor = UiUtils.draroroGreen,
                Padding = 6,
                IsVisible = false
            };
            m_addButton.Clicked += OnAddButtonClicked;

            m_cancelButton= new Button()
            {
                Text = " " + Resx.AppResources.Button_Cancel + " ",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                BackgroundColor = UiUtils.draroroGreen,
                Padding = 6,
                IsVisible = false
            };
            m_cancelButton.Clicked += OnCancelButtonClicked;

            m_yesButton = new Button()
            {
                Text = " " + Resx.AppResources.Button_Yes + " ",
                BackgroundColor = UiUtils.draroroGreen,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Padding = 6,
                IsVisible = false
            };

            m_yesButton.Clicked += OnYesButtonClicked;

            StackLayout buttonLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = (Device.Idiom == TargetIdiom.Tablet) ? 10 : 6,
                Children = { m_addButton, m_yesButton, m_cancelButton }
            };
            // The children are stacked top to bottom, and the visibility flags pick which state
            // shows: searching, not found, or the found name, company and account message.
            StackLayout dialogLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.White,
                Margin = 10,
                Padding = 4,
                Children = 
                {
                    titleLayout,
                    m_searchingMsg,
                    m_notFoundMsg,
                    contentLayout,
                    m_contactFoundName,
                    m_contactFoundCompany,
                    m_accountFoundMsg,
                    buttonLayout
                }
            };

            // Color.FromRgba with 127 for alpha gives a half-transparent black backdrop behind the
            // white dialog.
            RelativeLayout layout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(0, 0, 0, 127)
            };

            // The dialog is pinned at the origin and sized to the overlay's full width and height.
            layout.Children.Add(dialogLayout,
                Constraint.Constant(0),
                Constraint.Constant(0d),
                Constraint.RelativeToParent((parent) => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            Content = layout;
        }

        /// <summary>
        /// Any edit clears every error and result widget and shows Next again, so a found contact
        /// or invite choice never stays beside a changed address. Next is enabled only for
        /// non-blank text.
        /// </summary>
        void OnEmailTextChanged(object sender, TextChangedEventArgs e)
        {
            bool enableBtn = !String.IsNullOrWhiteSpace(m_entryEmailAddress.Text);

            m_btnNext.IsVisible = true;
            m_btnNext.IsEnabled = enableBtn;
            m_btnNext.BackgroundColor = enableBtn ? UiUtils.draroroGreen : Color.Gray;

            m_invalidEmailMsg.IsVisible = false;
            m_errorMsg.IsVisible = false;
            m_yesButton.IsVisible = false;
            m_accountFoundMsg.IsVisible = false;
            m_notFoundMsg.IsVisible = false;
            m_contactFoundName.IsVisible = false;
            m_contactFoundCompany.IsVisible = false;
            m_addButton.IsVisible = false;
            m_cancelButton.IsVisible = false;   
        }

        /// <summary>
        /// The address is trimmed and matched, then checked against the user's own address and
        /// existing contacts before any request is sent. On every rejection the matching message is
        /// shown, m_email is cleared and focus returns to the entry.
        /// </summary>
        void OnNextClicked(object sender, EventArgs e)
        {
            if (!String.IsNullOrWhiteSpace(m_entryEmailAddress.Text))
            {
                var email = m_entryEmailAddress.Text.Trim();
                var pattern = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,4})+)$";
                System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(email, pattern);
                if (match.Success)
                {
                    m_email = email;
                    m_entryEmailAddress.Unfocus();
                    // With no session, the address is stored and nothing more happens.
                    ManagerClient session = ((App)Xamarin.Forms.Application.Current).GetManagerClient();
                    if (session != null)
                    {
                        if (String.Compare(m_email, session.userRecord.email, true) == 0)
                        {
                            m_errorMsg.Text = Resx.AppResources.Error_CannotAddSelf;
                            m_errorMsg.IsVisible = true;
                            m_email = "";
                            m_entryEmailAddress.Focus();
                        }
                        else if (session.buddyRecord.FindBuddyByEmail(email) == null)
                        {
                            // Results from an earlier search are hidden before the new request
                            // goes out.
                            m_yesButton.IsVisible = false;
                            m_accountFoundMsg.IsVisible = false;
                            m_notFoundMsg.IsVisible = false;
                            m_contactFoundName.IsVisible = false;
                            m_contactFoundCompany.IsVisible = false;
                            m_addButton.IsVisible = false;
                            m_cancelButton.IsVisible = false;

                            session.SendSearchForBuddy(email);

                            m_searchingMsg.IsVisible = true;
                            // Next is hidden while the search is pending, so a second search
                            // cannot start until a result or the timeout shows it again.
                            m_btnNext.IsVisible = false;

                            System.Threading.TimerCallback tcb = OnLoadingTimeout;
                            // A period of -1 ms disables repeating, so the callback fires once, 10
                            // seconds after the search is sent.
                            m_gettingContactsTimer = new System.Threading.Timer(tcb, null, TimeSpan.FromSeconds(M_TIME_LIMIT_LOADING), TimeSpan.FromMilliseconds(-1));

                        }
                        else
                        {
                            m_errorMsg.Text = Resx.AppResources.Label_AlreadyHaveThatContact;
                            m_errorMsg.IsVisible = true;
                            m_email = "";
                            m_entryEmailAddress.Focus();
                        }
                    }
                }
                else
                {
                    m_invalidEmailMsg.IsVisible = true;
                    m_email = "";
                    m_entryEmailAddress.Focus();
                }
            }
        }

        /// <summary>
        /// The add request uses the constructor's group and the id from OnBuddySearchSuccess. The
        /// dialog closes whether or not a session exists.
        /// </summary>
        void OnAddButtonClicked(object sender, EventArgs e)
        {
            ManagerClient session = ((App)Xamarin.Forms.Application.Current).GetManagerClient();
            if (session != null)
            {
                session.SendAddBuddy(m_buddyGroupId, m_buddyId);
            }
            Close();
        }

        /// <summary>
        /// Yes is visible only after a failed or timed-out search, so m_email holds the validated
        /// address that was searched.
        /// </summary>
        void OnYesButtonClicked(object sender, EventArgs e)
        {
            ManagerClient session = ((App)Xamarin.Forms.Application.Current).GetManagerClient();
            if (session != null)
            {
                session.SendBuddyInvite(m_email);
            }

            Close();
        }

        void OnCancelButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The timer is disposed first so no further timeout callback runs for a closed dialog. The
        /// view then hides and subscribers are notified.
        /// </summary>
        void Close()
        {
            StopLoadingTimer();
            IsVisible = false;

            Closed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// System.Threading.Timer calls back on a thread-pool thread, so the widget changes are
        /// sent to the main thread. It shows the same not-found state as OnBuddySearchFailed,
        /// including the invite option and Next.
        /// </summary>
        void OnLoadingTimeout(Object state)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                m_searchingMsg.IsVisible = false;
                m_notFoundMsg.IsVisible = true;
                m_yesButton.IsVisible = true;
                m_cancelButton.IsVisible = true;
                m_btnNext.IsVisible = true;
            });
        }

        /// <summary>
        /// The null check lets this run when no search is pending or more than once. Clearing the
        /// field marks that no search is waiting.
        /// </summary>
        void StopLoadingTimer()
        {
            if (m_gettingContactsTimer != null)
            {
                m_gettingContactsTimer.Dispose();
                m_gettingContactsTimer = null;
            }
        }

        /// <summary>
        /// The timer is stopped first so a late timeout cannot replace the found contact with the
        /// not-found state. The id is kept for OnAddButtonClicked.
        /// </summary>
        public void OnBuddySearchSuccess(ulong aBuddyId, String aName, String aPresence, String aEmail, String aCompany, ulong aImageTimestamp)
        {
            StopLoadingTimer();
            m_buddyId = aBuddyId;
            m_searchingMsg.IsVisible = false;

            m_contactFoundName.Text = string.Format(Resx.AppResources.Label_ContactName, aName);
            m_contactFoundName.IsVisible = true;

            // The company text is formatted even when empty, but is shown only when the server
            // sent a non-empty company; the e-mail stays in the search entry above.
            m_contactFoundCompany.Text = string.Format(Resx.AppResources.Label_ContactCompany, aCompany);

            // With an empty company the company label stays hidden and only the name line shows.
            if (aCompany.Length > 0)
            {
                m_contactFoundCompany.IsVisible = true;
            }
            m_accountFoundMsg.IsVisible = true;

            m_addButton.IsVisible = true;
            m_cancelButton.IsVisible = true;
        }

        /// <summary>
        /// This gives the same state as a timeout: Yes invites m_email, Cancel closes, and Next
        /// allows another search. The id returns to 0 because no contact was found.
        /// </summary>
        public void OnBuddySearchFailed(String aEmail)
        {
            StopLoadingTimer();
            m_searchingMsg.IsVisible = false;
            m_notFoundMsg.IsVisible = true;
            m_yesButton.IsVisible = true;
            m_cancelButton.IsVisible = true;
            m_btnNext.IsVisible = true;
            m_buddyId = 0;
        }


    }
}
