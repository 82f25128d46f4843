/*
 * Turns the running totals of a RoomCounters into per-interval figures. The constructor records
 * the source's current sample as its baseline. Each Update takes a new sample, stores the new
 * sample minus the baseline as the interval, and makes the new sample the baseline; the ping and
 * stream intervals update alongside. The count and byte properties read only the stored interval,
 * so they change only when Update is called.
 */
namespace Base.Metrics
{
    public class RoomCountedInterval
    {
        private CountedInterval _pings;
        private StreamManagerCountedInterval _stream;

        private RoomCounters _current;
        private RoomTally    _previous;
        private RoomTally _interval;

        private bool _lostTcpIsEmpty;
        private bool _lostUdpIsEmpty;

        public RoomCountedInterval( RoomCounters aSource )
        {
            _pings = new CountedInterval( aSource.Pings );
            _stream = new StreamManagerCountedInterval( aSource.StreamCounters );
            _current = aSource;
            _previous = aSource.Sample;
            _interval.Clear();
        }
        public void Update()
        {
            _pings.Update();
            _stream.Update();

            // An empty flag is true only when losses were zero in both the previous interval and
            // the current one. For example, one lost TCP connection in an interval makes
            // IsLostTcpConnectionsEmpty false for that Update and for the next one.
            bool priorIsEmptyTcp = _interval.LostTcp == 0;
            bool priorIsEmptyUdp = _interval.LostUdp == 0;

            RoomTally temp = _current.Sample;
            _interval = temp - _previous;
            _previous = temp;

            _lostTcpIsEmpty = priorIsEmptyTcp && (_interval.LostTcp == 0);
            _lostUdpIsEmpty = priorIsEmptyUdp && (_interval.LostUdp == 0);
        }

        public CountedInterval Pings { 
            get {  return(_pings); }
        }

        public StreamManagerCountedInterval StreamMeasurements
        {
            get { return (_stream); }
        }
        /// <summary>
        /// Sum of the TCP and UDP losses in the last interval, not since creation.
        /// </summary>
        public int LostConnections
        {
            get { return( LostTcpConnections + LostUdpConnections ); }
        }
        public bool IsLostTcpConnectionsEmpty
        {
            get { return (_lostTcpIsEmpty); }
        }
        public int LostTcpConnections
        {
            get { return(_interval.LostTcp); }
        }
        public bool IsLostUdpConnectionsEmpty
        {
            get { return (_lostUdpIsEmpty); }
        }
        public int LostUdpConnections
        {
            get { return(_interval.LostUdp); }
        }
        public long BytesSent
        {
            get { return( BytesSentTcp + BytesSentUdp ); }
        }
        public long BytesSentTcp
        {
            get { return(_interval.BytesSentTcp); }
        }
        public long BytesSentUdp
        {
            get { return(_interval.BytesSentUdp); }
        }
        /// <summary>
        /// Overall received bytes only; the audio and video totals in RoomCounters are not
        /// differenced here.
        /// </summary>
        public long BytesReceived
        {
            get { return(_interval.BytesRcvd); }
        }

        public override string ToString()
        {
            return string.Format( "Pings=[ {0} ], StreamMgr=[ {1} ], LostTcpConnections={2}, LostUdpConnections={3}, BytesSentTcp={4}, BytesSentUdp={5}, BytesReceived={6} ", _pings, _stream, LostTcpConnections, LostUdpConnections, BytesSentTcp, BytesSentUdp, BytesReceived );
        }
    }
}
