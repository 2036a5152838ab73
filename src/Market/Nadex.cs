using System;
using System.Globalization;

namespace AT.Market.Nadex
{
    /// <summary>
    /// The bid and ask of a Nadex instrument, as the feed sends them: Id, Bid, Ask, LastUpdated
    /// </summary>
    public class NadexPrice
    {
        public string Id;
        public double Bid, Ask;
        public DateTime LastUpdated;

        public static NadexPrice FromFields(string[] fields)
        {
            return FromFields<NadexPrice>(fields);
        }

        protected static T FromFields<T>(string[] fields) where T : NadexPrice, new()
        {
            return new T
            {
                Id = fields[0],
                Bid = double.Parse(fields[1], CultureInfo.InvariantCulture),
                Ask = double.Parse(fields[2], CultureInfo.InvariantCulture),
                LastUpdated = DateTime.Parse(fields[3], CultureInfo.InvariantCulture)
            };
        }
    }

    /// <summary>
    /// A Nadex binary option with its latest price
    /// </summary>
    public class NadexBinary : NadexPrice
    {
        public static NadexBinary FromFields(char separator, string fields)
        {
            return FromFields<NadexBinary>(fields.Split(separator));
        }
    }

    /// <summary>
    /// A Nadex bull spread with its latest price
    /// </summary>
    public class NadexBullSpread : NadexPrice
    {
        public static NadexBullSpread FromFields(char separator, string fields)
        {
            return FromFields<NadexBullSpread>(fields.Split(separator));
        }
    }
}
