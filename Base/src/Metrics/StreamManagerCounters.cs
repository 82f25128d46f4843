/*
 * Holds one RateCounter per transport, created with the object and never replaced, so intervals
 * built over them stay tied to them.
 */
namespace Base.Metrics
{
    public class StreamManagerCounters
    {
        private RateCounter _tcp;
        private RateCounter _udp;

        public StreamManagerCounters()
        {
            _tcp = new RateCounter();
            _udp = new RateCounter();
        }

        public RateCounter Tcp { get { return (_tcp); } }
        public RateCounter Udp { get { return (_udp); } }
    }
}
