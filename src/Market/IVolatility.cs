using System;

namespace AT.Market.IVolatility
{
    /// <summary>
    /// The implied volatility of a futures instrument on a date
    /// </summary>
    public class FuturesInstrumentDataPoint
    {
        public string Symbol;
        public DateTime Date;
        public double ImpliedVolatility;
    }

    /// <summary>
    /// The implied volatility of a futures master instrument on a date
    /// </summary>
    public class FuturesMasterInstrumentDataPoint
    {
        public string Symbol;
        public DateTime Date;
        public double ImpliedVolatility;
    }
}
