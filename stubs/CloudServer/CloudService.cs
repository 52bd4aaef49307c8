// Stands in for the Milerel cloud service that RalbeRex's CloudBridge talks to (sign-in, heartbeat, subscription, events, reports, settings, avatars, Unsplash).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace CloudServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CloudService service = new CloudService(args);
            service.Start();
            Console.WriteLine("Cloud stand-in listening on " + service.Prefix + ", data in " + service.DataFolder + " (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    // Usage: CloudServer --port N --user NAME --password PW [--data FOLDER]
    // Signs in only NAME/PW; answers every account as unpaid (subscription PRODUCER_FREE),
    // unless a test's own call passes another subscription.
    // The data folder keeps what is sent (events.log, reports/, emails/, feedback/) and seeds
    // avatars/<id>/<files> and unsplash/<image files>, served back under files/.
    public class CloudService
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly JavaScriptSerializer m_json = new JavaScriptSerializer();
        private readonly Dictionary<string, string> m_sessions = new Dictionary<string, string>();
        private readonly Dictionary<string, string> m_tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, int> m_settings = new Dictionary<string, int>();
        private readonly List<string[]> m_events = new List<string[]>();
        private string m_user;
        private string m_password;
        private string m_subscription;
        private string m_host;

        public string Prefix { get; private set; }
        public string DataFolder { get; private set; }

        public CloudService(string[] args, string subscription = "PRODUCER_FREE")
        {
            m_subscription = subscription;
            int port = 8080;
            DataFolder = Path.Combine(Environment.CurrentDirectory, "CloudServerData");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--user": m_user = args[i + 1]; break;
                    case "--password": m_password = args[i + 1]; break;
                    case "--data": DataFolder = Path.GetFullPath(args[i + 1]); break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            m_host = "127.0.0.1:" + port;
            Prefix = "http://" + m_host + "/";
        }

        public void Start()
        {
            Directory.CreateDirectory(DataFolder);
            m_listener.Prefixes.Add(Prefix);
            m_listener.Start();
            Thread thread = new Thread(Listen);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            m_listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    try
                    {
                        Reply(context, 500, "text/plain", ex.Message);
                    }
                    catch (ObjectDisposedException)
                    {
                        // the listener has already answered this request (e.g. 411 for a POST without a length)
                    }
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.Trim('/');
            byte[] body;
            using (MemoryStream buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            Dictionary<string, string> form = new Dictionary<string, string>();
            List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();
            ReadForm(request.QueryString, form);
            string type = request.ContentType ?? "";
            Match boundary = Regex.Match(type, "boundary=\"?([^\";]+)");
            if (type.StartsWith("multipart/form-data") && boundary.Success)
            {
                ReadMultipart(body, boundary.Groups[1].Value, form, files);
            }
            else if (!type.Contains("json"))
            {
                ReadForm(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)), form);
            }
            Cookie cookie = request.Cookies["PHPSESSID"];
            string user = null;
            if (cookie != null)
            {
                m_sessions.TryGetValue(cookie.Value, out user);
            }

            if (path.StartsWith("files/"))
            {
                string file = Path.GetFullPath(Path.Combine(DataFolder, Uri.UnescapeDataString(path.Substring(6))));
                if (file.StartsWith(DataFolder + Path.DirectorySeparatorChar) && File.Exists(file))
                {
                    Reply(context, 200, MimeMapping.GetMimeMapping(file), File.ReadAllBytes(file));
                }
                else
                {
                    Reply(context, 404, "text/plain", "Not found");
                }
                return;
            }
            if (path.StartsWith("api/unsplash/"))
            {
                string id = path.Substring(13);
                string image = ListFiles("unsplash").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == id);
                if (image == null)
                {
                    Reply(context, 404, "application/json", m_json.Serialize(new { errors = new[] { "Photo not found" } }));
                    return;
                }
                File.AppendAllText(Path.Combine(DataFolder, "unsplash-used.log"), id + Environment.NewLine);
                Reply(context, 200, "application/json", m_json.Serialize(new { url = FileUrl("unsplash", Path.GetFileName(image)) }));
                return;
            }

            switch (path.ToLowerInvariant())
            {
                case "api/login":
                case "api/login2":
                    Login(context, form, user);
                    break;
                case "api/heartbeat":
                    if (user == null)
                    {
                        Reply(context, 200, "application/json", m_json.Serialize(new { status = "FAILURE", message = "Not signed in", force_logout = 1 }));
                    }
                    else
                    {
                        Reply(context, 200, "application/json", m_json.Serialize(new { status = "SUCCESS", message = "", force_logout = 0, subscription = m_subscription }));
                    }
                    break;
                case "api/gettokenandsub":
                    if (Refused(context, user)) break;
                    ReplyXml(context, 200, new XElement("status", "SUCCESS"), new XElement("subscription", m_subscription), new XElement("token", NewToken(user)));
                    break;
                case "api/gettoken":
                    if (Refused(context, user ?? BasicUser(context))) break;
                    user = user ?? BasicUser(context);
                    ReplyXml(context, 200, new XElement("status", "SUCCESS"), new XElement("token", NewToken(user)));
                    break;
                case "api/log":
                    File.AppendAllText(Path.Combine(DataFolder, "events.log"), m_json.Serialize(form) + Environment.NewLine);
                    ReplyXml(context, 200, new XElement("status", "SUCCESS"));
                    break;
                case "api/log2":
                    File.AppendAllText(Path.Combine(DataFolder, "events.log"), Encoding.UTF8.GetString(body) + Environment.NewLine);
                    ReplyXml(context, 200, new XElement("status", "SUCCESS"));
                    break;
                case "api/sendreport":
                    Keep(context, "reports", form, files);
                    break;
                case "api/sendmail":
                    Keep(context, "emails", form, files);
                    break;
                case "api/feedback":
                    Keep(context, "feedback", form, files);
                    break;
                case "api/upgradecheck":
                    Reply(context, 200, "text/plain", "Up-to-date");
                    break;
                case "api/getusersetting":
                    if (Refused(context, user)) break;
                    int value;
                    m_settings.TryGetValue(form["key"], out value);
                    Reply(context, 200, "application/json", m_json.Serialize(new Dictionary<string, int> { { form["key"], value } }));
                    break;
                case "api/setusersetting":
                    if (Refused(context, user)) break;
                    foreach (KeyValuePair<string, string> pair in form.Where(p => p.Key.StartsWith("User[")))
                    {
                        m_settings[pair.Key.Substring(5).TrimEnd(']')] = int.Parse(pair.Value);
                    }
                    Reply(context, 200, "application/json", m_json.Serialize(new { status = "SUCCESS" }));
                    break;
                case "api/unsplash":
                    Unsplash(context, form);
                    break;
                case "api/listavatarcreator":
                    if (Refused(context, user)) break;
                    ReplyXml(context, 200, ListFolders("avatars").Select(folder => new XElement("item",
                        new XElement("id", Path.GetFileName(folder)),
                        new XElement("files", Directory.GetFiles(folder).Select(f => new XElement("item",
                            new XElement("file_type", MimeMapping.GetMimeMapping(f)),
                            new XElement("url", FileUrl("avatars", Path.GetFileName(folder), Path.GetFileName(f))))))))
                        .ToArray());
                    break;
                case "api/deleteavatarcreator":
                    if (Refused(context, user)) break;
                    DeleteAvatar(context, form["Avatar[id][0]"]);
                    break;
                case "api/enumerateevents":
                    if (Refused(context, user)) break;
                    ReplyXml(context, 200, new XElement("status", "SUCCESS"), new XElement("message", m_events.Count + " events"),
                        new XElement("events", m_events.Select(e => new XElement("event", new XElement("event_id", e[0]), new XElement("name", e[1]), new XElement("state", e[2])))));
                    break;
                case "api/startevent":
                    if (Refused(context, user)) break;
                    StartEvent(context, form);
                    break;
                case "api/stopevent":
                    if (Refused(context, user)) break;
                    StopEvent(context, form);
                    break;
                case "loadbalancer":
                    Reply(context, 200, "text/plain", "redirect=" + m_host);
                    break;
                default:
                    Reply(context, 404, "text/plain", "Not found");
                    break;
            }
        }

        private void Login(HttpListenerContext context, Dictionary<string, string> form, string sessionUser)
        {
            string user = null;
            string authorization = context.Request.Headers["Authorization"];
            if (authorization != null && authorization.StartsWith("Basic "))
            {
                user = BasicUser(context);
            }
            else if (form.ContainsKey("token"))
            {
                m_tokens.TryGetValue(form["token"], out user);
            }
            else
            {
                user = sessionUser;
            }
            if (user == null)
            {
                ReplyXml(context, 401, new XElement("status", "FAILURE"), new XElement("message", "Invalid username or password"));
                return;
            }
            string session = Guid.NewGuid().ToString("N");
            m_sessions[session] = user;
            context.Response.AppendCookie(new Cookie("PHPSESSID", session, "/"));
            ReplyXml(context, 200, new XElement("status", "SUCCESS"), new XElement("name", user), new XElement("username", user),
                new XElement("email", user), new XElement("subscription", m_subscription), new XElement("access_token", NewToken(user)));
        }

        // The account named by the request's HTTP basic authorisation, when it is the one this service signs in.
        private string BasicUser(HttpListenerContext context)
        {
            string authorization = context.Request.Headers["Authorization"];
            if (authorization == null || !authorization.StartsWith("Basic "))
            {
                return null;
            }
            string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(new[] { ':' }, 2);
            return m_user != null && pair.Length == 2 && pair[0] == m_user && pair[1] == m_password ? m_user : null;
        }

        private void Unsplash(HttpListenerContext context, Dictionary<string, string> form)
        {
            string query = form.ContainsKey("query") ? form["query"] : "";
            int page = form.ContainsKey("page") ? int.Parse(form["page"]) : 1;
            int perPage = form.ContainsKey("per_page") ? Math.Max(int.Parse(form["per_page"]), 1) : 10;
            string[] found = ListFiles("unsplash").Where(f => Path.GetFileName(f).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
            var results = found.Skip(Math.Max(page - 1, 0) * perPage).Take(perPage).Select(f => new
            {
                id = Path.GetFileNameWithoutExtension(f),
                alt_description = Path.GetFileNameWithoutExtension(f),
                urls = new { full = FileUrl("unsplash", Path.GetFileName(f)), regular = FileUrl("unsplash", Path.GetFileName(f)), thumb = FileUrl("unsplash", Path.GetFileName(f)) },
                user = new { name = "", links = new { html = FileUrl("unsplash", Path.GetFileName(f)) } }
            });
            Reply(context, 200, "application/json", m_json.Serialize(new { total = found.Length, total_pages = (found.Length + perPage - 1) / perPage, results = results }));
        }

        private void DeleteAvatar(HttpListenerContext context, string id)
        {
            string folder = ListFolders("avatars").FirstOrDefault(f => Path.GetFileName(f) == id);
            if (folder != null)
            {
                Directory.Delete(folder, true);
            }
            XElement item = new XElement("item", new XElement("id", id), new XElement("message", folder != null ? "Successfully delete avatar" : "Avatar not found"));
            ReplyXml(context, 200, new XElement(folder != null ? "success" : "failed", item));
        }

        private void StartEvent(HttpListenerContext context, Dictionary<string, string> form)
        {
            string id = form.ContainsKey("id") ? form["id"] : "";
            string[] ev = m_events.FirstOrDefault(e => e[0] == id);
            if (ev == null && id != "")
            {
                ReplyXml(context, 200, new XElement("status", "FAILURE"), new XElement("message", "Event " + id + " not found"));
                return;
            }
            if (ev == null)
            {
                ev = new[] { (m_events.Count + 1).ToString(), "Event " + (m_events.Count + 1), "" };
                m_events.Add(ev);
            }
            ev[2] = "live";
            ReplyXml(context, 200, new XElement("status", "SUCCESS"), new XElement("message", "Event started"), new XElement("id", ev[0]),
                new XElement("url", Prefix + "events/" + ev[0]), new XElement("chat", Prefix + "events/" + ev[0] + "/chat"),
                new XElement("streaming_server", m_host), new XElement("streaming_app", "live"));
        }

        private void StopEvent(HttpListenerContext context, Dictionary<string, string> form)
        {
            string[] ev = m_events.FirstOrDefault(e => e[0] == form["id"]);
            if (ev == null)
            {
                ReplyXml(context, 200, new XElement("status", "FAILURE"), new XElement("message", "Event " + form["id"] + " not found"));
                return;
            }
            ev[2] = "ended";
            File.AppendAllText(Path.Combine(DataFolder, "events.log"), m_json.Serialize(form) + Environment.NewLine);
            ReplyXml(context, 200, new XElement("status", "SUCCESS"), new XElement("message", "Event stopped"));
        }

        // Writes what a report, e-mail or feedback sent into <data>/<kind>/<n>/: form.json and the attached files.
        private void Keep(HttpListenerContext context, string kind, Dictionary<string, string> form, List<KeyValuePair<string, byte[]>> files)
        {
            string folder = Path.Combine(DataFolder, kind, (ListFolders(kind).Length + 1).ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "form.json"), m_json.Serialize(form));
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(file.Key)), file.Value);
            }
            ReplyXml(context, 200, new XElement("status", "SUCCESS"), new XElement("message", "Received"));
        }

        private bool Refused(HttpListenerContext context, string user)
        {
            if (user == null)
            {
                ReplyXml(context, 401, new XElement("status", "FAILURE"), new XElement("message", "Not signed in"));
            }
            return user == null;
        }

        private string NewToken(string user)
        {
            string token = Guid.NewGuid().ToString("N");
            m_tokens[token] = user;
            return token;
        }

        private string FileUrl(params string[] parts)
        {
            return Prefix + "files/" + string.Join("/", parts.Select(Uri.EscapeDataString));
        }

        private string[] ListFiles(string kind)
        {
            string folder = Path.Combine(DataFolder, kind);
            return Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(f => f).ToArray() : new string[0];
        }

        private string[] ListFolders(string kind)
        {
            string folder = Path.Combine(DataFolder, kind);
            return Directory.Exists(folder) ? Directory.GetDirectories(folder).OrderBy(f => f).ToArray() : new string[0];
        }

        private static void ReadForm(NameValueCollection values, Dictionary<string, string> form)
        {
            foreach (string key in values.AllKeys.Where(k => k != null))
            {
                form[key] = values[key];
            }
        }

        // multipart/form-data: bytes are read as Latin-1 text so that files keep their bytes.
        private static void ReadMultipart(byte[] body, string boundary, Dictionary<string, string> form, List<KeyValuePair<string, byte[]>> files)
        {
            Encoding latin = Encoding.GetEncoding(28591);
            foreach (string part in latin.GetString(body).Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n");
                if (split < 0)
                {
                    continue;
                }
                string head = part.Substring(0, split);
                byte[] content = latin.GetBytes(part.Substring(split + 4, Math.Max(part.Length - split - 6, 0)));
                Match name = Regex.Match(head, "name=\"([^\"]*)\"");
                Match file = Regex.Match(head, "filename=\"([^\"]*)\"");
                if (file.Success)
                {
                    files.Add(new KeyValuePair<string, byte[]>(file.Groups[1].Value, content));
                }
                else if (name.Success)
                {
                    form[name.Groups[1].Value] = Encoding.UTF8.GetString(content);
                }
            }
        }

        private static void ReplyXml(HttpListenerContext context, int status, params XElement[] elements)
        {
            Reply(context, status, "application/xml", new XElement("resp", elements).ToString());
        }

        private static void Reply(HttpListenerContext context, int status, string type, string text)
        {
            Reply(context, status, type + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        private static void Reply(HttpListenerContext context, int status, string type, byte[] data)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
