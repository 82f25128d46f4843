namespace Base.Metrics
{
    /// <summary>
    /// The list of available tags that we associate with measured user statistics
    /// </summary>
    public enum TagName
    {
        /// <summary>
        /// undefined tag
        /// </summary>
        Null = 0,

        /// <summary>
        /// the client uMeeting user role in a meeting.
        /// </summary>
        Role = 1,

        /// <summary>
        /// the unique Id of the user's meeting room
        /// </summary>
        RoomId = 2,

        /// <summary>
        /// the unique Id of the person using uMeeting client
        /// </summary>
        UserId = 3,

        /// <summary>
        /// the network type used by the client, wireless,LAN,WAN, etc
        /// </summary>
        NetworkType = 4,

        /// <summary>
        /// indicator of whether or not the client is normal, RVG, InstantSuport,etc
        /// </summary>
        ClientType = 5,

        /// <summary>
        /// Client software version in  major.minor.build format
        /// </summary>
        ClientVersion = 6,

        /// <summary>
        /// Windows,Mac,Mobileclient OS type
        /// </summary>
        Platform = 7,

        /// <summary>
        /// Client timezone offset in Hours, and fractional hours
        /// </summary>
        Timezone = 8
    }
}
