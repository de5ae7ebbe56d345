// Stand-in for the UC server's REST endpoint (what the client's IO.Swagger DefaultApi talks to): an HttpListener on
// 127.0.0.1:--rest-port, any base path before the resources (e.g. http://127.0.0.1:7280/api). Login with the nonce
// of GET /login and the secret the client builds from it, then every request carries the session in the authToken
// header (a password change proves the user like a login and needs no session). Answers are JSON with camelCase
// names; errors are {"message": ...} with the HTTP status.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UccServer
{
    internal static partial class Program
    {
        static partial void StartRest(ServerState state, int restPort)
        {
            new RestServer(state, restPort).Start();
            Console.WriteLine("REST on http://127.0.0.1:{0}/", restPort);
        }
    }

    /// <summary>A request as the handlers see it: the session user, the {} parts of the route, query and body.</summary>
    internal class RestCall
    {
        public User Me;
        public string[] Args;
        public NameValueCollection Query;
        public byte[] Body;
        public Uri Url;

        public JToken Json
        {
            get { return JToken.Parse(Encoding.UTF8.GetString(Body)); }
        }

        public T Read<T>()
        {
            T value = JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Body));
            if (value == null)
                throw new RestError(400, "Missing request body");
            return value;
        }
    }

    internal class RestError : Exception
    {
        public readonly int Status;
        public readonly object Body;

        public RestError(int status, string message, object body = null) : base(message)
        {
            Status = status;
            Body = body ?? new { message };
        }
    }

    internal partial class RestServer
    {
        private class Route
        {
            public string Method;
            public string[] Segments;
            public Func<RestCall, object> Handler;
            public bool Anonymous;
        }

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore
        };

        private readonly ServerState m_state;
        private readonly HttpListener m_listener = new HttpListener();
        private readonly List<Route> m_routes = new List<Route>();
        private readonly Dictionary<string, string> m_sessions = new Dictionary<string, string>();   // token -> login
        private readonly HashSet<string> m_nonces = new HashSet<string>();            // issued, not used yet

        public RestServer(ServerState state, int port)
        {
            m_state = state;
            m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_listener.Prefixes.Add("http://localhost:" + port + "/");
            LoadData();

            Map("GET", "login", GetLogin, true);
            Map("POST", "login", PostLogin, true);
            Map("POST", "logout", Logout);
            Map("PUT", "password", ChangePassword, true);
            MapUsers();
            MapAddressBook();
            MapFunctionKeys();
            MapConferences();
            MapNumbers();
            MapGroupsAndFmc();
            MapUpdates();
        }

        public void Start()
        {
            m_listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = m_listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true, Name = "REST" }.Start();
        }

        private void Map(string method, string pattern, Func<RestCall, object> handler, bool anonymous = false)
        {
            m_routes.Add(new Route { Method = method, Segments = pattern.Split('/'), Handler = handler, Anonymous = anonymous });
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            int status = 200;
            object result;
            try
            {
                var call = new RestCall { Query = request.QueryString, Url = request.Url };
                using (var body = new MemoryStream())
                {
                    request.InputStream.CopyTo(body);
                    call.Body = body.ToArray();
                }
                Route route = Find(request.HttpMethod, request.Url.AbsolutePath, out call.Args);
                if (route == null)
                    throw new RestError(404, "No such resource");
                if (!route.Anonymous)
                    call.Me = SessionUser(request.Headers["authToken"]);
                result = route.Handler(call);
                if (result == null)
                    status = 204;
            }
            catch (RestError error)
            {
                status = error.Status;
                result = error.Body;
            }
            catch (JsonException error)
            {
                status = 400;
                result = new { message = error.Message };
            }
            catch (Exception error)
            {
                Console.Error.WriteLine(error);
                status = 500;
                result = new { message = error.Message };
            }
            Console.WriteLine("REST {0} {1} -> {2}", request.HttpMethod, request.Url.PathAndQuery, status);
            try
            {
                context.Response.StatusCode = status;
                if (result is byte[] file)
                {
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.ContentLength64 = file.Length;
                    context.Response.OutputStream.Write(file, 0, file.Length);
                }
                else if (result != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result, JsonSettings));
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
            catch (Exception error)
            {
                Console.Error.WriteLine("REST answer failed: " + error.Message);
            }
        }

        // The resources may sit under any base path: the first tail of the path that matches a route counts.
        private Route Find(string method, string path, out string[] args)
        {
            string[] segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            for (int start = 0; start < segments.Length; start++)
            {
                foreach (Route route in m_routes)
                {
                    if (route.Method != method || route.Segments.Length != segments.Length - start)
                        continue;
                    var found = new List<string>();
                    int i = 0;
                    for (; i < route.Segments.Length; i++)
                    {
                        string segment = segments[start + i];
                        if (route.Segments[i] == "{}")
                            found.Add(segment);
                        else if (route.Segments[i] != segment)
                            break;
                    }
                    if (i == route.Segments.Length)
                    {
                        args = found.ToArray();
                        return route;
                    }
                }
            }
            args = null;
            return null;
        }

        private User SessionUser(string token)
        {
            string login;
            lock (m_state.Sync)
                m_sessions.TryGetValue(token ?? string.Empty, out login);
            User user = login == null ? null : m_state.FindUser(login);
            if (user == null)
                throw new RestError(401, "Not logged in or session expired");
            return user;
        }

        private object GetLogin(RestCall call)
        {
            string nonce = Guid.NewGuid().ToString();
            lock (m_state.Sync)
                m_nonces.Add(nonce);
            return new { loginType = "Internal", nonce };
        }

        // The secret is what the client's PasswordEncryption.GetRestSecret builds for an internal login:
        // loginId + ":" + hex(HMAC-SHA256(key = UTF-8(password), data = UTF-8(nonce + ":" + loginId))), lower case.
        // The server computes it from the stored password and a nonce it issued; a nonce serves one login.
        // Call inside lock (m_state.Sync).
        private User CheckSecret(JToken login)
        {
            string nonce = (string)login["nonce"] ?? string.Empty;
            string secret = (string)login["secret"] ?? string.Empty;
            string loginId = secret.Substring(0, Math.Max(0, secret.LastIndexOf(':')));
            if (!m_nonces.Remove(nonce))
                throw new RestError(401, "Unknown or used nonce");
            User user = m_state.FindUser(loginId);
            string expected;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(user == null ? string.Empty : user.Password ?? string.Empty)))
                expected = loginId + ":" + string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(nonce + ":" + loginId)).Select(b => b.ToString("x2")));
            if (user == null || secret != expected)
                throw new RestError(401, "Access denied: wrong login or password");
            return user;
        }

        private object PostLogin(RestCall call)
        {
            JToken login = call.Json;
            lock (m_state.Sync)
            {
                string token = Guid.NewGuid().ToString("N");
                m_sessions[token] = CheckSecret(login).Login;
                return new { token };
            }
        }

        // A password change proves the user like a login does, so it needs no session.
        private object ChangePassword(RestCall call)
        {
            JToken change = call.Json;
            string password = (string)change["newPassword"];
            if (string.IsNullOrEmpty(password))
                throw new RestError(400, "The new password must not be empty");
            lock (m_state.Sync)
            {
                User user = CheckSecret(change);
                user.Password = password;
                user.PasswordExpired = false;
            }
            return null;
        }

        private object Logout(RestCall call)
        {
            lock (m_state.Sync)
            {
                if (!m_sessions.Remove(call.Query["authToken"] ?? string.Empty))
                    throw new RestError(404, "No such session");
            }
            return null;
        }

        // ---- helpers shared by the handlers (call them inside lock (m_state.Sync)) ----

        /// <summary>REST ids of users are their 1-based place in the user list.</summary>
        private int IdOf(User user)
        {
            return m_state.Users.IndexOf(user) + 1;
        }

        private User UserById(string id)
        {
            int index;
            if (!int.TryParse(id, out index) || index < 1 || index > m_state.Users.Count)
                throw new RestError(404, "No such user: " + id);
            return m_state.Users[index - 1];
        }

        /// <summary>A user a request acts on, given by REST id or login; empty means the caller. Only the caller's own
        /// data may be changed or read this way.</summary>
        private User Acting(RestCall call, string user)
        {
            if (string.IsNullOrEmpty(user) || user == "0")
                return call.Me;
            User target = user.All(char.IsDigit) ? UserById(user) : m_state.Users.FirstOrDefault(u => u.Login == user);
            if (target == null)
                throw new RestError(404, "No such user: " + user);
            if (target != call.Me)
                throw new RestError(403, "Not allowed for another user");
            return target;
        }

        private static int? IntQuery(RestCall call, string name)
        {
            int value;
            return int.TryParse(call.Query[name], out value) ? value : (int?)null;
        }

        private static List<T> Page<T>(IEnumerable<T> items, int? page, int? pageSize)
        {
            int size = pageSize.GetValueOrDefault(20);
            return items.Skip(Math.Max(0, page.GetValueOrDefault(0)) * size).Take(size).ToList();
        }

        private static string FirstName(User user)
        {
            int space = (user.Name ?? string.Empty).LastIndexOf(' ');
            return space < 0 ? string.Empty : user.Name.Substring(0, space);
        }

        private static string FamilyName(User user)
        {
            int space = (user.Name ?? string.Empty).LastIndexOf(' ');
            return space < 0 ? user.Name ?? string.Empty : user.Name.Substring(space + 1);
        }
    }
}
