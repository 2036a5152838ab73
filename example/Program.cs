// A short example of AT.Helpers as a caller uses it. Run it under the stand-ins:
//     stubs/up dotnet run --project example
using System;
using AT.Helpers;
using AT.Helpers.EOD;
using AT.Helpers.NinjaTraderLivePrices;

var today = DateTime.Today;
Console.WriteLine(EODProvider.SetEODs(new[]
{
    new AT.Market.EOD { Symbol = "ES", Date = today.AddDays(-2), Open = 6020, High = 6055, Low = 6011.5, Close = 6048.25, Volume = 1523400 },
    new AT.Market.EOD { Symbol = "ES", Date = today.AddDays(-1), Open = 6048.5, High = 6060, Low = 6031, Close = 6051.5, Volume = 1398211 },
    new AT.Market.EOD { Symbol = "NQ", Date = today.AddDays(-1), Open = 21410, High = 21502.25, Low = 21388, Close = 21489, Volume = 612907 }
}));
foreach (var eod in EODProvider.GetEODs("ES", 7))
{
    Console.WriteLine($"{eod.Symbol} {eod.Date:yyyy-MM-dd} open {eod.Open} high {eod.High} low {eod.Low} close {eod.Close} volume {eod.Volume}");
}

// DecryptToString needs the same key and the same final argument, as on the next line, to give the
// text back.
var encrypted = Cryptography.Encrypt("Buy 2 ES at 6050", "example key", true);
Console.WriteLine($"Encrypted and compressed to {encrypted.Length} bytes; decrypted: {Cryptography.DecryptToString(encrypted, "example key", true)}");

NinjaTraderLivePricesSource.Start();
// Waits for data so that AllData is read only after prices have come in; Stop ends the source once
// they are printed.
NinjaTraderLivePricesSource.WaitForData();
foreach (var price in NinjaTraderLivePricesSource.AllData.Values)
{
    Console.WriteLine($"{price.Symbol}: bid {price.Bid} ask {price.Ask} last {price.Last}");
}
NinjaTraderLivePricesSource.Stop();
