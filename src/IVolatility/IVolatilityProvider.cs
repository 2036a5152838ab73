/*
 * Uploads and downloads futures instrument data points and futures master instrument data points
 * through one HTTP endpoint, with the job query parameter choosing the operation. Each type has a
 * set method and two get overloads over numDays, one of which adds a symbol parameter. Sets encode
 * the array with WebAPIUtils.Encrypt and return the server's reply as UTF-8 text. Gets request
 * encodedJson and decode the response bytes with WebAPIUtils.Decrypt. Every call opens and
 * disposes its own WebClient.
 */
using System;
using System.Text;
using System.Net;
using AT.Market.IVolatility;

namespace AT.Helpers.IVolatility
{
    public static class IVolatilityProvider
    {
        #region Constants

        private const string urlBase = "http://data.tradingdata.example/IVolatility.ashx";

        #endregion

        #region Public Interface

        public static string SetFuturesDataPoints(FuturesInstrumentDataPoint[] dataPoints)
        {
            var url = urlBase + "?job=setFuturesDataPoints";
            using var client = new WebClient();
            // Network or HTTP errors throw WebException from UploadData instead of returning a
            // message.
            return Encoding.UTF8.GetString(client.UploadData(url, WebAPIUtils.Encrypt<FuturesInstrumentDataPoint[]>(dataPoints)));
        }

        public static FuturesInstrumentDataPoint[] GetFuturesDataPoints(int numDays)
        {
            // Replace acts only on the literal, so urlBase is never altered; numDays 30 gives
            // ...&numDays=30.
            var url = urlBase + "?job=getFuturesDataPoints&format=encodedJson&numDays=[numDays]".Replace("[numDays]", numDays.ToString());
            using var client = new WebClient();
            var bytes = client.DownloadData(url);
            return WebAPIUtils.Decrypt<FuturesInstrumentDataPoint[]>(bytes);
        }

        public static FuturesInstrumentDataPoint[] GetFuturesDataPoints(string symbol, int numDays)
        {
            // The symbol is inserted as given: symbol "CL" with numDays 10 gives
            // ...&symbol=CL&numDays=10.
            var url = urlBase + "?job=getFuturesDataPoints&format=encodedJson&symbol=[symbol]&numDays=[numDays]".Replace("[symbol]", symbol).Replace("[numDays]", numDays.ToString());
            using var client = new WebClient();
            var bytes = client.DownloadData(url);
            return WebAPIUtils.Decrypt<FuturesInstrumentDataPoint[]>(bytes);
        }

        public static string SetFuturesMasterDataPoints(FuturesMasterInstrumentDataPoint[] dataPoints)
        {
            // Same flow as SetFuturesDataPoints; only the job name and the element type differ.
            var url = urlBase + "?job=setFuturesMasterDataPoints";
            using var client = new WebClient();
            return Encoding.UTF8.GetString(client.UploadData(url, WebAPIUtils.Encrypt<FuturesMasterInstrumentDataPoint[]>(dataPoints)));
        }

        public static FuturesMasterInstrumentDataPoint[] GetFuturesMasterDataPoints(int numDays)
        {
            var url = urlBase + "?job=getFuturesMasterDataPoints&format=encodedJson&numDays=[numDays]".Replace("[numDays]", numDays.ToString());
            using var client = new WebClient();
            var bytes = client.DownloadData(url);
            return WebAPIUtils.Decrypt<FuturesMasterInstrumentDataPoint[]>(bytes);
        }

        public static FuturesMasterInstrumentDataPoint[] GetFuturesMasterDataPoints(string symbol, int numDays)
        {
            var url = urlBase + "?job=getFuturesMasterDataPoints&format=encodedJson&symbol=[symbol]&numDays=[numDays]".Replace("[symbol]", symbol).Replace("[numDays]", numDays.ToString());
            using var client = new WebClient();
            var bytes = client.DownloadData(url);
            return WebAPIUtils.Decrypt<FuturesMasterInstrumentDataPoint[]>(bytes);
        }

        #endregion
    }
}
