namespace Base.Metrics
{
    /// <summary>
    /// the metric type
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// undefined metric type
        /// </summary>
        UnDefined = 0,

        /// <summary>
        /// a counter for the metric
        /// </summary>
        CounterUint32 = 1,

        /// <summary>
        /// unsigned metric
        /// </summary>
        GaugeUInt32 = 2,

        /// <summary>
        /// Signed Integer metric
        /// </summary>
        GaugeSInt32 = 3,

        /// <summary>
        /// Floating point Single precision Gauge
        /// </summary>
        GaugeFloat32 = 4
    }
}
