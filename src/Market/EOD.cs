using System;

namespace AT.Market
{
    /// <summary>
    /// One end-of-day record of a symbol
    /// </summary>
    public class EOD
    {
        public string Symbol;
        public DateTime Date;
        public double Open, High, Low, Close;
        public long Volume;
    }
}
