namespace Base
{
    /// <summary>
    /// Standard response codes in addition to error codes.
    /// </summary>
    public enum ReadHeaderStatus
    {
        /// <summary>
        /// Invalid signature or invalid packet length.
        /// </summary>
        InvalidFormat = -2,

        /// <summary>
        /// The header has not finished arriving.
        /// </summary>
        HeaderIncomplete = -1,

        /// <summary>
        /// Header parsed successfully.
        /// </summary>
        Success = 0
    }
}
