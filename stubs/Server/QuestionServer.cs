// Stand-in for the game's question/app server (its PHP endpoints), in memory, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace Server
{
    public class Question
    {
        public string Id;
        public string Uuid;
        public int Type;
        public string Json;
        public int Play;
        public int Good;
        public int Bad;
        public DateTime Posted;
    }

    public class QuestionServer
    {
        private const string Prefix = "/appli/PandogSearch/";
        private HttpListener listener;
        private Task loop;
        // Insertion order, used to break ties between equal Posted times.
        private readonly Dictionary<string, long> order = new Dictionary<string, long>();
        private long counter;

        public JsonObject Settings { get; }
        public Dictionary<string, Question> Questions { get; } = new Dictionary<string, Question>();
        public string Url { get; private set; }

        public QuestionServer(string settingsPath = null)
        {
            string path = settingsPath ?? Path.Combine(AppContext.BaseDirectory, "settings.json");
            Settings = JsonNode.Parse(File.ReadAllText(path)).AsObject();
        }

        public void Start(int port)
        {
            Url = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            loop = Task.Run(Serve);
        }

        public void Stop()
        {
            listener?.Close();
            loop?.Wait();
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;  // listener closed
                }
                int status = 200;
                string body;
                try
                {
                    body = Handle(context.Request);
                    if (body == null)
                    {
                        status = 404;
                        body = "Not Found";
                    }
                }
                catch (Exception e)
                {
                    status = 500;
                    body = e.Message;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        // Returns the answer body, or null for 404.
        private string Handle(HttpListenerRequest request)
        {
            string path = request.Url.AbsolutePath;
            if (!path.StartsWith(Prefix))
            {
                return null;
            }
            string name = path.Substring(Prefix.Length);
            NameValueCollection form = new NameValueCollection();
            if (request.HttpMethod == "POST")
            {
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd(), Encoding.UTF8);
                }
            }
            lock (Questions)
            {
                switch (name)
                {
                    case "CreateQ.php": return CreateQ(form);
                    case "DeleteQ.php":
                        order.Remove(form["id"] ?? "");
                        return Questions.Remove(form["id"] ?? "") ? "OK" : "Error";
                    case "GetList.php": return GetList(form);
                    case "EditQ.php": return EditQ(form);
                    case "Property.php": return Property();
                    case "PriceCheck.php": return Settings["Price"]?.ToString();
                }
                if (name.StartsWith("Questions/") && name.EndsWith(".json"))
                {
                    string id = name.Substring(10, name.Length - 15);
                    return Questions.TryGetValue(id, out Question q) ? q.Json : null;
                }
            }
            return null;
        }

        private string CreateQ(NameValueCollection form)
        {
            string id = form["id"];
            string json = form["json"];
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(json))
            {
                return "Error";
            }
            int.TryParse(form["type"], out int type);
            Questions[id] = new Question { Id = id, Uuid = form["uuid"], Type = type, Json = json, Posted = DateTime.Now };
            order[id] = ++counter;
            return "OK";
        }

        private string GetList(NameValueCollection form)
        {
            // Entries added directly (not through CreateQ) get an order when first seen.
            foreach (string id in Questions.Keys)
            {
                if (!order.ContainsKey(id))
                {
                    order[id] = ++counter;
                }
            }
            IEnumerable<Question> all = Questions.Values
                .OrderByDescending(q => q.Posted).ThenByDescending(q => order[q.Id]);
            List<Question> list;
            switch (form["mode"])
            {
                case "User":
                    list = all.Where(q => q.Uuid == form["uuid"]).ToList();
                    break;
                case "Select":
                    int.TryParse(form["qType"], out int qType);
                    HashSet<string> except = new HashSet<string>((form["except"] ?? "null").Split(',')
                        .Select(s => s.Trim().Trim('\'')));
                    list = all.Where(q => (qType == 6 || q.Type == qType) && !except.Contains(q.Id)).ToList();
                    if (form["sort"] == "Popular")
                    {
                        list = list.OrderByDescending(q => q.Play).ToList();  // stable: ties stay newest first
                    }
                    break;
                case "Search":
                    list = all.Where(q => q.Id == form["id"]).ToList();
                    break;
                default:
                    list = new List<Question>();
                    break;
            }
            if (list.Count == 0)
            {
                return "null";
            }
            JsonArray array = new JsonArray();
            foreach (Question q in list)
            {
                array.Add(new JsonObject
                {
                    ["id"] = q.Id,
                    ["type"] = q.Type.ToString(),
                    ["play"] = q.Play.ToString(),
                    ["good"] = q.Good.ToString(),
                    ["bad"] = q.Bad.ToString(),
                });
            }
            return array.ToJsonString();
        }

        private string EditQ(NameValueCollection form)
        {
            if (!Questions.TryGetValue(form["id"] ?? "", out Question q))
            {
                return "Error";
            }
            string type = form["type"];
            string time = form["time"];
            if (form["mode"] == "play")
            {
                q.Play++;
            }
            else if (form["mode"] == "review" && (type == "good" || type == "bad") && (time == "First" || time == "Not"))
            {
                int other = time == "Not" ? -1 : 0;
                q.Good += type == "good" ? 1 : other;
                q.Bad += type == "bad" ? 1 : other;
            }
            else
            {
                return "Error";
            }
            return "OK";
        }

        private string Property()
        {
            JsonObject result = new JsonObject();
            foreach (string key in new[] { "CreateWaitCnt", "CreateInterval", "InstWaitCnt", "AndAppVer", "iOSAppVer" })
            {
                result[key] = Settings[key]?.DeepClone();
            }
            return result.ToJsonString();
        }
    }
}
