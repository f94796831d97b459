// Stand-in for the WordPress admin-ajax service that the app talks to (App.URL): the actions the
// app posts (login, pingLogin, changepassword, changeuser, data) and the media files. Content is
// read from data.json on every request; users, their passwords and devices live in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TeltaRen.Server
{
    public class AdminAjax
    {
        static readonly string[] Kinds = { "lespakket", "les", "vak" };
        static readonly string[] MediaLists = { "content_afbeeldingen", "content_videos", "content_extra_afbeeldingen", "content_extra_videos" };

        readonly HttpListener listener = new HttpListener();
        readonly string dataFile, mediaFolder;
        readonly Dictionary<string, JObject> users = new Dictionary<string, JObject>();
        readonly Dictionary<string, string> syncedLanguage = new Dictionary<string, string>();

        public string Address { get; }

        public AdminAjax(int port, string folder)
        {
            Address = "http://127.0.0.1:" + port;
            dataFile = Path.Combine(folder, "data.json");
            mediaFolder = Path.Combine(folder, "media");
            foreach (JObject user in Data()["users"])
            {
                user["devices"] = user["devices"] ?? new JArray();
                users[(string)user["username"]] = user;
            }
            listener.Prefixes.Add(Address + "/");
        }

        JObject Data() => JObject.Parse(File.ReadAllText(dataFile));

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                byte[] body;
                if (path.StartsWith("/media/"))
                {
                    string file = Path.Combine(mediaFolder, Path.GetFileName(path));
                    if (!File.Exists(file)) { response.StatusCode = 404; response.Close(); return; }
                    body = File.ReadAllBytes(file);
                }
                else if (path == "/wp-admin/admin-ajax.php" && context.Request.HttpMethod == "POST")
                {
                    string form = new StreamReader(context.Request.InputStream).ReadToEnd();
                    body = Encoding.UTF8.GetBytes(Answer(HttpUtility.ParseQueryString(form)));
                }
                else
                {
                    // A GET request, or a POST to any other path, gets "0" without its action
                    // being read. WordPress's admin-ajax.php reads the action from the query
                    // string as well as the form, so GET calls work there.
                    body = Encoding.UTF8.GetBytes("0");
                }
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("server: " + e.Message);
                response.Abort();
            }
        }

        /// <summary>The body admin-ajax answers for one posted form; "0" for an unknown action.</summary>
        public string Answer(NameValueCollection form)
        {
            string action = form["action"];
            Console.WriteLine("server: " + action + " " + form["username"]);
            lock (users)
            {
                users.TryGetValue(form["username"] ?? "", out JObject user);
                switch (action)
                {
                    case "login":
                        return Login(user, form["password"]);
                    case "pingLogin":
                        bool valid = Matches(user, form["password"]) && user["devices"].Values<string>().Contains(form["device"]);
                        return Ping(valid, "", "");
                    case "changepassword":
                        if (!Matches(user, form["password_old"])) return "false";
                        user["password"] = form["password_new"];
                        return "true";
                    case "changeuser":
                        if (!Matches(user, form["password_current"])) return "false";
                        user["firstname"] = form["firstname"];
                        user["lastname"] = form["lastname"];
                        return "true";
                    case "data":
                        return Matches(user, form["password"]) ? Sync(user, form["appdata"], form["applang"]) : "0";
                    default:
                        return "0";
                }
            }
        }

        public JObject User(string username)
        {
            lock (users) return users.TryGetValue(username, out JObject user) ? (JObject)user.DeepClone() : null;
        }

        static bool Matches(JObject user, string password) => user != null && (string)user["password"] == password;

        static string Ping(bool valid, string guid, string message) =>
            JsonConvert.SerializeObject(new { guid, message, equation = "", valid });

        static string Login(JObject user, string password)
        {
            if (!Matches(user, password)) return Ping(false, "", "invalid");
            var devices = (JArray)user["devices"];
            if (devices.Count >= (int)user["maxdevices"]) return Ping(false, "", "devicesFull");
            string guid = Guid.NewGuid().ToString();
            devices.Add(guid);
            return Ping(true, guid, "");
        }

        /// <summary>
        /// What the app lacks is created, what has another updatedate is updated, what the server no
        /// longer has is deleted; in another language than the user's last sync, all is created anew.
        /// </summary>
        string Sync(JObject user, string appdata, string applang)
        {
            JObject data = Data();
            JObject app = string.IsNullOrEmpty(appdata) ? new JObject() : JObject.Parse(appdata);
            string username = (string)user["username"];
            bool whipe = !syncedLanguage.TryGetValue(username, out string lang) || lang != applang;
            syncedLanguage[username] = applang;

            var syncdata = new JObject();
            foreach (string kind in Kinds)
            {
                var items = ((JArray)data[kind]).Cast<JObject>().Select(WithMediaUrls).ToList();
                var known = whipe ? new Dictionary<int, string>()
                    : (app[kind] as JArray ?? new JArray()).ToDictionary(v => (int)v["id"], v => (string)v["updatedate"]);
                syncdata[kind] = new JObject
                {
                    ["create"] = new JArray(items.Where(i => !known.ContainsKey((int)i["id"]))),
                    ["update"] = new JArray(items.Where(i => known.TryGetValue((int)i["id"], out string date) && date != (string)i["updatedate"])),
                    ["delete"] = new JArray(known.Keys.Where(id => !items.Any(i => (int)i["id"] == id)))
                };
            }
            syncdata["message"] = new JObject { ["whipe"] = whipe, ["lang"] = applang };
            return new JObject { ["syncdata"] = syncdata }.ToString(Formatting.None);
        }

        /// <summary>Image and video items name files in media/; the app gets them as URLs here.</summary>
        JObject WithMediaUrls(JObject item)
        {
            foreach (var list in item.Descendants().OfType<JProperty>().Where(p => MediaLists.Contains(p.Name)).ToList())
                foreach (JObject media in list.Value)
                    foreach (var field in new[] { "content", "content_extra" })
                        if (media[field] != null) media[field] = Address + "/media/" + (string)media[field];
            return item;
        }

        /// <summary>This file's folder, which holds data.json and media/.</summary>
        public static string SourceFolder() => Folder();

        static string Folder([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var server = new AdminAjax(port, args.Length > 1 ? args[1] : SourceFolder());
            server.Start();
            Console.WriteLine("admin-ajax stand-in listening on " + server.Address + "/wp-admin/admin-ajax.php");
            Task.Delay(-1).Wait();
        }
    }
}
