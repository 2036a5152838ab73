/*
 * Reads a user's announcements from a remote HTTP API and marks one announcement read or unread.
 * Fetch sends a GET with the user reference in the query string and deserializes the JSON reply
 * into NtToolkitAnnouncementGetReturn. SetRead POSTs the serialized NtToolkitAnnouncementPutArgs
 * as JSON. Each call creates and disposes its own WebClient, so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace AT.Helpers
{
    public static class Announcements
    {
        private const string BaseAddress = "https://api.tradingdata.example/";

        public static List<LegacyAnnouncement> Fetch(string userReference)
        {
            using (var webClient = new WebClient())
            {
                var url = BaseAddress + "api/NtToolkitAnnouncement?userReference=" + userReference;
                var result = webClient.DownloadString(url);
                var response = JsonConvert.DeserializeObject<NtToolkitAnnouncementGetReturn>(result);
                // Returns null, not an empty list, when the reply has no Announcements member.
                return response.Announcements;
            }
        }

        public static void SetRead(string userReference, Guid annoucementId, bool isRead)
        {
            using (var webClient = new WebClient())
            {
                var url = BaseAddress + "api/NtToolkitAnnouncement";
                var args = new NtToolkitAnnouncementPutArgs { UserReference = userReference, Announcement_Id = annoucementId, IsRead = isRead };
                // UploadString sends a POST when no method is given, and this header marks the
                // body as JSON.
                webClient.Headers.Add("Content-Type", "application/json");
                webClient.UploadString(url, JsonConvert.SerializeObject(args));
            }
        }
    }

    public class LegacyAnnouncement
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Body { get; set; }
        public DateTime ExpiresAt { get; set; }
    }

    public class NtToolkitAnnouncementGetReturn
    {
        public List<LegacyAnnouncement> Announcements { get; set; }
    }

    public class NtToolkitAnnouncementPutArgs
    {
        public string UserReference { get; set; }
        public Guid Announcement_Id { get; set; }
        public bool IsRead { get; set; }
    }
}
