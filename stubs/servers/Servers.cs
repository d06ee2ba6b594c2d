// Stand-in for the game's servers, on 127.0.0.1: the positioning (VPAS) server and the platform
// API. It cannot localise from pixels, so a trackframe request is answered with the device pose it
// carries, as located, once its session exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StandInServers
{
    public sealed partial class Servers : IDisposable
    {
        /// <summary>The ports the game's addresses name: positioning 8000 and 8999, platform 17101.</summary>
        public static readonly int[] DefaultPorts = { 8000, 8999, 17101 };

        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly HashSet<string> sessions = new HashSet<string>();
        readonly Dictionary<string, float[]> lastPose = new Dictionary<string, float[]>();
        int nextSession;

        /// <summary>"METHOD /path" of every request served, in order.</summary>
        public readonly List<string> Requests = new List<string>();
        public JObject Data { get; private set; }
        /// <summary>The frame of the last trackframe request and its size.</summary>
        public byte[] LastFrame { get; private set; }
        public int LastFrameWidth { get; private set; }
        /// <summary>The device pose of the last trackframe request.</summary>
        public float[] LastPose { get; private set; }
        public string DataFolder { get; private set; }

        public static Servers Start(string dataFile, params int[] ports)
        {
            var s = new Servers();
            s.Load(dataFile);
            foreach (int port in ports.Length > 0 ? ports : DefaultPorts) s.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            s.listener.Start();
            new Thread(s.Serve) { IsBackground = true, Name = "stand-in servers" }.Start();
            return s;
        }

        /// <summary>Forgets sessions, gained coupons and requests.</summary>
        public void Reset()
        {
            lock (gate)
            {
                sessions.Clear(); lastPose.Clear(); Requests.Clear(); gained.Clear();
            }
        }

        public IEnumerable<string> Sessions { get { lock (gate) return sessions.ToList(); } }

        void Load(string dataFile)
        {
            DataFolder = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            Data = JObject.Parse(File.ReadAllText(dataFile));
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            try
            {
                byte[] body;
                using (var ms = new MemoryStream()) { ctx.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
                string path = ctx.Request.Url.AbsolutePath;
                lock (gate) Requests.Add(ctx.Request.HttpMethod + " " + path);
                Reply reply = path.StartsWith("/wireless/") || path.StartsWith("/ar/") || path.StartsWith("/files/")
                    ? Platform(path, body)
                    : Positioning(path.Substring(path.LastIndexOf('/') + 1), ctx.Request.Url.Query, body);
                ctx.Response.StatusCode = reply.Status;
                ctx.Response.ContentType = reply.ContentType;
                ctx.Response.ContentLength64 = reply.Body.Length;
                ctx.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("stand-in servers: " + e);
                ctx.Response.StatusCode = 500;
            }
            finally { ctx.Response.Close(); }
        }

        struct Reply
        {
            public int Status; public string ContentType; public byte[] Body;
            public static Reply Json(JToken j, int status = 200) => new Reply { Status = status, ContentType = "application/json", Body = Encoding.UTF8.GetBytes(j.ToString(Newtonsoft.Json.Formatting.None)) };
            public static Reply Bytes(byte[] b) => new Reply { Status = 200, ContentType = "application/octet-stream", Body = b };
            public static Reply NotFound() => Json(new JObject { ["error"] = "not found" }, 404);
        }

        // ---- positioning server -------------------------------------------------------------------

        Reply Positioning(string service, string query, byte[] body)
        {
            var form = ParseForm(service == "getcameraparams" ? query.TrimStart('?') : Encoding.UTF8.GetString(body));
            switch (service)
            {
                case "createsession":
                case "createlocatesession":
                case "createsession_poi_map":
                    if (!form.ContainsKey("ar_key") && !form.ContainsKey("phonetype") && !(form.ContainsKey("resource_data_id") && form.ContainsKey("project_id")))
                        return Reply.Json(new JObject { ["error"] = "no map key, phone type or resource" }, 400);
                    lock (gate)
                    {
                        string id = "session-" + (++nextSession);
                        sessions.Add(id);
                        return Reply.Json(new JObject { ["session_id"] = id });
                    }
                case "trackframe":
                    return Reply.Bytes(TrackFrame(body));
                case "getcameraparams":
                    {
                        var table = (JObject)Data["cameraParams"];
                        string phone = form.TryGetValue("phonetype", out var p) ? p : "";
                        return Reply.Json(new JObject { ["intrinsics"] = table[phone] ?? table["default"] });
                    }
                case "getlocation":
                    lock (gate)
                    {
                        string id = form.TryGetValue("session_id", out var s) ? s : "";
                        bool known = lastPose.TryGetValue(id, out var pose);
                        return Reply.Json(new JObject { ["session_id"] = id, ["located"] = known, ["pose"] = new JArray(known ? pose : new float[0]) });
                    }
                case "sessiondestory":
                case "sessiondestroy":
                case "destroylocatesession":
                    lock (gate)
                        return Reply.Json(new JObject { ["success"] = sessions.Remove(form.TryGetValue("session_id", out var d) ? d : "") });
                case "resourcepoiid":
                    {
                        string resource = form.TryGetValue("resource_data_id", out var r) ? r : "";
                        return Reply.Json(new JObject { ["map_id"] = Data["resourceMaps"]?[resource] ?? -1 });
                    }
            }
            return Reply.NotFound();
        }

        /// <summary>Request layout of the native stand-in's encoder: see stubs/vpasplugin.</summary>
        byte[] TrackFrame(byte[] req)
        {
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply);
            w.Write(Encoding.ASCII.GetBytes("VPRP"));
            if (req.Length < 4 + 4 + 8 + 12 + 36 + 48 + 16 || Encoding.ASCII.GetString(req, 0, 4) != "VPRQ")
            {
                w.Write(0); w.Write(0); w.Write(0f);
                for (int i = 0; i < 24; i++) w.Write(0f);
                return reply.ToArray();
            }
            var r = new BinaryReader(new MemoryStream(req, 4, req.Length - 4));
            int frameId = r.ReadInt32();
            r.ReadDouble();
            int width = r.ReadInt32(), height = r.ReadInt32(), channels = r.ReadInt32();
            for (int i = 0; i < 9; i++) r.ReadSingle();
            var pose = new float[12];
            for (int i = 0; i < 12; i++) pose[i] = r.ReadSingle();
            string session = Encoding.UTF8.GetString(r.ReadBytes(r.ReadInt32()));
            for (int i = 0; i < 3; i++) r.ReadBytes(r.ReadInt32());
            LastFrame = r.ReadBytes(width * height * channels);
            LastFrameWidth = width;
            LastPose = pose;
            bool located;
            lock (gate)
            {
                located = sessions.Contains(session);
                if (located) lastPose[session] = pose;
            }
            w.Write(located ? 1 : 0);
            w.Write(frameId);
            w.Write(1f);
            foreach (float f in pose) w.Write(located ? f : 0f);
            foreach (float f in pose) w.Write(located ? f : 0f);
            return reply.ToArray();
        }

        static Dictionary<string, string> ParseForm(string text)
        {
            var d = new Dictionary<string, string>();
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) d[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return d;
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "data.json");
            using (Servers.Start(data))
            {
                Console.WriteLine("stand-in servers on 127.0.0.1:" + string.Join(", ", Servers.DefaultPorts) + " - Ctrl+C to stop");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
