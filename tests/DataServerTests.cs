using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AT.Helpers.EOD;
using AT.Helpers.IVolatility;
using AT.Market.IVolatility;
using Xunit;

namespace AT.Helpers.Tests
{
    /// <summary>
    /// Runs under stubs/up, against the data server stand-in
    /// </summary>
    public class DataServerTests
    {
        private static readonly string a = "A" + Guid.NewGuid().ToString("N"), b = "B" + Guid.NewGuid().ToString("N");

        [Fact]
        public void EODsComeBackByDaysAndSymbol()
        {
            var today = DateTime.Today;
            var records = new[]
            {
                new AT.Market.EOD { Symbol = a, Date = today.AddDays(-1), Open = 1, High = 2, Low = 0.5, Close = 1.5, Volume = 100 },
                new AT.Market.EOD { Symbol = a, Date = today.AddDays(-30), Open = 3, High = 3, Low = 3, Close = 3, Volume = 1 },
                new AT.Market.EOD { Symbol = b, Date = today.AddDays(-2), Open = 7, High = 8, Low = 6, Close = 7.5, Volume = 200 }
            };
            Assert.Contains("3", EODProvider.SetEODs(records));

            // With no symbol every stored record of the last 10 days comes back. Records of other
            // tests and runs are dropped here by symbol. A's 30-day-old row falls before today
            // minus 10, which leaves a's day -1 row and b's day -2 row. A and b start with "A" and
            // "B", so this order puts a first.
            var recent = EODProvider.GetEODs(10).Where(e => e.Symbol == a || e.Symbol == b).OrderBy(e => e.Symbol).ToArray();
            Assert.Equal(new[] { a, b }, recent.Select(e => e.Symbol));
            // recent[1] is b's record; every field must survive the encrypted, compressed round
            // trip unchanged.
            Assert.Equal(today.AddDays(-2), recent[1].Date);
            Assert.Equal(new[] { 7, 8, 6, 7.5 }, new[] { recent[1].Open, recent[1].High, recent[1].Low, recent[1].Close });
            Assert.Equal(200, recent[1].Volume);

            // Forty days reach back past today minus 30, so both of a's closes (1.5 and 3) come
            // back.
            Assert.Equal(new[] { 1.5, 3 }, EODProvider.GetEODs(a, 40).Select(e => e.Close).OrderBy(c => c));
            // Ten days keep only a's day -1 row.
            Assert.Equal(1.5, Assert.Single(EODProvider.GetEODs(a, 10)).Close);
        }

        [Fact]
        public void FuturesDataPointsComeBackByDaysAndSymbol()
        {
            var today = DateTime.Today;
            IVolatilityProvider.SetFuturesDataPoints(new[]
            {
                new FuturesInstrumentDataPoint { Symbol = a, Date = today.AddDays(-1), ImpliedVolatility = 0.2 },
                new FuturesInstrumentDataPoint { Symbol = a, Date = today.AddDays(-20), ImpliedVolatility = 0.3 },
                new FuturesInstrumentDataPoint { Symbol = b, Date = today, ImpliedVolatility = 0.4 }
            });
            // The cutoff is today minus 5, so a's day -1 point passes and its day -20 point does
            // not.
            Assert.Equal(0.2, Assert.Single(IVolatilityProvider.GetFuturesDataPoints(a, 5)).ImpliedVolatility);
            // Without a symbol, a's day -1 point and b's point dated today both pass the five-day
            // cutoff.
            Assert.Equal(new[] { 0.2, 0.4 }, IVolatilityProvider.GetFuturesDataPoints(5).Where(p => p.Symbol == a || p.Symbol == b).Select(p => p.ImpliedVolatility).OrderBy(v => v));

            IVolatilityProvider.SetFuturesMasterDataPoints(new[]
            {
                new FuturesMasterInstrumentDataPoint { Symbol = a, Date = today.AddDays(-3), ImpliedVolatility = 0.5 },
                new FuturesMasterInstrumentDataPoint { Symbol = b, Date = today.AddDays(-9), ImpliedVolatility = 0.6 }
            });
            // Master points are stored apart from instrument points. B's day -9 point misses the
            // five-day cutoff, so only a's 0.5 remains.
            Assert.Equal(0.5, Assert.Single(IVolatilityProvider.GetFuturesMasterDataPoints(5), p => p.Symbol == a || p.Symbol == b).ImpliedVolatility);
            Assert.Equal(0.6, Assert.Single(IVolatilityProvider.GetFuturesMasterDataPoints(b, 10)).ImpliedVolatility);
            // A symbol that was never stored gives an empty result, not an error.
            Assert.Empty(IVolatilityProvider.GetFuturesDataPoints(b + "x", 100));
        }

        [Fact]
        public void TimeoutWebClientDownloadsAndGivesUp()
        {
            // Reads the same endpoint without the provider; the bytes must decode with
            // WebAPIUtils' key.
            var bytes = new TimeoutWebClient().DownloadData("http://data.tradingdata.example/EOD.ashx?job=getEOD&format=encodedJson&numDays=1");
            Assert.NotNull(WebAPIUtils.Decrypt<AT.Market.EOD[]>(bytes));

            // Port 0 lets the system pick a free port. The listener is started but never accepts,
            // so a request can connect but never gets an answer.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var port = ((IPEndPoint)silent.LocalEndpoint).Port;
            // Only the client's own limit can end this request, and its status must be Timeout,
            // not a connection failure.
            var error = Assert.Throws<WebException>(() => new TimeoutWebClient(300).DownloadString("http://127.0.0.1:" + port + "/"));
            Assert.Equal(WebExceptionStatus.Timeout, error.Status);
            silent.Stop();
        }
    }
}
