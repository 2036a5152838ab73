// Stand-in for the outside servers that AT.Helpers calls and that can't be had here: the data
// server (http://data.tradingdata.example/EOD.ashx and IVolatility.ashx) and the feed server
// (http://data.marketfeed.example/NadexData.ashx and NinjaTraderLivePrices.ashx) on port 80, the
// announcements API (https://api.tradingdata.example/api/NtToolkitAnnouncement) on 443, and Gmail's
// SMTP (smtp.gmail.com) on 587 and 25. It listens on 127.0.0.1; stubs/up points the servers' names
// at it through the hosts file. Its data folder is $STUBS_DATA; at each start it makes a new
// self-signed certificate for api.tradingdata.example and smtp.gmail.com, written there as stand-in.pem.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using AT.Market;
using AT.Market.IVolatility;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using AT.Helpers.Stubs;

var data = Environment.GetEnvironmentVariable("STUBS_DATA");
var certificateRequest = new CertificateRequest("CN=api.tradingdata.example", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
var names = new SubjectAlternativeNameBuilder();
names.AddDnsName("api.tradingdata.example");
names.AddDnsName("smtp.gmail.com");
certificateRequest.CertificateExtensions.Add(names.Build());
var certificate = certificateRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(7));
File.WriteAllText(Path.Combine(data, "stand-in.pem"), certificate.ExportCertificatePem());
Smtp.Listen(587, certificate, Path.Combine(data, "mail"));
Smtp.Listen(25, certificate, Path.Combine(data, "mail"));

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(IPAddress.Loopback, 80);
    kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(certificate));
});
var app = builder.Build();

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

var announcements = new AnnouncementBoard(Path.Combine(data, "announcements.json"));
app.MapGet("/api/NtToolkitAnnouncement", (string userReference) => announcements.Fetch(userReference));
app.MapPost("/api/NtToolkitAnnouncement", announcements.SetRead);

app.Run();
