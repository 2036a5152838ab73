using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace AT.Helpers.Stubs
{
    /// <summary>
    /// The announcements API: the data folder's announcements.json, less what each user marked read
    /// and what has expired
    /// </summary>
    public class AnnouncementBoard
    {
        private readonly string file;
        private readonly Dictionary<string, HashSet<Guid>> readMarks = new Dictionary<string, HashSet<Guid>>();

        public AnnouncementBoard(string file)
        {
            this.file = file;
        }

        public IResult Fetch(string userReference)
        {
            var announcements = JsonConvert.DeserializeObject<List<LegacyAnnouncement>>(File.ReadAllText(file));
            lock (readMarks)
            {
                var read = readMarks.GetValueOrDefault(userReference) ?? new HashSet<Guid>();
                announcements = announcements.Where(a => a.ExpiresAt > DateTime.Now && !read.Contains(a.Id)).ToList();
            }
            return Results.Text(JsonConvert.SerializeObject(new NtToolkitAnnouncementGetReturn { Announcements = announcements }), "application/json");
        }

        public async Task<IResult> SetRead(HttpRequest request)
        {
            var args = JsonConvert.DeserializeObject<NtToolkitAnnouncementPutArgs>(await new StreamReader(request.Body).ReadToEndAsync());
            lock (readMarks)
            {
                if (!readMarks.TryGetValue(args.UserReference, out var read))
                {
                    readMarks[args.UserReference] = read = new HashSet<Guid>();
                }
                if (args.IsRead)
                {
                    read.Add(args.Announcement_Id);
                }
                else
                {
                    read.Remove(args.Announcement_Id);
                }
            }
            return Results.Ok();
        }
    }
}
