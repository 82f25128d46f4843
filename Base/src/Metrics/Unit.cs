/*
 * Metric units in blocks: time from 1, plain magnitudes from 0x10, byte sizes from 0x20.
 */
namespace Base.Metrics
{
    /// <summary>
    /// metric unit
    /// </summary>
    public enum Unit
    {
        /// <summary>
        /// not currently implemented
        /// </summary>
        Unknown = 0,

        OneHundredNanoSeconds = 1,
        Microseconds,
        Milliseconds,
        Seconds,
        Minutes,
        Hours,
        One = 0x10,
        Thousands,
        Millions,
        Billions,
        Trillions,
        Bytes = 0x20,
        KiloBytes,
        MegaBytes,
        GibaBytes,
        TeraBytes,
        /// <summary>
        /// Rates pack a byte unit over a time unit: 8453 is 0x2105, KiloBytes 0x21 over Minutes 5.
        /// </summary>
        BytesPerSecond = 0x2004,
        KBytesPerSecond = 8452,
        MBytesPerSecond = 8708,
        GBytesPerSecond = 8964,
        TBytesPerSecond = 9220,
        KBytesPerMinute = 8453
    }
}
