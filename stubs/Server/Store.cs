using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace AT.Helpers.Stubs
{
    /// <summary>
    /// Keeps the uploaded records of one kind in memory and selects them by symbol and days
    /// </summary>
    public class Store<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly Func<T, string> symbolOf;
        private readonly Func<T, DateTime> dateOf;

        public Store(Func<T, string> symbolOf, Func<T, DateTime> dateOf)
        {
            this.symbolOf = symbolOf;
            this.dateOf = dateOf;
        }

        public async Task<IResult> Set(HttpRequest request)
        {
            var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            var added = WebAPIUtils.Decrypt<T[]>(body.ToArray());
            lock (items)
            {
                items.AddRange(added);
            }
            return Results.Text("Stored " + added.Length + " records");
        }

        public Task<IResult> Get(HttpRequest request)
        {
            string symbol = request.Query["symbol"];
            var since = DateTime.Today.AddDays(-int.Parse(request.Query["numDays"]));
            T[] found;
            lock (items)
            {
                found = items.Where(i => dateOf(i) >= since && (symbol == null || symbolOf(i) == symbol)).ToArray();
            }
            return Task.FromResult(Results.Bytes(WebAPIUtils.Encrypt(found)));
        }
    }
}
