// Stand-in for the outside servers that AT.Helpers calls and that can't be had here: the data
// server (http://data.tradingdata.example/EOD.ashx and IVolatility.ashx) and the feed server
// (http://data.marketfeed.example/NadexData.ashx and NinjaTraderLivePrices.ashx). It listens on 127.0.0.1;
// stubs/up points the servers' names at it through the hosts file. Its data folder is $STUBS_DATA.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using AT.Market;
using AT.Market.IVolatility;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using AT.Helpers.Stubs;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, 80);
});
var app = builder.Build();

var data = Environment.GetEnvironmentVariable("STUBS_DATA");
var eods = new Store<EOD>(e => e.Symbol, e => e.Date);
var futures = new Store<FuturesInstrumentDataPoint>(p => p.Symbol, p => p.Date);
var futuresMasters = new Store<FuturesMasterInstrumentDataPoint>(p => p.Symbol, p => p.Date);
var jobs = new Dictionary<string, Func<HttpRequest, Task<IResult>>>(StringComparer.OrdinalIgnoreCase)
{
    ["EOD/setEOD"] = eods.Set,
    ["EOD/getEOD"] = eods.Get,
    ["IVolatility/setFuturesDataPoints"] = futures.Set,
    ["IVolatility/getFuturesDataPoints"] = futures.Get,
    ["IVolatility/setFuturesMasterDataPoints"] = futuresMasters.Set,
    ["IVolatility/getFuturesMasterDataPoints"] = futuresMasters.Get,
    ["NinjaTraderLivePrices/getLivePrices"] = request => Task.FromResult(Feeds.LivePrices(data)),
    ["NadexData/GetAll"] = request => Task.FromResult(Feeds.Nadex(data, request))
};
app.Map("/{page}.ashx", (string page, HttpRequest request) =>
    jobs.TryGetValue(page + "/" + request.Query["job"], out var job) ? job(request) : Task.FromResult(Results.BadRequest("unknown job")));

app.Run();
