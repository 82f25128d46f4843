namespace MiroBex
{
    /// <summary>
    /// Used by both the ToolbarPage and the RoomPage to easily track the
    /// state of various items throughout the room session.
    /// </summary>
    public class RoomState
    {
        public static readonly RoomState Instance = new RoomState();

        /// <summary>
        /// Seconds between the snapshots the portal takes of shown content; 0 asks for one.
        /// </summary>
        public int m_continuousSnapshotTimerSeconds;

        public string InternalStoragePath()
        {
            return Base.BaseDevice.CreateNewInstance().GetStorageDir();
        }

        /// <summary>
        /// UNDEFINED means the state has not been set during this session; it is neither on nor
        /// off.
        /// </summary>
        public enum MediaState
        {
            UNDEFINED,
            ON,
            OFF
        }
    
        public static MediaState MicState{ get; set; }
        public static MediaState SpeakerState{ get; set; }
        public static MediaState CameraState{ get; set; }
        public static MediaState VisionARState{ get; set; }
        public static MediaState USBCameraState{ get; set; }

        /// <summary>
        /// Resets every device to UNDEFINED so that a new room session does not inherit the
        /// previous session's states.
        /// </summary>
        public static void Clear()
        {
                        
            VisionARState = MediaState.UNDEFINED;
            MicState = MediaState.UNDEFINED;
            SpeakerState = MediaState.UNDEFINED;
            CameraState = MediaState.UNDEFINED;
            VisionARState = MediaState.UNDEFINED;
            USBCameraState = MediaState.UNDEFINED;
        }

        /// <summary>
        /// True only for ON; both UNDEFINED and OFF read as not on.
        /// </summary>
        public static bool IsMicOn
        {
            get { return RoomState.MicState == MediaState.ON; }
        }

        public static bool IsSpeakerOn
        {
            get { return RoomState.SpeakerState == MediaState.ON; }
        }

        public static bool IsCameraOn
        {
            get { return RoomState.CameraState == MediaState.ON; }
        }

        public static bool IsVisionAROn
        {
            get { return RoomState.VisionARState == MediaState.ON; }
        }

        public static bool IsUSBCameraOn
        {
            get { return RoomState.USBCameraState == MediaState.ON; }
        }
    }
}
