/*
 * Pairs a TCP and a UDP RateCountedInterval, built over the matching RateCounters of one
 * StreamManagerCounters, so Clear and Update act on both transports together.
 */
namespace Base.Metrics
{
    public class StreamManagerCountedInterval
    {
        private RateCountedInterval _tcp;
        private RateCountedInterval _udp;

        public StreamManagerCountedInterval(StreamManagerCounters aStreamsCounter)
        {
            _tcp = new RateCountedInterval( aStreamsCounter.Tcp );
            _udp = new RateCountedInterval( aStreamsCounter.Udp );
        }

        public void Clear()
        {
            _tcp.Clear();
            _udp.Clear();
        }
        /// <summary>
        /// RoomCountedInterval.Update calls this, and Tcp and Udp advance only when it runs.
        /// </summary>
        public void Update()
        {
            _tcp.Update();
            _udp.Update();
        }

        public RateCountedInterval Tcp { get {return(_tcp);} }
        public RateCountedInterval Udp { get {return(_udp);} }

        public override string ToString()
        {
            return string.Format( "Tcp=[ {0} ], Udp=[ {1} ]", _tcp, _udp );
        }
    }
}
