/*
 * Polls a live-price feed about once a second on a static background thread and keeps the latest
 * bid, ask, last and update stamp per symbol. Each successful download replaces the whole price
 * dictionary under a lock, and then ReceivedPrices fires. Get, AllData and GotData read under the
 * same lock.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Web;

namespace AT.Helpers.NinjaTraderLivePrices
{
	public static class NinjaTraderLivePricesSource
	{
		public class LivePrice
		{
			public string Symbol;
			public double Bid, Ask, Last;
			public long LastUpdate;
		}
		public delegate void SimpleHandler();
		public static event SimpleHandler ReceivedPrices;
		private static readonly object sync = new object();
		private static Dictionary<string, LivePrice> prices = new Dictionary<string, LivePrice>();
		private static bool gotData;
		private static Thread workerThread;
		private static bool stop = false;
		private static AutoResetEvent stopEvent = new AutoResetEvent(false);
		public static void Start()
		{
			stop = false;
			workerThread = new Thread(Work);
			workerThread.IsBackground = true;
			workerThread.Start();
		}
		public static void Stop()
		{
			stop = true;
			stopEvent.Set();
		}
		static void Work()
		{
			while (!stop)
			{
				try
				{
					using var client = new WebClient();
					string result = client.DownloadString("http://data.marketfeed.example/NinjaTraderLivePrices.ashx?job=getLivePrices");
					lock (sync)
					{
						// A fresh dictionary each poll, so symbols missing from the response
						// disappear.
						prices = new Dictionary<string, LivePrice>();
						foreach (var instrumentString in result.Split('\u0002'))
						{
							// A malformed entry or a repeated symbol throws here and is skipped
							// alone; for a repeated symbol the first entry stays.
							try
							{
								var parts = instrumentString.Split('\u0001');
								LivePrice lp = new LivePrice()
								{
									Symbol = parts[0],
									Bid = double.Parse(parts[1], CultureInfo.InvariantCulture),
									Ask = double.Parse(parts[2], CultureInfo.InvariantCulture),
									Last = double.Parse(parts[3], CultureInfo.InvariantCulture),
									LastUpdate = long.Parse(parts[4])
								};
								prices.Add(lp.Symbol, lp);
							}
							catch
							{
							}
						}
						gotData = true;
					}
					// Raised outside the lock, on the worker thread.
					if (ReceivedPrices != null) ReceivedPrices();
				}
				catch
				{
				}
				stopEvent.WaitOne(1000);
			}
		}
		public static bool GotData
		{
			get
			{
				bool result;
				lock (sync) result = gotData;
				return result;
			}
		}
		public static void WaitForData()
		{
			while (!GotData) Thread.Sleep(20);
		}
		public static Dictionary<string, LivePrice> AllData
		{
			get
			{
				Dictionary<string, LivePrice> result;
				lock (sync)
					result = new Dictionary<string, LivePrice>(prices);
				return result;
			}
		}
		public static LivePrice Get(string symbol)
		{
			LivePrice result;
			lock (sync)
			{
				// Returns null for a symbol not in the latest poll.
				if (!prices.ContainsKey(symbol))
					result = null;
				else
					result = prices[symbol];
			}
			return result;
		}
	}
}
