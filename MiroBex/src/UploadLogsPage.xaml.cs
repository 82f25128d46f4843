/*
 * Collects a user's name, email, phone, case ID and comments for a log upload. It either hands
 * them to a SendLogs subscriber or, when none is attached, calls the app's uploadLogFiles
 * directly, then pops itself off the main navigation stack. In focus-state mode every field starts
 * read-only and a fixed tab order is built from the five inputs plus the send and close buttons.
 * OnKeyPressedEvent walks that order with arrow keys. SetFocus(View) moves the highlight and
 * switches read-only on and off, so only a field the user has picked with OK becomes editable.
 */
using System;
using System.Collections.Generic;
using Base;
using Base.Content;
using Vclient;
using Whiteboard;
using Xamarin.Essentials;
using Xamarin.Forms;
using MyRoomUtil;
using MiroBex.Resx;


namespace MiroBex
{
    public partial class UploadLogsPage : ContentPage, IKeysGesturesHandler
    {
        /// <summary>
        /// Snapshot of the form's five fields, filled from the entries at the moment Send is
        /// pressed.
        /// </summary>
        public class LogDetailsEventArgs : EventArgs
        {
            public string Name;
            public string EmailAddress;
            public string Phone;
            public string CaseId;
            public string Comments;
        }

        /// <summary>
        /// When no handler is attached, Send calls App.uploadLogFiles instead of raising this
        /// event.
        /// </summary>
        public event EventHandler<LogDetailsEventArgs> SendLogs;

        public UploadLogsPage(string name, string email)
        {
            InitializeComponent();

            NavigationPage navigationPage = Application.Current.MainPage as NavigationPage; if (navigationPage != null)
            {
                navigationPage.BarTextColor = Color.White;
                navigationPage.BarBackgroundColor = UiUtils.draroroSlate;
                navigationPage.BackgroundColor = UiUtils.draroroSlate;
            }

            BackgroundColor = Color.White;
            Title = AppResources.Label_UploadLogs;
            lbl_name.Text = AppResources.Label_Name;
            lbl_email.Text = AppResources.Label_Email;
            lbl_phone.Text = AppResources.Label_Phone;
            lbl_caseId.Text = AppResources.Label_CaseID;
            lbl_comments.Text = AppResources.Label_Comments;
            btn_send.Text = AppResources.Button_SendLogs;
            entry_name.Text = name;
            entry_email.Text = email;
            entry_phone.Text = "";
            entry_caseId.Text = "";
            // Comments start with the current local time and a newline, so the user's text lands
            // on the line below it.
            entry_comments.Text = DateTime.Now.ToLocalTime() + "\n";

            // In focus-state mode the page is driven by keys, and fields stay read-only until OK
            // is pressed on one. The tab list is only built here, so SetFocus() returns at once
            // when this mode is off.
            if (App.IsShowFocusState)
            {
                btn_close.IsVisible = true;
                btn_close.StyleId = VoiceCommands.VC_CloseDialog;

                entry_name.IsReadOnly = true;
                entry_email.IsReadOnly = true;
                entry_phone.IsReadOnly = true;
                entry_caseId.IsReadOnly = true;
                entry_comments.IsReadOnly = true;

                entry_name.BackgroundColor = Color.Transparent;
                entry_email.BackgroundColor = Color.Transparent;
                entry_phone.BackgroundColor = Color.Transparent;
                entry_caseId.BackgroundColor = Color.Transparent;
                entry_comments.BackgroundColor = Color.Transparent;

                // Order matters: DOWN moves forward through this list and UP moves backward,
                // wrapping at both ends.
                m_viewsInTabOrder = new List<View>() { entry_name, entry_email, entry_phone, entry_caseId, entry_comments, btn_send, btn_close };
            }
        }

        private void OnSendButtonClicked(object sender, EventArgs arg)
        {
            string name = entry_name.Text;
            string email = entry_email.Text;
            string phone = entry_phone.Text;
            string caseId = entry_caseId.Text;
            string comments = entry_comments.Text;

            if (SendLogs == null)
            {
                App app = (App)App.Current;
                app.uploadLogFiles(name, email, phone, caseId, comments);
            }
            else
            {
                LogDetailsEventArgs args = new LogDetailsEventArgs();
                args.Name = name;
                args.EmailAddress = email;
                args.Phone = phone;
                args.CaseId = caseId;
                args.Comments = comments;
                SendLogs(this, args);
            }

            // The page is popped after the send work has been handed off, whichever path was
            // taken.
            ClosePage();
        }

        /// <summary>
        /// Pops whatever page is on top of the main page's navigation stack. Callers do not await
        /// it, so the click handler returns before the pop finishes.
        /// </summary>
        async void ClosePage()
        {
            Logger.DLog("UploadLogsPage.ClosePage");
            var navigation = Application.Current.MainPage.Navigation;
            await navigation.PopAsync();
        }

        public void OnCloseButtonClicked(Object sender, EventArgs arg)
        {
            ClosePage();
        }


        /// <summary>
        /// The view that key navigation currently points at. It can be highlighted without holding
        /// platform focus, which OnKeyPressedEvent tells apart through IsFocused.
        /// </summary>
        private View m_viewWithKeyboardFocus;
        private List<View> m_viewsInTabOrder;

        /// <summary>
        /// Starts key navigation at the first view in tab order, the name entry.
        /// </summary>
        public void SetFocus() {
            if (!App.IsShowFocusState)
                return;

            if (m_viewsInTabOrder.Count > 0) {
                SetFocus(m_viewsInTabOrder[0]);
            }           
        }


        public bool OnKeyPressedEvent(KeyCode keyCode) {
            Logger.DLog("UploadLogsPage.OnKeyPressedEvent: keyCode = {0} ", keyCode);

            // The first key press only places the highlight on the first view, and the key is
            // consumed.
            if (m_viewWithKeyboardFocus == null) {
                SetFocus();
                return true;
            }

            // Once OK has given an Entry or Editor real focus, keys go to that control for typing
            // instead of moving the highlight.
            if (m_viewWithKeyboardFocus.IsFocused) {
                if (m_viewWithKeyboardFocus is Entry || m_viewWithKeyboardFocus is Editor) {
                    return false;       //  let entry handle it
                }
            }

            int index = m_viewsInTabOrder.IndexOf(m_viewWithKeyboardFocus);

            // Example with the seven views: from btn_close at index 6, DOWN gives 7, which wraps
            // to 0 (entry_name). UP from index 0 gives -1, which wraps to 6.
            if (keyCode == KeyCode.UPDOWN || keyCode == KeyCode.DOWN) {
                ++index;
                if (index >= m_viewsInTabOrder.Count)
                    index = 0;
            }
            else if (keyCode == KeyCode.LEFTRIGHT || keyCode == KeyCode.UP) {
                --index;
                if (index < 0)
                    index = m_viewsInTabOrder.Count - 1;
            }
            else if (keyCode == KeyCode.OK) {
                // OK unlocks an Entry or Editor and gives it platform focus; on a button it only
                // focuses it. The highlight stays where it is.
                Entry iv = m_viewWithKeyboardFocus as Entry;
                if (iv != null) {
                    iv.IsReadOnly = false;
                } else {
                    Editor ivE = m_viewWithKeyboardFocus as Editor;
                    if (ivE != null) {
                        ivE.IsReadOnly = false;
                    }
                }
                m_viewWithKeyboardFocus.Focus();
                return true;
            }

            // Any other key leaves index unchanged, so the current view is cleared and selected
            // again.
            View v = m_viewsInTabOrder[index];
            SetFocus(v);
            return true;
        }


	    /// <summary>
	    /// Undoes the previous selection before applying the new one. Its highlight is cleared, its
	    /// focus is dropped and an Entry or Editor is locked read-only again, so a field unlocked
	    /// by OK is relocked as soon as the user moves away.
	    /// </summary>
	    private void SetFocus(View v) {
            if (m_viewWithKeyboardFocus != null) {
                m_viewWithKeyboardFocus.BackgroundColor = Color.Transparent;
                m_viewWithKeyboardFocus.Unfocus();

                Entry iv = m_viewWithKeyboardFocus as Entry;
                if (iv != null) {
                    iv.IsReadOnly = true;

                } else {
                    Editor ivE = m_viewWithKeyboardFocus as Editor;
                    if (ivE != null) {
                        ivE.IsReadOnly = true;
                    }
                }
            }

            m_viewWithKeyboardFocus = v;

            // Buttons show selection through real focus. Other views get a half-transparent
            // selection colour and a scroll that keeps them visible; the scroll is started without
            // being awaited.
            if (v is Button) {
                v.Focus();       //  focus the button now
            } else {
                v.BackgroundColor = UiUtils.BackgroundColorSelectedItem.MultiplyAlpha(0.5);
                scrollView.ScrollToAsync(m_viewWithKeyboardFocus, ScrollToPosition.MakeVisible, animated:false);
            }
        }
    }
}
