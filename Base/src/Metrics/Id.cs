namespace Base.Metrics
{
    /// <summary>
    /// The list of available metrics that we monitor
    /// </summary>
    public enum Id
    {
        /// <summary>
        /// undefined metric
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Users in Rooms
        /// </summary>
        UsersInRooms = 1,

        /// <summary>
        /// Active Rooms
        /// </summary>
        ActiveRooms = 2,

        /// <summary>
        /// Users Logged On
        /// </summary>
        UsersLoggedOn = 3,

        /// <summary>
        /// Virtual Record Gateway
        /// </summary>
        VRGOnline = 4,

        /// <summary>
        /// InstantSupportSpot Online
        /// </summary>
        InstantSupportSpotOnline = 5,

        /// <summary>
        /// Amount of bytes read from local disk.
        /// </summary>
        FileBlobReadMBs = 6,

        /// <summary>
        /// Amount of bytes written to local disk.
        /// </summary>
        FileBlobWriteMBs = 7,

        /// <summary>
        /// Amount of bytes read from SQL BLOB Storage.
        /// </summary>
        SqlBlobReadMBs = 8,

        /// <summary>
        /// Amount of bytes written to SQL BLOB Storage.
        /// </summary>
        SqlBlobWriteMBs = 9,

        /// <summary>
        /// Total number of conntections that lost communication during the time
        /// of since the last measure.
        /// </summary>
        RoomConnectionsLost = 1001,

        /// <summary>
        /// The number of connections to the server that lost TCP connectivity.
        /// </summary>
        RoomTcpConnectionsLost = 1002,

        /// <summary>
        /// The number of connections with no UDP packets received.
        /// </summary>
        RoomUdpConnectionsLost = 1003,

        /// <summary>
        /// this is the time in Microseconds it takes to respond to a Logon Request from
        /// V8 Manager, it has no relation to the time is takes for a client to send a request,
        /// because this is independent and occurs after receiving the Logon Request.
        /// </summary>
        LogonResponseTime = 1010,

        /// <summary>
        /// This is the time in microseconds it takes for a client to respond to a Logon Request
        /// </summary>
        EnterRoomResponseTime = 1011,

        /// <summary>
        /// Total number of audio bytes received in a room since the last measure.
        /// </summary>
        audioBytesReceived = 1012,

        /// <summary>
        /// Total number of video bytes received in a room since the last measure.
        /// </summary>
        videoBytesReceived = 1013,

        /// <summary>
        /// This is the total number of bytes received in a room since the last measure
        /// </summary>
        totalBytesReceived = 1014,

        /// <summary>
        /// Gaps in the audio frame streams in Milliseconds.
        /// </summary>
        AudioGaps = 1015,

        /// <summary>
        /// The average latency to the server from each client in a room.
        /// </summary>
        AvgPingTime = 1016,

        LogOnResponse = LogonResponseTime,
        ECD_VCLI_ENTER_ROOM_RESPONSE_TIME = EnterRoomResponseTime,
        OutputAudioGapsCount = AudioGaps,
        BytesPerSecAudioRx = audioBytesReceived,
        BytesPerSecVideoRx = videoBytesReceived,
        BytesPerSecRx = totalBytesReceived,
        LostTCPcxn = RoomTcpConnectionsLost,
        LostUDPcxn = RoomUdpConnectionsLost,
        AverageTcpPingMs = AvgPingTime
    }
}
