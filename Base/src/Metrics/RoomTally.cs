/*
 * Holds a room's loss and byte counters as a value type. Clear zeroes a snapshot, and subtracting
 * an earlier snapshot from a later one gives the counts for that interval.
 */
namespace Base.Metrics
{
    /// <summary>
    /// Plain value snapshot of room counters; each copy is independent of the others.
    /// </summary>
    public struct RoomTally
    {
        public int     LostTcp    { get; set; }
        public int     LostUdp    { get; set; }
        /// <summary>
        /// Byte counters are long, so totals can pass int's limit of 2,147,483,647 without
        /// wrapping.
        /// </summary>
        public long    BytesSentTcp { get; set; }
        public long    BytesSentUdp { get; set; }
        public long    BytesRcvd { get; set; }
        public long    AudioBytesRcvd { get; set; }
        public long    VideoBytesRcvd { get; set; }

        /// <summary>
        /// Resets all seven counters, which gives the same result as assigning default(RoomTally).
        /// </summary>
        public void Clear()
        {
            LostTcp = 0;
            LostUdp = 0;
            BytesSentTcp = 0L;
            BytesSentUdp = 0L;
            BytesRcvd = 0L;
            AudioBytesRcvd = 0L;
            VideoBytesRcvd = 0L;
        }

        /// <summary>
        /// Fieldwise difference, later snapshot minus earlier, e.g. BytesSentTcp 9000 - 6500 = 2500
        /// for the interval.
        /// </summary>
        public static RoomTally operator - (RoomTally aMinuend, RoomTally aSubtrahend)
        {
            // Each field is subtracted on its own with no clamping. If the later snapshot was
            // cleared after the earlier one was taken, the result goes negative, e.g. BytesRcvd
            // 400 - 5000 = -4600.
            RoomTally temp = 
                new RoomTally() 
                { 
                  LostTcp = aMinuend. LostTcp - aSubtrahend. LostTcp,
                  LostUdp = aMinuend. LostUdp - aSubtrahend. LostUdp,
                  BytesSentTcp = aMinuend. BytesSentTcp - aSubtrahend. BytesSentTcp,
                  BytesSentUdp = aMinuend. BytesSentUdp - aSubtrahend. BytesSentUdp,
                  BytesRcvd = aMinuend. BytesRcvd - aSubtrahend. BytesRcvd,
                  AudioBytesRcvd = aMinuend. AudioBytesRcvd - aSubtrahend. AudioBytesRcvd,
                  VideoBytesRcvd = aMinuend. VideoBytesRcvd - aSubtrahend. VideoBytesRcvd,
                };

            return(temp);
            
        }
    }
}
