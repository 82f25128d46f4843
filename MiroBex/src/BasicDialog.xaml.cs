/*
 * Shows an in-page dialog with a title, a message and up to two buttons, and reports the choice
 * through a task that callers await. Button clicks and Cancel complete the same task source. Key
 * presses move focus between the buttons, starting with accept when it is shown.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using MyRoomUtil;

namespace MiroBex
{
    public partial class BasicDialog : ContentView, IKeysGesturesHandler
    {
        bool m_accepted;
        string m_acceptText;
        string m_cancelText;
        /// <summary>
        /// Completed once, with true for accept and false otherwise. Because TrySetResult is used,
        /// the first click or Cancel wins and later ones are ignored.
        /// </summary>
        TaskCompletionSource<bool> m_taskCompleteSrc { get; set; }
        public Task<bool> BasicDialogCompletedTask { get { return m_taskCompleteSrc.Task; } }

        View m_viewInFocus;

        public BasicDialog(string title, string message, string acceptText, string cancelText)
        {
            InitializeComponent();

            m_taskCompleteSrc = new TaskCompletionSource<bool>();
            m_acceptText = acceptText;
            m_cancelText = cancelText;

            lbl_title.Text = title;
            lbl_title.IsVisible = !string.IsNullOrWhiteSpace(title);
            lbl_message.Text = message;
            // A button is shown and wired only when its text is non-empty, so a null or empty text
            // hides it.
            if (acceptText != null && acceptText.Length > 0)
            {
                btn_accept.Text = acceptText;
                btn_accept.Clicked += OnButtonClicked;
                btn_accept.IsVisible = true;
            }
            else
            {
                btn_accept.IsVisible = false;
            }

            if (cancelText != null && cancelText.Length > 0)
            {
                btn_cancel.Text = cancelText;
                btn_cancel.Clicked += OnButtonClicked;
                btn_cancel.IsVisible = true;
            } else
            {
                btn_cancel.IsVisible = false;
            }

            // The separator's visibility also serves as the sign that both buttons exist, which
            // OnKeyPressedEvent checks before it toggles focus.
            vertical_separator.IsVisible = btn_accept.IsVisible && btn_cancel.IsVisible;
        }

        public void Cancel()
        {
            m_accepted = false;
            m_taskCompleteSrc.TrySetResult(m_accepted);
        }

      void OnButtonClicked(object sender, EventArgs e)
        {
            // Both buttons share this handler and are told apart by their text, so cancel yields
            // false only when its text differs from the accept text.
            if (((Button)sender).Text == m_acceptText)
            {
                m_accepted = true;
            }
            else
            {
                m_accepted = false;
            }
            m_taskCompleteSrc.TrySetResult(m_accepted);
        }

        public void SetFocus()
        {
            if (m_viewInFocus == null)
            {
                if (btn_accept.IsVisible)
                {
                    m_viewInFocus = btn_accept;
                }
                else
                {
                    m_viewInFocus = btn_cancel;
                }
            }
            m_viewInFocus.Focus();
        }

        public bool OnKeyPressedEvent(KeyCode keyCode)
        {
            // The first key press only puts focus on the default button. Later presses of any key
            // swap focus between accept and cancel when both are shown, and every key is reported
            // as handled.
            if (m_viewInFocus == null)
            {
                SetFocus();
                return true;
            }

            if (vertical_separator.IsVisible)
            {
                m_viewInFocus.Unfocus();
                if (m_viewInFocus == btn_accept) {
                    m_viewInFocus = btn_cancel;
                }
                else
                {
                    m_viewInFocus = btn_accept;
                }
                m_viewInFocus.Focus();
            }
            return true;
        }
    }
}
