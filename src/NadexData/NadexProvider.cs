/*
 * Holds bull spread and binary contracts in two shapes: arrays that share one timestamp, and
 * dictionaries keyed by GUID together with per-GUID price arrays keyed by time.
 */
using System;
using System.Collections.Generic;

namespace AT.Helpers.NadexData
{
    public class NadexHistoricalEOMDataIn
    {
        public DateTime Timestamp;
        public AT.Market.Nadex.NadexBullSpread[] Bullspreads;
        public AT.Market.Nadex.NadexBinary[] Binaries;
    }

    public class NadexHistoricalEOMDataOut
    {
        public Dictionary<Guid, AT.Market.Nadex.NadexBullSpread> BullSpreads;
        public Dictionary<Guid, AT.Market.Nadex.NadexBinary> Binaries;
        public Dictionary<Guid, Dictionary<DateTime, double[]>> Prices;
    }
}
