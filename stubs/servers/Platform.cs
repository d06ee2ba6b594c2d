// Stand-in for the platform API (/wireless/ar/...): answers from the data file it ships with,
// keeps the coupons gained so a second gain answers "already gained", and serves the bundle and
// image files its data names under /files/. "{base}" in the data stands for this server's address.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandInServers
{
    public sealed partial class Servers
    {
        readonly HashSet<int> gained = new HashSet<int>();
        string baseUrl = "http://127.0.0.1:17101";

        /// <summary>Coupons gained so far.</summary>
        public IEnumerable<int> Gained { get { lock (gate) return gained.ToList(); } }

        Reply Platform(string path, byte[] body)
        {
            if (path.StartsWith("/files/"))
            {
                string file = Path.Combine(DataFolder, "files", Path.GetFileName(path));
                if (!File.Exists(file)) return Reply.NotFound();
                return Reply.Bytes(file.EndsWith(".json") ? Encoding.UTF8.GetBytes(File.ReadAllText(file).Replace("{base}", baseUrl)) : File.ReadAllBytes(file));
            }
            JObject req = body.Length > 0 ? JObject.Parse(Encoding.UTF8.GetString(body)) : new JObject();
            JObject r = req["request"] as JObject ?? new JObject();
            JToken result;
            switch (path.Substring(path.LastIndexOf('/') + 1))
            {
                case "queryModelListByAirport":
                    result = new JObject
                    {
                        ["modelList"] = new JArray(Data["modelList"].Where(m =>
                            (string)m["airportCode"] == (string)r["airportCode"] && (string)m["floor"] == (string)r["floor"]))
                    };
                    break;
                case "querySceneListByModel":
                    result = new JObject { ["sceneList"] = Data["sceneLists"][(string)r["modelId"]] ?? new JArray() };
                    break;
                case "queryCouponAvailable":
                    {
                        int id = (int?)r["couponId"] ?? 0;
                        bool open = Coupon(id) != null && !Gained.Contains(id);
                        result = new JObject { ["status"] = open ? 1 : 0, ["tips"] = open ? "" : "已领完" };
                        break;
                    }
                case "queryCouponInfo":
                    result = Coupon((int?)r["couponId"] ?? 0) ?? new JObject();
                    break;
                case "gainCoupon":
                    result = Gain(((JArray)r["couponIds"] ?? new JArray()).Select(t => (int)t));
                    break;
                case "queryStoreId":
                    result = new JObject { ["storeId"] = Data["stores"][(string)r["objectId"] ?? ""]?["storeId"] ?? -1 };
                    break;
                case "queryStoreInfo":
                    result = Data["stores"].Children<JProperty>().Select(p => p.Value)
                        .FirstOrDefault(s => (string)s["storeId"] == (string)r["storeId"]) ?? new JObject();
                    break;
                default:
                    return Reply.NotFound();
            }
            string text = new JObject
            {
                ["resultCode"] = "0000", ["errMsg"] = "", ["resultData"] = result, ["requestId"] = "", ["success"] = true
            }.ToString(Newtonsoft.Json.Formatting.None).Replace("{base}", baseUrl);
            return new Reply { Status = 200, ContentType = "application/json", Body = Encoding.UTF8.GetBytes(text) };
        }

        JToken Coupon(int id) => Data["coupons"].FirstOrDefault(c => (int)c["couponId"] == id);

        JObject Gain(IEnumerable<int> ids)
        {
            var results = new JArray();
            lock (gate)
                foreach (int id in ids)
                {
                    string outcome = Coupon(id) == null ? "not found" : gained.Add(id) ? "success" : "already gained";
                    results.Add(new JObject { ["couponId"] = id, ["gainResult"] = outcome });
                }
            var available = new JArray(Data["coupons"].Where(c => !Gained.Contains((int)c["couponId"]))
                .Select(c => new JObject { ["couponId"] = c["couponId"], ["couponName"] = c["couponName"] }));
            return new JObject { ["availableList"] = available, ["gainResultList"] = results };
        }
    }
}
