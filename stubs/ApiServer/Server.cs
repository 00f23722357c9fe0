// Stands in for the add-in's web service (shared/API.md): answers every call over JSON files in a data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public sealed class Server : IDisposable
    {
        const int MaxBody = 4 << 20, MaxEntries = 10000, MaxWorkers = 16;

        // call name -> true when it is a POST
        static readonly Dictionary<string, bool> Calls = new Dictionary<string, bool>
        {
            ["settings"] = false, ["safe-senders"] = false, ["items-to-delete"] = false,
            ["items-to-investigate"] = false, ["content-analysis-rules"] = false,
            ["report-messages"] = false, ["category"] = false, ["report"] = true,
            ["safe-sender-request"] = true, ["search-results"] = true, ["deleted-items"] = true,
            ["tracking"] = true,
        };

        readonly string dataDir, apiKey;
        readonly object fileLock = new object();
        readonly ManualResetEvent stopping = new ManualResetEvent(false);
        readonly Semaphore slots = new Semaphore(MaxWorkers, MaxWorkers);
        HttpListener listener;
        Thread acceptThread;

        public Server(string dataDir, string apiKey)
        {
            this.dataDir = Path.GetFullPath(dataDir ?? throw new ArgumentNullException(nameof(dataDir)));
            this.apiKey = apiKey ?? throw new ArgumentNullException(nameof(apiKey));
            Directory.CreateDirectory(this.dataDir);
        }

        /// <summary>http://127.0.0.1:PORT/ once started.</summary>
        public string BaseUrl { get; private set; }
        public int Port { get; private set; }
        /// <summary>Gets one line per request when set.</summary>
        public TextWriter Log { get; set; }

        /// <summary>Port 0 picks a free port.</summary>
        public void Start(int port = 0)
        {
            if (listener != null) throw new InvalidOperationException("already started");
            for (int attempt = 1; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                var l = new HttpListener();
                l.Prefixes.Add($"http://127.0.0.1:{p}/");
                try { l.Start(); listener = l; Port = p; break; }
                catch (Exception) when (port == 0 && attempt < 5) { l.Close(); } // the free port was taken meanwhile
            }
            BaseUrl = $"http://127.0.0.1:{Port}/";
            stopping.Reset();
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "ApiServer" };
            acceptThread.Start();
        }

        /// <summary>Stops accepting, lets running requests finish (10 s at most), closes the port.</summary>
        public void Stop()
        {
            if (listener == null) return;
            stopping.Set();
            acceptThread.Join();
            int held = 0;
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (held < MaxWorkers && slots.WaitOne(Max0(deadline - DateTime.UtcNow))) held++;
            if (held > 0) slots.Release(held);
            listener.Close();
            listener = null;
        }

        public void Dispose() => Stop();

        static TimeSpan Max0(TimeSpan t) => t < TimeSpan.Zero ? TimeSpan.Zero : t;

        static int FreePort()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        // One request at a time is taken, and only while a worker slot is free (at most MaxWorkers at once).
        void AcceptLoop()
        {
            while (WaitHandle.WaitAny(new WaitHandle[] { stopping, slots }) == 1)
            {
                HttpListenerContext ctx;
                try
                {
                    var ar = listener.BeginGetContext(null, null);
                    if (WaitHandle.WaitAny(new[] { stopping, ar.AsyncWaitHandle }) == 0) { slots.Release(); return; }
                    ctx = listener.EndGetContext(ar);
                }
                catch (Exception)
                {
                    slots.Release();
                    if (stopping.WaitOne(0) || !listener.IsListening) return;
                    continue;
                }
                // Own threads, not the pool: in-process callers may block pool threads on their requests.
                new Thread(() => { try { Handle(ctx); } finally { slots.Release(); } }) { IsBackground = true }.Start();
            }
        }

        sealed class HttpError : Exception
        {
            public readonly int Status;
            public HttpError(int status, string message) : base(message) { Status = status; }
        }

        void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            JToken answer;
            try
            {
                if (ctx.Request.Headers["api-key"] != apiKey) throw new HttpError(401, "wrong or missing api-key");
                answer = Route(ctx.Request);
            }
            catch (Exception ex)
            {
                status = ex is HttpError h ? h.Status : 500;
                answer = new JObject { ["error"] = ex.Message };
            }
            try
            {
                Log?.WriteLine($"{ctx.Request.HttpMethod} {ctx.Request.Url.PathAndQuery} -> {status}");
                byte[] bytes = new UTF8Encoding(false).GetBytes(answer.ToString(Formatting.None));
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { ctx.Response.Abort(); } // the client went away
        }

        JToken Route(HttpListenerRequest req)
        {
            // The last path segment names the call, so a base URL with a path of its own works too.
            string call = req.Url.AbsolutePath.TrimEnd('/');
            call = call.Substring(call.LastIndexOf('/') + 1).ToLowerInvariant();
            if (!Calls.TryGetValue(call, out bool isPost)) throw new HttpError(404, "no such call: " + call);
            if (isPost != (req.HttpMethod == "POST")) throw new HttpError(405, call + " takes " + (isPost ? "POST" : "GET"));
            string account = (req.QueryString["account"] ?? "").Trim();
            JObject body = isPost ? ReadBody(req) : null;

            lock (fileLock)
            {
                switch (call)
                {
                    case "settings": return Read("settings.json") as JObject ?? new JObject();
                    case "safe-senders": return Doc(ForAccount(List("safe-senders.json"), account));
                    case "items-to-delete": return Doc(ForAccount(List("items-to-delete.json"), account));
                    case "items-to-investigate": return Doc(ForAccount(List("items-to-investigate.json"), account));
                    case "content-analysis-rules": return Doc(List("content-analysis-rules.json"));
                    case "report-messages": return Doc(GiveReportMessages(account));
                    case "category": return new JObject { ["category"] = Category(req.QueryString["domain"]) };
                    case "report": return Doc(StoreOnce("reports.json", body));
                    case "safe-sender-request": return Doc(StoreOnce("safe-sender-requests.json", body));
                    case "search-results": return Doc(Append("search-results.json", DataOf(body)));
                    case "deleted-items": return Doc(Append("deleted-items.json", DataOf(body)));
                    default: return Doc(Append("tracking.json", new[] { body })); // tracking
                }
            }
        }

        static JObject Doc(JToken value) => new JObject { ["doc"] = value };

        static JObject ReadBody(HttpListenerRequest req)
        {
            if (req.ContentLength64 > MaxBody) throw new HttpError(413, "body too large");
            var buffer = new MemoryStream();
            var chunk = new byte[65536];
            for (int n; (n = req.InputStream.Read(chunk, 0, chunk.Length)) > 0;)
            {
                if (buffer.Length + n > MaxBody) throw new HttpError(413, "body too large");
                buffer.Write(chunk, 0, n);
            }
            try { return Parse(Encoding.UTF8.GetString(buffer.ToArray())) as JObject ?? throw new HttpError(400, "body must be a JSON object"); }
            catch (JsonException ex) { throw new HttpError(400, "body is not JSON: " + ex.Message); }
        }

        // Dates stay strings, as sent.
        static JToken Parse(string text)
        {
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(reader);
        }

        string PathOf(string file) => Path.Combine(dataDir, file);

        JToken Read(string file)
        {
            if (!File.Exists(PathOf(file))) return null;
            try { return Parse(File.ReadAllText(PathOf(file))); }
            catch (JsonException ex) { throw new HttpError(500, $"{file}: {ex.Message}"); }
        }

        /// <summary>A file holding an array (or {"doc": [...]}); missing means empty.</summary>
        JArray List(string file)
        {
            JToken t = Read(file);
            if (t == null) return new JArray();
            if (t is JObject o && o["doc"] is JArray d) t = d;
            return t as JArray ?? throw new HttpError(500, file + " must hold a JSON array");
        }

        void Write(string file, JToken value) => File.WriteAllText(PathOf(file), value.ToString(Formatting.Indented), new UTF8Encoding(false));

        // An entry with an "account" member is for that account only.
        static JArray ForAccount(JArray list, string account) =>
            new JArray(list.Where(e => !(e is JObject o) || o["account"] == null || SameText(Str(o["account"]), account)));

        static bool SameText(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static string Str(JToken t) => t == null || t.Type == JTokenType.Null ? "" : t.ToString().Trim();

        int Append(string file, IEnumerable<JToken> items)
        {
            JArray list = List(file);
            int n = 0;
            foreach (JToken item in items) { list.Add(item); n++; }
            while (list.Count > MaxEntries) list.RemoveAt(0);
            Write(file, list);
            return n;
        }

        static JArray DataOf(JObject body) => body["data"] as JArray ?? throw new HttpError(400, "body must be {\"data\": [...]}");

        /// <summary>1 when stored, 0 when the same mail (account, sender, subject, date) is there already.</summary>
        int StoreOnce(string file, JObject mail)
        {
            string key = MailKey(mail);
            if (List(file).OfType<JObject>().Any(e => MailKey(e) == key)) return 0;
            mail["_received_at"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            Append(file, new[] { mail });
            return 1;
        }

        static string MailKey(JObject mail)
        {
            JToken sender = mail["sender"];
            string email = sender is JObject s ? Str(s["email"]) : Str(sender);
            JToken date = mail["date"] ?? mail["receivedTime"] ?? mail["received_time"] ?? mail["ReceivedTime"];
            return string.Join("\n", Str(mail["_user"]).ToLowerInvariant(), email.ToLowerInvariant(), Str(mail["subject"]), Str(date));
        }

        // Each message once per account; what was given is kept in report-messages-given.json.
        JArray GiveReportMessages(string account)
        {
            JArray given = List("report-messages-given.json"), answer = new JArray();
            var seen = new HashSet<string>(given.OfType<JObject>().Select(g => GivenKey(g, Str(g["account"]))));
            foreach (JObject m in ForAccount(List("report-messages.json"), account).OfType<JObject>())
            {
                if (!seen.Add(GivenKey(m, account))) continue;
                answer.Add(new JObject { ["subject"] = Str(m["subject"]), ["message"] = Str(m["message"]) });
                given.Add(new JObject { ["account"] = account, ["subject"] = Str(m["subject"]), ["message"] = Str(m["message"]) });
            }
            if (answer.Count > 0) Write("report-messages-given.json", given);
            return answer;
        }

        static string GivenKey(JObject m, string account) => account.ToLowerInvariant() + "\n" + Str(m["subject"]) + "\n" + Str(m["message"]);

        /// <summary>The category of the longest listed suffix of the domain (on a label boundary).</summary>
        string Category(string domain)
        {
            domain = (domain ?? "").Trim().TrimEnd('.').ToLowerInvariant();
            string best = null, category = "Uncategorized";
            foreach (JProperty p in (Read("categories.json") as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                string suffix = p.Name.Trim().Trim('.').ToLowerInvariant();
                if (suffix.Length == 0 || (best != null && suffix.Length <= best.Length)) continue;
                if (domain == suffix || domain.EndsWith("." + suffix)) { best = suffix; category = Str(p.Value); }
            }
            return category;
        }
    }
}
