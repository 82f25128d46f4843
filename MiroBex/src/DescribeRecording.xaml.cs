/*
 * Collects a title and description for a recording before it starts. The constructor localizes the
 * labels and prefills both entries from the caller. Pressing the button writes the edited text
 * back onto the parent RoomPage, starts recording through it, and then pops this page off the main
 * navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Base;

namespace MiroBex
{
    public partial class DescribeRecording : ContentPage
    {
        /// <summary>
        /// Receives the edited title and description and starts the recording.
        /// </summary>
        RoomPage m_parent;

        public DescribeRecording(RoomPage _parent, string _title, string _description)
        {
            InitializeComponent();
            m_parent = _parent;
            Title = Resx.AppResources.Title_Recording_Description_Page;
            lbl_title.Text = Resx.AppResources.Label_Name;
            lbl_description.Text = Resx.AppResources.Label_Description;
            btn_start_recording.Text = Resx.AppResources.Recording_Description_Page_Button;

            entry_description.Text = _description;
            entry_title.Text = _title;
        }

        /// <summary>
        /// Close the description view and start recording.
        /// </summary>
        void OnStartRecordingButtonClicked(object sender, EventArgs arg)
        {
            // Both values are stored on the parent before OnStartRecordingClicked2 runs, so they
            // are already set when that call executes.
            m_parent.m_recordingTitle = entry_title.Text;
            m_parent.m_recordingDescription = entry_description.Text;
            m_parent.OnStartRecordingClicked2();
            ClosePage();
        }

        /// <summary>
        /// Pops the top page of the main page's navigation stack, which is this page when it was
        /// pushed there.
        /// </summary>
        async void ClosePage()
        {
            Logger.DLog("DescribeRecording.ClosePage");
            await Application.Current.MainPage.Navigation.PopAsync();
        }
    }
}
