using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AT.Helpers.NadexData;
using AT.Helpers.NinjaTraderLivePrices;
using Xunit;

namespace AT.Helpers.Tests
{
    /// <summary>
    /// Runs under stubs/up, against the feed stand-in and the data files in STUBS_DATA
    /// </summary>
    public class FeedTests
    {
        private static readonly string data = Environment.GetEnvironmentVariable("STUBS_DATA");

        private static string[][] ReadRows(string name)
        {
            return File.ReadAllLines(Path.Combine(data, name)).Where(l => l.Length > 0).Select(l => l.Split(',')).ToArray();
        }

        private static void WriteRows(string name, IEnumerable<string[]> rows)
        {
            var file = Path.Combine(data, name);
            File.WriteAllLines(file + ".new", rows.Select(r => string.Join(",", r)));
            File.Move(file + ".new", file, true);
        }

        /// <summary>
        /// The files use '.' decimals, so the invariant culture is needed here while the default
        /// culture is German.
        /// </summary>
        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Polls up to 200 times, 25 ms apart, for about 5 seconds. The final assert makes a
        /// condition that is never met fail instead of hang.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++) Thread.Sleep(25);
            Assert.True(condition());
        }

        [Fact]
        public void LivePricesFollowTheFeed()
        {
            var rows = ReadRows("liveprices.csv");
            var received = new ManualResetEventSlim();
            // The handler is attached before Start, so the first delivery can't be missed; the
            // wait below checks it.
            NinjaTraderLivePricesSource.ReceivedPrices += received.Set;
            // Under de-DE, '.' is a group separator, so a bid such as 6050.25 read with the
            // current culture would not match.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            NinjaTraderLivePricesSource.Start();
            NinjaTraderLivePricesSource.WaitForData();
            foreach (var row in rows)
            {
                // Each row is symbol, bid, ask, last, lastUpdate, and lastUpdate is a whole
                // number.
                var price = NinjaTraderLivePricesSource.Get(row[0]);
                Assert.Equal(new[] { Number(row[1]), Number(row[2]), Number(row[3]) }, new[] { price.Bid, price.Ask, price.Last });
                Assert.Equal(long.Parse(row[4]), price.LastUpdate);
            }
            // The source must hold exactly the file's symbols, no more and no fewer.
            Assert.Equal(rows.Select(r => r[0]).OrderBy(s => s), NinjaTraderLivePricesSource.AllData.Keys.OrderBy(s => s));
            Assert.Null(NinjaTraderLivePricesSource.Get("NO SUCH SYMBOL"));
            Assert.True(received.Wait(5000));
            NinjaTraderLivePricesSource.Stop();
            // Puts the default culture back so that later tests don't run under German.
            CultureInfo.DefaultThreadCurrentCulture = null;
        }

        [Fact]
        public void NadexSourceFollowsTheDemoAccount()
        {
            var rows = ReadRows("nadex-demo.csv");
            var newBinaries = new List<string>();
            var newBullSpreads = new List<string>();
            var removedBinaries = new List<string>();
            var source = new NadexInstrumentSource(NadexInstrumentSource.Accounts.Demo);
            source.NewBinaries += binaries => newBinaries.AddRange(binaries.Select(b => b.Id));
            source.NewBullSpreads += bullSpreads => newBullSpreads.AddRange(bullSpreads.Select(b => b.Id));
            source.RemovedBinaries += binaries => removedBinaries.AddRange(binaries.Select(b => b.Id));
            source.Start();
            source.WaitForData();

            // After the first data, every binary and bull spread in the file must have been
            // reported new exactly once.
            Assert.Equal(rows.Where(r => r[0] == "binary").Select(r => r[1]).OrderBy(s => s), newBinaries.OrderBy(s => s));
            Assert.Equal(rows.Where(r => r[0] == "bullspread").Select(r => r[1]).OrderBy(s => s), newBullSpreads.OrderBy(s => s));
            // Rows are kind, id, bid, ask, lastUpdated, so [3] is the ask and [4] the update time.
            var spread = rows.First(r => r[0] == "bullspread");
            Assert.Equal(Number(spread[3]), source.GetBullSpreads()[spread[1]].Ask);
            Assert.Equal(DateTime.Parse(spread[4], CultureInfo.InvariantCulture), source.GetBullSpreads()[spread[1]].LastUpdated);

            var changed = rows.First(r => r[0] == "binary");
            changed[2] = "99.5";
            WriteRows("nadex-demo.csv", rows);
            WaitUntil(() => source.GetBinaries()[changed[1]].Bid == 99.5);
            Assert.Equal(rows.Count(r => r[0] == "binary"), newBinaries.Count);

            // Dropping a binary changes the id list and therefore the version. The source must
            // report exactly that id removed, drop it, and keep the other rows.
            var gone = rows.Last(r => r[0] == "binary");
            // != compares references here, so only the very row chosen as gone is left out.
            WriteRows("nadex-demo.csv", rows.Where(r => r != gone));
            WaitUntil(() => removedBinaries.Count > 0);
            Assert.Equal(gone[1], Assert.Single(removedBinaries));
            Assert.False(source.GetBinaries().ContainsKey(gone[1]));
            Assert.Equal(rows.Length - 1, source.GetBinaries().Count + source.GetBullSpreads().Count);
            source.Stop();
        }

        [Fact]
        public void NadexSourceReportsADownloadErrorOnce()
        {
            var errors = 0;
            var source = new NadexInstrumentSource(NadexInstrumentSource.Accounts.Live);
            source.DownloadError += () => Interlocked.Increment(ref errors);
            source.Start();
            Thread.Sleep(2500);
            source.Stop();
            Assert.Equal(1, errors);
            Assert.False(source.GotData);
        }
    }
}
