/*
 * Polls a remote feed on a background thread about once a second. It keeps in-memory sets of
 * binary and bull-spread instruments keyed by Id, with their latest bid, ask and update time. Each
 * poll sends back the version strings from the previous response. The reply is split into a
 * binaries section and a bull-spreads section, and each is parsed, compared with the current set
 * and priced. Set changes are reported through the New and Removed events and then PriceUpdate
 * fires, all under the lock the getters also take.
 */
using AT.Market.Nadex;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;

namespace AT.Helpers.NadexData
{
    public class NadexInstrumentSource
    {
        /// <summary>
        /// Serialized by name, so JSON holds "Demo" or "Live" rather than 0 or 1.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum Accounts
        {
            Demo,
            Live
        }
        public delegate void BinariesHandler(NadexBinary[] binaries);
        public delegate void BullSpreadsHandler(NadexBullSpread[] bullSpreads);
        public delegate void SimpleHandler();
        /// <summary>
        /// These events are raised on the worker thread while the lock is held, so a handler blocks
        /// getters called from other threads until it returns. Each one receives only the
        /// instruments that changed in this poll, and it is skipped when there are none.
        /// </summary>
        public event BinariesHandler NewBinaries;
        public event BinariesHandler RemovedBinaries;
        public event BullSpreadsHandler NewBullSpreads;
        public event BullSpreadsHandler RemovedBullSpreads;
        /// <summary>
        /// Raised after every successfully parsed download, even when no instrument was added or
        /// removed.
        /// </summary>
        public event SimpleHandler PriceUpdate;
        /// <summary>
        /// Raised once when downloads start failing, not on every failed poll; see TryDownload.
        /// </summary>
        public event SimpleHandler DownloadError;
        /// <summary>
        /// Guards both dictionaries and gotData; taken by Update and by every public getter.
        /// </summary>
        private readonly object sync = new object();
        /// <summary>
        /// Last version string received for each section; empty before the first response and
        /// echoed back in the next request.
        /// </summary>
        private string binariesVersion = string.Empty,
                       bullSpreadsVersion = string.Empty;
        private readonly Dictionary<string, NadexBinary> binaries =
            new Dictionary<string, NadexBinary>();
        private readonly Dictionary<string, NadexBullSpread> bullSpreads =
            new Dictionary<string, NadexBullSpread>();
        /// <summary>
        /// Lowercase account name sent as a query parameter, set from the Accounts value in the
        /// constructor.
        /// </summary>
        private string account;
        private bool gotData;
        private bool downloadError;
        private Thread workerThread;
        private bool stop;
        /// <summary>
        /// Lets Stop wake the worker from its one-second wait instead of letting the wait run out.
        /// </summary>
        private AutoResetEvent stopEvent = new AutoResetEvent(false);
        public NadexInstrumentSource(Accounts account)
        {
            switch (account)
            {
                case Accounts.Demo:
                    this.account = "demo";
                    break;
                case Accounts.Live:
                    this.account = "live";
                    break;
            }
        }
        public void Start()
        {
            stop = false;
            // A background thread, so it does not keep the process alive on its own.
            workerThread = new Thread(Work);
            workerThread.IsBackground = true;
            workerThread.Start();
        }
        /// <summary>
        /// Setting the event makes the worker leave its wait at once and see the flag; an Update
        /// already running finishes first.
        /// </summary>
        public void Stop()
        {
            stop = true;
            stopEvent.Set();
        }
        private void Work()
        {
            // Any exception from a poll, such as a response with too few sections or lines, is
            // swallowed so polling goes on next cycle.
            while (!stop)
            {
                try
                {
                    Update();
                }
                catch
                {
                }
                // Pause of about one second between polls, cut short when Stop signals.
                stopEvent.WaitOne(1000);
            }
        }
        private void Update()
        {
            string downloaded;
            if (TryDownload(out downloaded))
            {
                string rawBinaries,
                       rawBullSpreads;
                ExtractRawBinaryAndBullSpreadInfo(downloaded, out rawBinaries, out rawBullSpreads);
                lock (sync)
                {
                    Dictionary<string, NadexBinary> removedBinaries, insertedBinaries;
                    // Both sections are processed before any event fires, so handlers see both
                    // sets already updated.
                    ProcessBinaries(rawBinaries, out removedBinaries, out insertedBinaries);
                    Dictionary<string, NadexBullSpread> removedBullSpreads, insertedBullSpreads;
                    ProcessBullSpreads(rawBullSpreads, out removedBullSpreads, out insertedBullSpreads);
                    if (removedBinaries != null && removedBinaries.Count > 0 && RemovedBinaries != null) RemovedBinaries(removedBinaries.Values.ToArray());
                    if (insertedBinaries != null && insertedBinaries.Count > 0 && NewBinaries != null) NewBinaries(insertedBinaries.Values.ToArray());
                    if (removedBullSpreads != null && removedBullSpreads.Count > 0 && RemovedBullSpreads != null) RemovedBullSpreads(removedBullSpreads.Values.ToArray());
                    if (insertedBullSpreads != null && insertedBullSpreads.Count > 0 && NewBullSpreads != null) NewBullSpreads(insertedBullSpreads.Values.ToArray());
                    if (PriceUpdate != null) PriceUpdate();
                    // Set only after a download was parsed to the end, so WaitForData returns once
                    // real data is in the sets.
                    gotData = true;
                }
            }
        }
        /// <summary>
        /// Sends the stored version strings and the account. A success clears the error flag, so
        /// the next failure raises DownloadError again; for example, fail, fail, succeed, fail
        /// raises it twice.
        /// </summary>
        private bool TryDownload(out string result)
        {
            try
            {
                string url = string.Format("http://data.marketfeed.example/NadexData.ashx?job=GetAll&lastReceivedBinariesVersion={0}&lastReceivedBullSpreadsVersion={1}&account={2}",
                                           binariesVersion, bullSpreadsVersion, account);
                using var client = new WebClient();
                result = client.DownloadString(url);
                downloadError = false;
                return true;
            }
            catch
            {
                if (!downloadError)
                {
                    downloadError = true;
                    if (DownloadError != null) DownloadError();
                }
                result = null;
                return false;
            }
        }
        private void ExtractRawBinaryAndBullSpreadInfo(string input, out string rawBinaries, out string rawBullSpreads)
        {
            var parts = input.Split('\u0003');
            rawBinaries = parts[0];
            rawBullSpreads = parts[1];
        }
        /// <summary>
        /// Each section holds three lines: version, instruments and prices. Each line is a label, a
        /// colon and a value, and splitting with a limit of 2 keeps any further colons inside the
        /// value.
        /// </summary>
        private void ExtractInfoParts(string info, out string version, out string instruments, out string prices)
        {
            var parts = info.Split('\n');
            version = parts[0].Split(new char[] { ':' }, 2)[1];
            instruments = parts[1].Split(new char[] { ':' }, 2)[1];
            prices = parts[2].Split(new char[] { ':' }, 2)[1];
        }
        private NadexPrice[] GetPrices(string prices)
        {
            var parts = prices.Split('\u0002');
            return parts.Select(p => NadexPrice.FromFields(p.Split('\u0001'))).ToArray();
        }
        private void ProcessBinaries(string rawBinaries, out Dictionary<string, NadexBinary> removedBinaries, out Dictionary<string, NadexBinary> insertedBinaries)
        {
            removedBinaries = insertedBinaries = null;
            string instruments, prices;
            // Writes the received version straight into binariesVersion, so the next request
            // echoes it.
            ExtractInfoParts(rawBinaries, out binariesVersion, out instruments, out prices);
            // An empty instrument list means there are no binaries, so every stored binary is
            // removed.
            if (string.IsNullOrEmpty(instruments))
            {
                var newBinaries = new Dictionary<string, NadexBinary>();
                removedBinaries = RemoveOldBinaries(newBinaries);
                insertedBinaries = InsertNewBinaries(newBinaries);
            }
            else if (instruments != "null")
            {
                var parts = instruments.Split('\u0002');
                var newBinaries = parts.Select(s => NadexBinary.FromFields('\u0001', s)).ToDictionary(b => b.Id);
                removedBinaries = RemoveOldBinaries(newBinaries);
                insertedBinaries = InsertNewBinaries(newBinaries);
            }
            // Prices are applied after the set changes, so newly inserted binaries get prices from
            // the same response.
            if (!string.IsNullOrEmpty(prices)) SetBinaryPrices(prices);
        }
        /// <summary>
        /// Returns the stored binaries that are absent from the new set and drops them from the
        /// store.
        /// </summary>
        private Dictionary<string, NadexBinary> RemoveOldBinaries(Dictionary<string, NadexBinary> newBinaries)
        {
            var removedFromSource = new Dictionary<string, NadexBinary>();
            // Materialized with ToArray, because removing from binaries while the Except query
            // still enumerates its keys would throw.
            string[] idsToRemove = binaries.Keys.Except(newBinaries.Keys).ToArray();
            foreach (var id in idsToRemove)
            {
                removedFromSource.Add(id, binaries[id]);
                binaries.Remove(id);
            }
            return removedFromSource;
        }
        /// <summary>
        /// Only Ids not already stored are added, and an Id present in both keeps its existing
        /// object and is not reported. For example, stored {A,B} and new {B,C} give removed {A} and
        /// inserted {C}.
        /// </summary>
        private Dictionary<string, NadexBinary> InsertNewBinaries(Dictionary<string, NadexBinary> newBinaries)
        {
            var insertedIntoSource = new Dictionary<string, NadexBinary>();
            foreach (var id in newBinaries.Keys)
            {
                if (!binaries.ContainsKey(id))
                {
                    var binary = newBinaries[id];
                    insertedIntoSource.Add(id, binary);
                    binaries.Add(id, binary);
                }
            }
            return insertedIntoSource;
        }
        /// <summary>
        /// Prices for Ids that are not in the store are ignored.
        /// </summary>
        private void SetBinaryPrices(string rawPrices)
        {
            var parts = GetPrices(rawPrices);
            foreach (var price in parts)
            {
                if (binaries.ContainsKey(price.Id))
                {
                    NadexBinary existing = binaries[price.Id];
                    existing.Bid = price.Bid;
                    existing.Ask = price.Ask;
                    existing.LastUpdated = price.LastUpdated;
                }
            }
        }
        /// <summary>
        /// Same flow as ProcessBinaries for the bull-spread section. An empty list clears the set,
        /// "null" keeps it, and anything else is the full set to compare; prices are applied
        /// afterwards.
        /// </summary>
        private void ProcessBullSpreads(string rawBullSpreads, out Dictionary<string, NadexBullSpread> removedBullSpreads, out Dictionary<string, NadexBullSpread> insertedBullSpreads)
        {
            removedBullSpreads = insertedBullSpreads = null;
            string bullSpreads, prices;
            ExtractInfoParts(rawBullSpreads, out bullSpreadsVersion, out bullSpreads, out prices);
            if (string.IsNullOrEmpty(bullSpreads))
            {
                var newBullSpreads = new Dictionary<string, NadexBullSpread>();
                removedBullSpreads = RemoveOldBullSpreads(newBullSpreads);
                insertedBullSpreads = InsertNewBullSpreads(newBullSpreads);
            }
            else if (bullSpreads != "null")
            {
                var parts = bullSpreads.Split('\u0002');
                var newBullSpreads = parts.Select(s => NadexBullSpread.FromFields('\u0001', s)).ToDictionary(b => b.Id);
                removedBullSpreads = RemoveOldBullSpreads(newBullSpreads);
                insertedBullSpreads = InsertNewBullSpreads(newBullSpreads);
            }
            if (!string.IsNullOrEmpty(prices)) SetBullSpreadPrices(prices);
        }
        /// <summary>
        /// Same as RemoveOldBinaries, for bull spreads; ToArray avoids changing the dictionary
        /// during enumeration.
        /// </summary>
        private Dictionary<string, NadexBullSpread> RemoveOldBullSpreads(Dictionary<string, NadexBullSpread> newBullSpreads)
        {
            var removedFromSource = new Dictionary<string, NadexBullSpread>();
            string[] idsToRemove = bullSpreads.Keys.Except(newBullSpreads.Keys).ToArray();
            foreach (var id in idsToRemove)
            {
                removedFromSource.Add(id, bullSpreads[id]);
                bullSpreads.Remove(id);
            }
            return removedFromSource;
        }
        /// <summary>
        /// Same as InsertNewBinaries: stored Ids keep their objects and only unseen Ids are added
        /// and reported.
        /// </summary>
        private Dictionary<string, NadexBullSpread> InsertNewBullSpreads(Dictionary<string, NadexBullSpread> newBullSpreads)
        {
            var insertedIntoSource = new Dictionary<string, NadexBullSpread>();
            foreach (var id in newBullSpreads.Keys)
            {
                if (!bullSpreads.ContainsKey(id))
                {
                    var bullSpread = newBullSpreads[id];
                    insertedIntoSource.Add(id, bullSpread);
                    bullSpreads.Add(id, bullSpread);
                }
            }
            return insertedIntoSource;
        }
        private void SetBullSpreadPrices(string rawPrices)
        {
            var parts = GetPrices(rawPrices);
            foreach (var price in parts)
            {
                if (bullSpreads.ContainsKey(price.Id))
                {
                    NadexBullSpread existing = bullSpreads[price.Id];
                    existing.Bid = price.Bid;
                    existing.Ask = price.Ask;
                    existing.LastUpdated = price.LastUpdated;
                }
            }
        }
        /// <summary>
        /// Returns a new dictionary taken under the lock, so the caller can enumerate it while the
        /// worker keeps updating the store.
        /// </summary>
        public Dictionary<string, NadexBullSpread> GetBullSpreads()
        {
            Dictionary<string, NadexBullSpread> result;
            lock (sync)
                result = new Dictionary<string, NadexBullSpread>(bullSpreads);
            return result;
        }
        public NadexBullSpread[] GetBullSpreadsArray()
        {
            NadexBullSpread[] result;
            lock (sync)
                result = bullSpreads.Values.ToArray();
            return result;
        }
        public Dictionary<string, NadexBinary> GetBinaries()
        {
            Dictionary<string, NadexBinary> result;
            lock (sync)
                result = new Dictionary<string, NadexBinary>(binaries);
            return result;
        }
        public NadexBinary[] GetBinariesArray()
        {
            NadexBinary[] result;
            lock (sync)
                result = binaries.Values.ToArray();
            return result;
        }
        /// <summary>
        /// True after the first successful update; reading it takes the lock.
        /// </summary>
        public bool GotData
        {
            get
            {
                bool result;
                lock (sync)
                    result = gotData;
                return result;
            }
        }
        /// <summary>
        /// Checks GotData every 20 ms and does not return until an update has succeeded.
        /// </summary>
        public void WaitForData()
        {
            while (!GotData) Thread.Sleep(20);
        }
    }
}
