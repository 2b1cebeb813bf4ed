// Stand-in for the Zipato cloud and the box's local API, which cannot be had here: one HTTP server
// on 127.0.0.1 that serves the v2 API at the cloud port and, unless told not to, at the box's local
// port 8080, over one shared state read from a data file (see zipabox.xml).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Zipabox
{
    public class ZipaboxServer
    {
        public const int LocalPort = 8080;

        readonly XElement data;
        readonly HttpListener listener = new HttpListener();
        /// <summary>Each session id with its nonce, and whether it has logged in.</summary>
        readonly Dictionary<string, (string Nonce, bool LoggedIn)> sessions = new Dictionary<string, (string, bool)>();
        readonly Dictionary<Guid, XElement> scenes;

        /// <summary>The box's attribute values by uuid.</summary>
        public Dictionary<Guid, string> Values { get; }

        public ZipaboxServer(string dataFile)
        {
            data = XElement.Load(dataFile);
            Values = data.Elements("attribute").ToDictionary(a => Guid.Parse((string)a.Attribute("uuid")), a => (string)a.Attribute("value"));
            scenes = data.Elements("scene").ToDictionary(s => Guid.Parse((string)s.Attribute("uuid")));
        }

        public void Start(int cloudPort, bool serveLocal)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + cloudPort + "/zipato-web/v2/");
            if (serveLocal)
            {
                // The box's local API shares this loopback listener and state with the cloud,
                // whereas a real box answers at its own network address, so a client going local
                // reaches it only with strIPAddress set to 127.0.0.1.
                listener.Prefixes.Add("http://127.0.0.1:" + LocalPort + "/zipato-web/v2/");
            }
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }
                    _ = Task.Run(() => Serve(context));
                }
            });
        }

        public void Stop() => listener.Close();

        void Serve(HttpListenerContext context)
        {
            int status = 200;
            object answer;
            lock (sessions)
            {
                try
                {
                    answer = Answer(context.Request, ref status);
                }
                catch (Exception err)
                {
                    status = 400;
                    answer = new { success = false, error = err.Message };
                }
            }
            byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        object Answer(HttpListenerRequest request, ref int status)
        {
            string path = request.Url.AbsolutePath.Substring("/zipato-web/v2/".Length);
            string sessionId = request.Cookies["JSESSIONID"]?.Value;
            if (path == "user/init")
            {
                string id = Guid.NewGuid().ToString("N");
                string nonce = Guid.NewGuid().ToString("N");
                sessions[id] = (nonce, false);
                return new { success = true, jsessionid = id, nonce };
            }
            if (sessionId == null || !sessions.TryGetValue(sessionId, out var session))
            {
                status = 401;
                return new { success = false, error = "No session" };
            }
            if (path == "user/login")
            {
                string user = request.QueryString["username"];
                string token = Sha1(session.Nonce + Sha1((string)data.Attribute("password")));
                if (user != (string)data.Attribute("user") || request.QueryString["token"] != token)
                {
                    Console.WriteLine("box: login refused for " + user);
                    return new { success = false, error = "Wrong username or password" };
                }
                sessions[sessionId] = (session.Nonce, true);
                return new { success = true };
            }
            if (!session.LoggedIn)
            {
                status = 401;
                return new { success = false, error = "Not logged in" };
            }
            string[] parts = path.Split('/');
            if (path == "multibox/list")
            {
                // Every box is reported online, whereas the cloud marks a box that is not
                // connected as offline, so the client's CheckConnection cannot see a box drop
                // here.
                return new[] { new { name = (string)data.Attribute("name"), serial = (string)data.Attribute("serial"), localIp = (string)data.Attribute("localIp"), online = true } };
            }
            if (parts.Length == 3 && parts[0] == "attributes" && parts[2] == "value" && Guid.TryParse(parts[1], out Guid uuid) && Values.ContainsKey(uuid))
            {
                if (request.HttpMethod == "PUT")
                {
                    JsonElement value = JsonDocument.Parse(request.InputStream).RootElement.GetProperty("value");
                    Set(uuid, value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText());
                    return new { success = true };
                }
                return new { value = Values[uuid], timestamp = DateTime.UtcNow.ToString("o") };
            }
            if (parts.Length == 3 && parts[0] == "scenes" && parts[2] == "run" && Guid.TryParse(parts[1], out Guid sceneId) && scenes.TryGetValue(sceneId, out XElement scene))
            {
                Console.WriteLine("box: scene run " + (string)scene.Attribute("name"));
                foreach (XElement set in scene.Elements("set"))
                {
                    Set(Guid.Parse((string)set.Attribute("uuid")), (string)set.Attribute("value"));
                }
                return new { success = true };
            }
            status = 404;
            return new { success = false, error = "Not found: " + path };
        }

        void Set(Guid uuid, string value)
        {
            Values[uuid] = value;
            string name = data.Elements("attribute").Where(a => Guid.Parse((string)a.Attribute("uuid")) == uuid).Select(a => (string)a.Attribute("name")).FirstOrDefault();
            Console.WriteLine("box: " + name + " (" + uuid + ") set to " + value);
        }

        static string Sha1(string input) => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
    }
}
