namespace MyRoomUtil
{
    public static class NotifyMsg
    {
        /// <summary>
        /// Thread-message codes of the hosted video view: the thumbnail tap (the room page's view
        /// tap code) and the end of the wait for a recording URL, which the room client handles.
        /// </summary>
        public enum WM
        {
            WM_NOTIFY_SMALLEST_VIEW_SIZE = (int)Base.Util.PublicOpcodes.POPCODE_MOUSE,
            WM_NOTIFY_HOSTED_VIDEO_LAUNCH_TERMINATE = (int)Vclient.ThreadOpcodes.timeoutGetRecordingURLDisplay
        }
    }
}
