/*
 * Uploads and downloads AT.Market.EOD arrays through one HTTP endpoint, with the job query
 * parameter choosing the operation. Uploads encode the array with WebAPIUtils.Encrypt and return
 * the server's reply as UTF-8 text. Downloads request the encodedJson format and decode the bytes
 * with WebAPIUtils.Decrypt.
 */
using System.Text;
using System.Net;
using AT.Market;

namespace AT.Helpers.EOD
{
    public static class EODProvider
    {
        #region Constants

        private const string urlBase = "http://data.tradingdata.example/EOD.ashx";

        #endregion

        #region Public Interface

        public static string SetEODs(AT.Market.EOD[] eods)
        {
            var url = urlBase + "?job=setEOD";
            using var client = new WebClient();
            return Encoding.UTF8.GetString(client.UploadData(url, WebAPIUtils.Encrypt<AT.Market.EOD[]>(eods)));
        }

        public static AT.Market.EOD[] GetEODs(int numDays)
        {
            // Replace binds tighter than +, so it edits only the literal and never urlBase;
            // numDays 5 gives ...&format=encodedJson&numDays=5.
            var url = urlBase + "?job=getEOD&format=encodedJson&numDays=[numDays]".Replace("[numDays]", numDays.ToString());
            using var client = new WebClient();
            var bytes = client.DownloadData(url);
            return WebAPIUtils.Decrypt<AT.Market.EOD[]>(bytes);
        }

        public static AT.Market.EOD[] GetEODs(string symbol, int numDays)
        {
            var url = urlBase + "?job=getEOD&format=encodedJson&symbol=[symbol]&numDays=[numDays]".Replace("[symbol]", symbol).Replace("[numDays]", numDays.ToString());
            using var client = new WebClient();
            var bytes = client.DownloadData(url);
            return WebAPIUtils.Decrypt<AT.Market.EOD[]>(bytes);
        }

        #endregion
    }
}
