/*
 * Accumulates room-wide network totals in one tally: lost TCP and UDP connections, bytes sent per
 * transport, and bytes received overall, for audio and for video. Ping round trips go to a Counter
 * and per-transport stream rates to StreamManagerCounters. The mutators only add, and nothing here
 * resets the totals. RoomCountedInterval reads Sample to work out the change between its updates.
 */
namespace Base.Metrics
{
    public class RoomCounters
    {
        private Counter _pings;
        private StreamManagerCounters _streams;

        private RoomTally _tally;

        public RoomCounters()
        {
            _pings = new Counter();
            _streams = new StreamManagerCounters();
        }
        public Counter Pings { 
            get {  return(_pings); } 
        }
        public StreamManagerCounters StreamCounters
        {
            get {  return(_streams); } 
        }

        public int LostConnections
        {
            get { return (LostTcpConnections + LostUdpConnections); }  
        }
        public int LostTcpConnections
        {
            get { return (_tally.LostTcp); }  
        }
        public int LostUdpConnections
        {
            get { return (_tally.LostUdp); }  
        }
        public long BytesSent
        {
            get { return (BytesSentTcp + BytesSentUdp); }  
        }
        public long BytesSentTcp
        {
            get { return (_tally.BytesSentTcp); }  
        }
        public long BytesSentUdp
        {
            get { return (_tally.BytesSentUdp); }  
        }
        public long AudioBytesReceived
        {
            get { return (_tally.AudioBytesRcvd); }
        }
        public long VideoBytesReceived
        {
            get { return (_tally.VideoBytesRcvd); }
        }
        public long BytesReceived
        {
            get { return (_tally.BytesRcvd); }
        }

        public void TcpLost()
        {
            ++_tally.LostTcp;
        }
        public void UdpLost()
        {
            ++_tally.LostUdp;
        }
        public void SentTcp( int aByteCount )
        {
            _tally.BytesSentTcp += aByteCount;
        }
        public void SentUdp(int aByteCount)
        {
            _tally.BytesSentUdp += aByteCount;
        }
        /// <summary>
        /// The audio and video receive methods add to their own totals, not to BytesRcvd, so
        /// BytesReceived counts only what is passed here.
        /// </summary>
        public void ReceivedBytes( int aByteCount )
        {
            _tally.BytesRcvd += aByteCount;
        }
        public void ReceivedAudioBytes(int aByteCount)
        {
            _tally.AudioBytesRcvd += aByteCount;
        }
        public void ReceivedVideoBytes(int aByteCount)
        {
            _tally.VideoBytesRcvd += aByteCount;
        }
        /// <summary>
        /// Round-trip milliseconds go to the pings Counter, not the tally, so Sample does not
        /// include them.
        /// </summary>
        public void ReceivedPingResponse( int aRoundTripMillisecs )
        {
            _pings.Add( aRoundTripMillisecs );
        }

        /// <summary>
        /// RoomCountedInterval reads this both as its first baseline and as each later sample.
        /// </summary>
        public RoomTally Sample { get { return (_tally); } }
    }
}
