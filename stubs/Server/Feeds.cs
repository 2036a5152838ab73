using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace AT.Helpers.Stubs
{
    /// <summary>
    /// The feed server's answers, built afresh at each request from the data folder's files:
    /// liveprices.csv (symbol,bid,ask,last,lastUpdate) and nadex-ACCOUNT.csv (binary|bullspread,id,bid,ask,lastUpdated)
    /// </summary>
    public static class Feeds
    {
        public static IResult LivePrices(string data)
        {
            return Results.Text(string.Join('\u0002', ReadRows(Path.Combine(data, "liveprices.csv")).Select(r => string.Join('\u0001', r))));
        }

        public static IResult Nadex(string data, HttpRequest request)
        {
            var file = Path.Combine(data, "nadex-" + request.Query["account"] + ".csv");
            if (!File.Exists(file))
            {
                return Results.NotFound("no such account");
            }
            var rows = ReadRows(file);
            return Results.Text(Part(rows, "binary", request.Query["lastReceivedBinariesVersion"]) + "\u0003"
                + Part(rows, "bullspread", request.Query["lastReceivedBullSpreadsVersion"]));
        }

        private static string[][] ReadRows(string file)
        {
            return File.ReadAllLines(file).Where(l => l.Length > 0).Select(l => l.Split(',')).ToArray();
        }

        private static string Part(string[][] rows, string kind, string lastVersion)
        {
            var instruments = rows.Where(r => r[0] == kind).Select(r => r.Skip(1).ToArray()).ToArray();
            var ids = string.Join(",", instruments.Select(i => i[0]));
            var version = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(ids)));
            var fields = string.Join('\u0002', instruments.Select(i => string.Join('\u0001', i)));
            return "version:" + version + "\ninstruments:" + (version == lastVersion ? "null" : fields) + "\nprices:" + fields;
        }
    }
}
