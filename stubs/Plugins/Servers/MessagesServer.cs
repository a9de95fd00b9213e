// Stand-in for the game's news messages server (messages.example/flipper/index.php; it can't be had here): serves the
// messages of a JSON file on this machine. Point the game at it with BRITETO_MESSAGES_URL=<Url>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Servers
{
    /// <summary>
    /// Answers GET ...?lastMsgID=N with the messages of the file whose id is greater than N, oldest first.
    /// The file is a JSON array of messages shaped like the game's TorusMessage:
    /// [ { "id": 1, "heading": "Hello", "body": "...", "imageUrl": "", "url": "", "data": "" } ].
    /// It is read again on each request, so it may be changed while the server runs; a missing file means no messages.
    /// </summary>
    public sealed class MessagesServer : LocalHttpServer
    {
        int requestCount;

        public MessagesServer(string messagesFilePath)
        {
            MessagesFilePath = messagesFilePath;
        }

        public string MessagesFilePath { get; }

        /// <summary>How many requests have been answered.</summary>
        public int RequestCount { get { return Volatile.Read(ref requestCount); } }

        protected override (int status, string body) Handle(string method, Uri url, string requestBody)
        {
            Interlocked.Increment(ref requestCount);
            if (method != "GET") return (405, "{\"error\":\"GET only\"}");

            int lastMessageID = -1;
            foreach (string pair in url.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=', 2);
                if (parts.Length == 2 && Uri.UnescapeDataString(parts[0]) == "lastMsgID" && !int.TryParse(Uri.UnescapeDataString(parts[1]), out lastMessageID))
                    return (400, "{\"error\":\"lastMsgID is not a number\"}");
            }

            if (!File.Exists(MessagesFilePath)) return (200, "[]");

            List<(int id, string json)> newer = new List<(int id, string json)>();
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(MessagesFilePath)))
            {
                if (document.RootElement.ValueKind != JsonValueKind.Array) return (500, "{\"error\":\"the messages file is not a JSON array\"}");
                foreach (JsonElement message in document.RootElement.EnumerateArray())
                {
                    int id = message.ValueKind == JsonValueKind.Object && message.TryGetProperty("id", out JsonElement idElement)
                        && idElement.TryGetInt32(out int value) ? value : 0;
                    if (id > lastMessageID) newer.Add((id, message.GetRawText()));
                }
            }
            newer.Sort((a, b) => a.id.CompareTo(b.id));

            StringBuilder answer = new StringBuilder("[");
            for (int i = 0; i < newer.Count; i++)
            {
                if (i > 0) answer.Append(',');
                answer.Append(newer[i].json);
            }
            return (200, answer.Append(']').ToString());
        }
    }
}
