// Stands in for the BraroNia backend (the game's servers: passport, BirdCamp platform API, mail, payment, gift code,
// announcements, agreement, questionnaire, server time, dynamic config, real name / anti-addiction) and its MQTT
// push broker. A plain in-memory HTTP server on 127.0.0.1 answering the routes the SDK's own clients call
// (listed in 003_Runtime/src/Services/Clients/JsonHttp.cs). Payment: an order stays unpaid unless the test marks
// it paid (MarkOrderPaid). Sign-in accepts the accounts it holds (AddAccount) and guests by credential; a new account
// holds the StartingItems the host gives it.
// Verification codes: auth/sms/send issues one per account (SentCodes); password reset and e-mail change need it.
// Item operations the game computes itself (ValueDebug.clientServer) come replayed with their result (request.resp):
// the stand-in takes that state as it is. KeepIn(file) keeps accounts, items, saves and mails across starts
// (Restart() reloads them as a start does).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraroNiaServer
{
    public class Account
    {
        public long UserId;
        public string Name;
        public string Password;
        public string Credential;
        public Dictionary<string, string> Save = new Dictionary<string, string>();
        [JsonIgnore] public Dictionary<(int tid, int key), JObject> Items = new Dictionary<(int, int), JObject>();
        [JsonProperty("Items", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<JObject> StoredItems
        {
            get => Items.Values.ToList();
            set => Items = value.ToDictionary(i => ((int)i["Tid"], (int)i["Key"]));
        }
        public List<JObject> PendingItems = new List<JObject>();
        public List<Mail> Mails = new List<Mail>();
        public bool IsNewPlayer = true;
    }

    public class Mail
    {
        public Guid Id = Guid.NewGuid();
        public string Title, Content;
        public List<(string id, long count)> Attachments = new List<(string, long)>();
        public bool Read, Accepted, Deleted;
        public int Tag;
    }

    public class Order
    {
        public long Id;
        public long UserId;
        public string Sku;
        public int Quantity, Price;
        public int Status; // 0 Init, 1 Paid, 2 Shipped, 3 Finished
        public DateTimeOffset Created = DateTimeOffset.UtcNow;
    }

    public class HttpError : Exception
    {
        public readonly int Status;
        public readonly object Body;

        public HttpError(int status, object body) : base(JsonConvert.SerializeObject(body))
        {
            Status = status;
            Body = body;
        }
    }

    public partial class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _byName = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> _byToken = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> _byCredential = new Dictionary<string, Account>();
        private readonly Dictionary<long, Order> _orders = new Dictionary<long, Order>();
        private long _nextUserId = 10001, _nextOrderId = 900001;
        private string _file;

        public readonly MqttBroker Broker;
        public string Url { get; }
        public string MqttUrl => Broker.Url;

        /// <summary>SKUs on sale: id, name, price (cents), and the item config the game reads (its market row, "tid_key").</summary>
        public List<(Guid id, string name, int price, string config)> Skus = new List<(Guid, string, int, string)>
        {
            (Guid.Parse("00000000-0000-0000-0000-000000000601"), "diamond_60", 600, "{\"count\": 1, \"productId\": \"diamond_60\", \"propId\": \"25_3000\"}"),
            (Guid.Parse("00000000-0000-0000-0000-000000003001"), "diamond_300", 3000, "{\"count\": 1, \"productId\": \"diamond_300\", \"propId\": \"25_3001\"}"),
        };

        /// <summary>Gift codes: code → content; each exchanges once per player. The content's "tid:key:count" entries
        /// (comma-separated) are the items it gives, waiting for player-data/claim-gift-code-attachments.</summary>
        public Dictionary<string, string> GiftCodes = new Dictionary<string, string>();
        public readonly HashSet<(string code, long user)> UsedGiftCodes = new HashSet<(string, long)>();
        public List<JObject> Announcements = new List<JObject>();
        public string DynamicConfig = "{}";
        public string AgreementUrl = "http://127.0.0.1/privacy.html";
        public long AgreementVersion = 1;
        public HashSet<string> AnsweredQuestionnaires = new HashSet<string>();
        public bool RealNameVerified = true;
        public bool PlayAllowed = true;
        public readonly List<(string board, long player, int score)> Scores = new List<(string, long, int)>();
        /// <summary>The last verification code sent (by SMS / e-mail) to each account; a test reads it as the player would.</summary>
        public readonly Dictionary<string, string> SentCodes = new Dictionary<string, string>();
        /// <summary>Every request seen: route and its headers (tests read the language header from here).</summary>
        public readonly List<(string route, NameValueLike headers)> Requests = new List<(string, NameValueLike)>();
        /// <summary>While set the server is out of reach (a lost connection): each request fails, 503 without a body.</summary>
        public bool Down;

        public Server(int port = 0, int mqttPort = 0)
        {
            if (port == 0) port = FreePort();
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Broker = new MqttBroker(mqttPort == 0 ? FreePort() : mqttPort, (user, token) => Authenticate(user, token));
            Task.Run(Loop);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public long AddAccount(string name, string password)
        {
            lock (_lock)
            {
                var a = new Account { UserId = _nextUserId++, Name = name, Password = password, Items = StartingItemsOfANewAccount() };
                _byName[name] = a;
                Store();
                return a.UserId;
            }
        }

        /// <summary>Keeps the accounts (with their items, saves and mails) and sessions in file across starts: loads
        /// what it holds, then writes it after every request.</summary>
        public void KeepIn(string file)
        {
            lock (_lock)
            {
                _file = file;
                if (!File.Exists(file)) return;
                var state = JObject.Parse(File.ReadAllText(file));
                _nextUserId = (long)state["nextUserId"];
                foreach (var a in state["accounts"].ToObject<List<Account>>())
                    if (a.Credential != null) _byCredential[a.Credential] = a;
                    else _byName[a.Name] = a;
                // every name an account signs in by (a guest's bound e-mail and phone too)
                foreach (var (name, user) in state["names"]?.ToObject<Dictionary<string, long>>() ?? new Dictionary<string, long>())
                    _byName[name] = AccountOf(user);
                foreach (var (token, user) in state["sessions"].ToObject<Dictionary<string, long>>())
                    _byToken[token] = AccountOf(user);
            }
        }

        /// <summary>Writes the kept state to the file KeepIn named (nothing for a server in memory).</summary>
        public void Store()
        {
            lock (_lock)
            {
                if (_file == null) return;
                File.WriteAllText(_file, new JObject
                {
                    ["nextUserId"] = _nextUserId,
                    ["accounts"] = JArray.FromObject(_byName.Values.Concat(_byCredential.Values).Distinct()),
                    ["names"] = JObject.FromObject(_byName.ToDictionary(n => n.Key, n => n.Value.UserId)),
                    ["sessions"] = JObject.FromObject(_byToken.ToDictionary(t => t.Key, t => t.Value.UserId))
                }.ToString());
            }
        }

        /// <summary>The server closed and started again: of its players it holds what its file kept (as a test plays it).</summary>
        public void Restart()
        {
            lock (_lock)
            {
                _byName.Clear();
                _byCredential.Clear();
                _byToken.Clear();
                KeepIn(_file);
            }
        }

        /// <summary>The items every new account holds from its creation (the backend's new-player items: Tid, Key, Cnt).</summary>
        public List<JObject> StartingItems = new List<JObject>();

        /// <summary>The backend's own rules for what a claim hands over (held items, the claim's operations → the operations
        /// to apply): the host gives it the game's server logic, as the backend runs it (a team's row in the server table
        /// brings its cards). Unset, the claimed items are added as they are.</summary>
        public Func<JArray, JArray, JArray> ClaimRules;

        private Dictionary<(int, int), JObject> StartingItemsOfANewAccount() =>
            StartingItems.ToDictionary(i => ((int)i["Tid"], (int)i["Key"]), i => (JObject)i.DeepClone());

        public Account AccountOf(long userId)
        {
            lock (_lock) return _byName.Values.Concat(_byCredential.Values).FirstOrDefault(a => a.UserId == userId);
        }

        /// <summary>Put a mail in the player's box; returns its id.</summary>
        public Guid AddMail(long userId, string title, params (string id, long count)[] attachments)
        {
            var mail = new Mail { Title = title, Content = title, Attachments = attachments.ToList() };
            lock (_lock)
            {
                AccountOf(userId).Mails.Add(mail);
                Store();
            }

            return mail.Id;
        }

        /// <summary>The player paid the order in the store (only a test's own call does this).</summary>
        public void MarkOrderPaid(long orderId)
        {
            lock (_lock) _orders[orderId].Status = 1;
        }

        public IReadOnlyCollection<Order> Orders
        {
            get { lock (_lock) return _orders.Values.ToList(); }
        }

        private bool Authenticate(string user, string token)
        {
            lock (_lock) return _byToken.TryGetValue(token ?? "", out var a) && a.UserId.ToString() == user;
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                _ = Task.Run(() => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            // each answer closes its connection: the listener closes a kept-alive one once idle, and a request the
            // client's pool sent on it as it closed failed ("Error while copying content to a stream")
            ctx.Response.KeepAlive = false;
            if (Down)
            {
                ctx.Response.StatusCode = 503;
                ctx.Response.Close();
                return;
            }
            if (ctx.Request.Url.AbsolutePath.Trim('/') == "generate_204")
            {
                ctx.Response.StatusCode = 204;
                ctx.Response.Close();
                return;
            }

            int status = 200;
            string body;
            try
            {
                var route = ctx.Request.Url.AbsolutePath.Trim('/');
                var text = ReadBody(ctx.Request);
                var json = string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
                var headers = new NameValueLike(ctx.Request.Headers.AllKeys.ToDictionary(k => k, k => ctx.Request.Headers[k]));
                lock (_lock) Requests.Add((route, headers));
                object reply;
                lock (_lock)
                {
                    reply = Route(route, json, headers);
                    Store();
                }
                body = JsonConvert.SerializeObject(reply);
            }
            catch (HttpError e)
            {
                status = e.Status;
                body = JsonConvert.SerializeObject(e.Body);
            }
            catch (Exception e)
            {
                status = 500;
                body = JsonConvert.SerializeObject(new { error = "Internal", message = e.Message });
            }

            var bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            Stream stream = request.InputStream;
            if ((request.Headers["Content-Encoding"] ?? "").Contains("gzip")) stream = new GZipStream(stream, CompressionMode.Decompress);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        private Account User(NameValueLike headers, object error)
        {
            var token = headers["X-Token"];
            if (token != null && _byToken.TryGetValue(token, out var account)) return account;
            throw new HttpError(401, error);
        }

        private object Route(string route, JToken body, NameValueLike h)
        {
            object BirdCampError(string msg) => new { error = 401, msg };
            switch (route)
            {
                // ---- passport
                case "auth/login/password":
                {
                    var name = (string)body["account"];
                    if (!_byName.TryGetValue(name ?? "", out var a) || a.Password != (string)body["password"])
                        throw new HttpError(400, new { error = "InvalidArgument", detail = "wrong account or password" });
                    return Login(a, (int)body["type"]);
                }
                case "auth/login/credential":
                {
                    var credential = (string)body["credential"] ?? "";
                    if (!_byToken.TryGetValue(credential, out var a) && !_byCredential.TryGetValue(credential, out a))
                    {
                        if (credential.Length == 0) throw new HttpError(401, new { error = "Unauthenticated", detail = "no credential" });
                        a = _byCredential[credential] = new Account { UserId = _nextUserId++, Name = "guest-" + credential, Credential = credential, Items = StartingItemsOfANewAccount() };
                    }

                    return Login(a, (int)body["type"]);
                }
                case "auth/sms/send":
                    SentCodes[Norm(body["account"])] = Random.Shared.Next(100000, 1000000).ToString();
                    return new { };
                case "auth/password/reset":
                {
                    if (!_byName.TryGetValue(Norm(body["account"]), out var a)) throw new HttpError(404, new { error = "NotFound", detail = "no such account" });
                    UseCode(a.Name, body["code"]);
                    a.Password = (string)body["password"];
                    return new { };
                }
                case "auth/email/change":
                {
                    var a = User(h, new { error = "Unauthenticated", detail = "sign in first" });
                    if (a.Name != Norm(body["account"]) || a.Password != (string)body["password"])
                        throw new HttpError(400, new { error = "InvalidArgument", detail = "wrong account or password" });
                    var name = Norm(body["newAccount"]);
                    if (_byName.ContainsKey(name)) throw new HttpError(409, new { error = "AlreadyExists", detail = "account taken" });
                    UseCode(name, body["code"]);
                    _byName.Remove(a.Name);
                    _byName[a.Name = name] = a;
                    return new { };
                }
                case "auth/session/revoke":
                    return new { success = h["X-Token"] != null && _byToken.Remove(h["X-Token"]) };
                // ---- core
                case "gift-code/exchange":
                {
                    var user = User(h, new { message = "sign in first" });
                    var code = (string)body["code"];
                    if (!GiftCodes.TryGetValue(code ?? "", out var content)) throw new HttpError(404, new { message = "gift code not found" });
                    if (!UsedGiftCodes.Add((code, user.UserId))) throw new HttpError(409, new { message = "gift code already used" });
                    foreach (var p in content.Split(',').Select(e => e.Split(':')).Where(p => p.Length == 3 && p.All(x => int.TryParse(x, out _))))
                        user.PendingItems.Add(new JObject { ["Tid"] = int.Parse(p[0]), ["Key"] = int.Parse(p[1]), ["Cnt"] = int.Parse(p[2]) });
                    Broker.Publish($"bird-camp/gift-code/{user.UserId}", content);
                    return new { id = Guid.NewGuid(), content };
                }
                case "server-time/now":
                    return new { time = DateTimeOffset.UtcNow.ToString("o") };
                case "configurator/fetch":
                    return new { gameVersion = (string)body["gameVersion"], configurations = DynamicConfig };
                case "questionnaire/answered":
                    return new { answered = AnsweredQuestionnaires.Contains((string)body["url"] ?? "") };
                case "announcement/list":
                    return Announcements;
                case "agreement/latest":
                    return new { protocol = AgreementUrl, version = AgreementVersion };
                case "real-name/status":
                    User(h, new { message = "sign in first" });
                    return new { verified = RealNameVerified, adult = RealNameVerified, message = RealNameVerified ? "" : "real name not verified" };
                case "anti-addiction/status":
                    User(h, new { message = "sign in first" });
                    return new { allowed = PlayAllowed, remainingMinutes = PlayAllowed ? 1440 : 0, message = PlayAllowed ? "" : "play time used up" };
                // ---- BirdCamp: cloud save, leaderboard, player data
                case "kv/has-key":
                    return new { value = User(h, BirdCampError("sign in first")).Save.ContainsKey((string)body["key"] ?? "") };
                case "kv/get-string":
                    return new { value = User(h, BirdCampError("sign in first")).Save.TryGetValue((string)body["key"] ?? "", out var v) ? v : null };
                case "kv/set-string":
                    User(h, BirdCampError("sign in first")).Save[(string)body["key"]] = (string)body["value"];
                    return new { };
                case "leaderboard/report": // a scene's board per team set: "scene#team_team" (the report's items are its teams)
                    Scores.Add(((string)body["scene"] + (body["items"] is JArray { Count: > 0 } teams ? "#" + string.Join("_", teams) : ""),
                        User(h, BirdCampError("sign in first")).UserId, (int)body["score"]));
                    return new { };
                case "leaderboard/get":
                    return Board((string)body["scene"]);
                case "leaderboard/get-many":
                {
                    var user = User(h, BirdCampError("sign in first"));
                    JObject rank = new JObject(), top1 = new JObject();
                    foreach (var board in body["boards"] ?? new JArray())
                    {
                        var top = Scores.Where(s => s.board == (string)board).OrderByDescending(s => s.score).ToList();
                        rank[(string)board] = top.FindIndex(s => s.player == user.UserId) + 1;
                        if (top.Count > 0) top1[(string)board] = JObject.FromObject(new { playerId = top[0].player, score = top[0].score, teamId = new int[0] });
                    }

                    return new { top1, rank };
                }
                case "player-data/fetch":
                    return PlayerData(User(h, BirdCampError("sign in first")));
                case "player-data/claim-attachments":
                case "player-data/claim-gift-code-attachments":
                case "player-data/notify-paid-items":
                {
                    var user = User(h, BirdCampError("sign in first"));
                    // each route hands over its own kind: accepted mail attachments, paid orders' items, gift codes' items
                    var kind = route.EndsWith("claim-attachments") ? "mail" : route.EndsWith("paid-items") ? "sku" : null;
                    var pending = user.PendingItems.Where(i => kind != null ? i[kind] != null : i["mail"] == null && i["sku"] == null).ToList();
                    var ops = new JArray(pending.Select(i => new JObject { ["item"] = i, ["op"] = 0 }));
                    // what was handed over: the mails it came from and the attachments, as the claim response lists them
                    var mailIds = new JArray(pending.Select(i => (string)i["mail"]).Where(m => m != null).Distinct());
                    var attachments = new JArray(pending.Select(i => new JObject { ["id"] = $"{i["Tid"]}_{i["Key"]}", ["count"] = i["Cnt"] }));
                    user.PendingItems.RemoveAll(pending.Contains);
                    var claimed = (JObject)Operate(user, ClaimRules?.Invoke(new JArray(user.Items.Values), ops) ?? ops);
                    claimed["mailBoxIds"] = mailIds;
                    claimed["attachments"] = attachments;
                    return claimed;
                }
                case "debug/remove":
                {
                    var user = User(h, BirdCampError("sign in first"));
                    user.Items.Clear();
                    user.IsNewPlayer = true;
                    return true;
                }
            }

            if (route.StartsWith("player-data/") || route.StartsWith("debug/"))
            {
                var user = User(h, BirdCampError("sign in first"));
                // replayed from the game's request queue with the result the game computed for this player: their state is it
                if (body["resp"] is JObject resp && resp["playerData"] is JObject state && (long?)state["playerId"] == user.UserId)
                {
                    user.Items = (state["items"] as JArray ?? new JArray()).Cast<JObject>().ToDictionary(i => ((int)i["Tid"], (int)i["Key"]));
                    user.IsNewPlayer = false;
                    return resp;
                }

                return Operate(user, body["operates"] as JArray ?? new JArray());
            }
            if (route.StartsWith("mail/")) return MailRoute(route, body, User(h, new { error = 401, message = "sign in first" }));
            if (route == "auth/bind" || route.StartsWith("api/users/")) return PassportRoute(route, body, h);
            if (route.StartsWith("pay/")) return PayRoute(route, body, User(h, new { referenceId = "0000", metadata = "{}", message = "sign in first" }));
            throw new HttpError(404, new { error = 404, msg = "no route " + route });
        }

        private static string Norm(JToken account) => ((string)account ?? "").Trim().ToLowerInvariant();

        /// <summary>The code must be the one last sent to the account; it is used up.</summary>
        private void UseCode(string account, JToken code)
        {
            if (!SentCodes.TryGetValue(account, out var sent) || sent != (string)code)
                throw new HttpError(400, new { error = "InvalidArgument", detail = "wrong verification code" });
            SentCodes.Remove(account);
        }

        private object Login(Account a, int type)
        {
            var token = Guid.NewGuid().ToString("N");
            _byToken[token] = a;
            var isNew = a.IsNewPlayer;
            return new JObject
            {
                ["user"] = new JObject { ["userId"] = a.UserId },
                ["userProfile"] = new JObject { ["id"] = a.UserId, ["accountName"] = a.Name, ["createdAt"] = new JObject { ["seconds"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() } },
                ["player"] = new JObject { ["player"] = new JObject { ["id"] = a.UserId, ["betaAccess"] = true } },
                ["session"] = new JObject { ["token"] = token, ["loginBy"] = type },
                ["isNewUser"] = isNew,
                ["isNewPlayer"] = isNew,
                ["details"] = new JObject()
            };
        }

        private object Board(string scene) => new
        {
            top100 = Scores.Where(s => s.board == scene).OrderByDescending(s => s.score).Take(100)
                .Select(s => new { playerId = s.player, score = s.score, teamId = new int[0] })
        };

        private JObject PlayerData(Account user) => new JObject
        {
            ["shardId"] = 1,
            ["playerId"] = user.UserId,
            ["items"] = new JArray(user.Items.Values),
            ["updatedAt"] = DateTime.UtcNow,
            ["isNewPlayer"] = user.IsNewPlayer
        };

        /// <summary>Apply item operations: Remove (1) takes the count away, Set (2) sets it, any other adds it.</summary>
        private object Operate(Account user, JArray operates)
        {
            var changed = new JArray();
            var offsets = new JArray();
            foreach (var operate in operates)
            {
                var item = operate["item"] as JObject ?? new JObject();
                var op = operate["op"]?.Type == JTokenType.String ? (string)operate["op"] : ((int?)operate["op"] ?? 0).ToString();
                var tid = (int?)item["Tid"] ?? (int?)item["tid"] ?? 0;
                var key = (int?)item["Key"] ?? (int?)item["key"] ?? 0;
                var cnt = (int?)item["Cnt"] ?? (int?)item["cnt"] ?? 0;
                if (!user.Items.TryGetValue((tid, key), out var held))
                    held = user.Items[(tid, key)] = new JObject { ["Tid"] = tid, ["Key"] = key, ["Cnt"] = 0 };
                var before = (int)held["Cnt"];
                var after = op == "1" || op == "Remove" ? before - cnt : op == "2" || op == "Set" ? cnt : before + cnt;
                if (after < 0) throw new HttpError(400, new { error = 6, msg = "ITEM_NOT_ENOUGH" });
                held["Cnt"] = after;
                held["UpdatedAt"] = DateTime.UtcNow;
                changed.Add(held.DeepClone());
                offsets.Add(new JObject { ["Tid"] = tid, ["Key"] = key, ["Cnt"] = after - before });
            }

            user.IsNewPlayer = false;
            return new JObject { ["items"] = changed, ["offsets"] = offsets, ["playerData"] = PlayerData(user), ["error"] = 0 };
        }

        private object MailRoute(string route, JToken body, Account user)
        {
            var ids = (body["mailBoxIds"] as JArray)?.Select(t => Guid.Parse((string)t)).ToList() ?? new List<Guid>();
            var mails = user.Mails.Where(m => !m.Deleted && ids.Contains(m.Id)).ToList();
            var failed = ids.Where(id => mails.All(m => m.Id != id)).ToList();
            switch (route)
            {
                case "mail/list":
                    return new
                    {
                        mails = user.Mails.Where(m => !m.Deleted).Select(m => new
                        {
                            mailBox = new
                            {
                                mailBoxId = m.Id, title = m.Title, content = m.Content, sender = "system", sendTime = DateTimeOffset.UtcNow,
                                attachments = m.Attachments.Select(a => new { id = a.id, count = a.count })
                            },
                            isRead = m.Read, isAccepted = m.Accepted, tag = m.Tag
                        })
                    };
                case "mail/read":
                    mails.ForEach(m => m.Read = true);
                    break;
                case "mail/accept-attachments":
                    foreach (var m in mails)
                    {
                        if (m.Accepted || m.Attachments.Count == 0)
                        {
                            failed.Add(m.Id);
                            continue;
                        }

                        m.Accepted = m.Read = true;
                        foreach (var a in m.Attachments)
                        {
                            var parts = a.id.Split('_', ':'); // the client's tid_key (ServerBridge.ToServerItem)
                            user.PendingItems.Add(new JObject { ["Tid"] = int.Parse(parts[0]), ["Key"] = parts.Length > 1 ? int.Parse(parts[1]) : 0, ["Cnt"] = a.count, ["mail"] = m.Id.ToString() });
                        }
                    }

                    if (failed.Count < ids.Count)
                        Broker.Publish($"bird-camp/mailbox-attachments/{user.UserId}", JsonConvert.SerializeObject(ids.Except(failed)));
                    break;
                case "mail/delete":
                    mails.ForEach(m => m.Deleted = true);
                    break;
                case "mail/tag":
                    mails.ForEach(m => m.Tag = (int)body["tag"]);
                    break;
                case "mail/untag":
                    mails.ForEach(m => m.Tag = 0);
                    break;
                default:
                    throw new HttpError(404, new { error = 404, message = "no route " + route });
            }

            return new { errCode = failed.Count == 0 ? 0 : failed.Count < ids.Count ? 1 : 2, failedMailBoxIds = failed };
        }

        private JObject OrderJson(Order o)
        {
            var sku = Skus.FirstOrDefault(s => s.id.ToString() == o.Sku);
            return new JObject
            {
                ["id"] = o.Id, ["created_at"] = o.Created, ["sku_id"] = sku.id, ["sku_name"] = sku.name, ["sku_type"] = 0,
                ["player_id"] = o.UserId, ["currency"] = "CNY", ["charged"] = o.Price * o.Quantity, ["status"] = o.Status,
                ["payment_time"] = o.Created.ToUnixTimeSeconds(), ["submit_time"] = o.Created.ToUnixTimeSeconds()
            };
        }

        private Order FindOrder(JToken body, Account user)
        {
            var id = (long?)body["orderId"] ?? (long?)body["id"] ?? 0;
            if (!_orders.TryGetValue(id, out var o) || o.UserId != user.UserId)
                throw new HttpError(404, new { referenceId = "0404", metadata = JsonConvert.SerializeObject(new { referenceId = "0404", message = "order not found" }), message = "order not found" });
            return o;
        }

        private object PayRoute(string route, JToken body, Account user)
        {
            switch (route)
            {
                case "pay/sku/list":
                    return new
                    {
                        skus = Skus.Select(s => new { id = s.id, type = 0, name = s.name, desc = s.name, price = s.price, loc_price = $"¥{s.price / 100m:0.00}", pay_type = 0, quantity = 1, item_config = s.config })
                    };
                case "pay/module/ready":
                    return new { isReady = true, requiredSdk = 0 };
                case "pay/purchase/create":
                {
                    var sku = Skus.FirstOrDefault(s => s.id.ToString() == (string)body["sku"]);
                    if (sku.id == Guid.Empty)
                        throw new HttpError(400, new { referenceId = "0400", metadata = JsonConvert.SerializeObject(new { referenceId = "0400", message = "unknown sku" }), message = "unknown sku" });
                    var o = new Order { Id = _nextOrderId++, UserId = user.UserId, Sku = sku.id.ToString(), Quantity = (int?)body["quantity"] ?? 1, Price = sku.price };
                    _orders[o.Id] = o;
                    return new { commodity = OrderJson(o) };
                }
                case "pay/purchase/verify":
                case "pay/order/query":
                case "pay/order/get":
                case "pay/order/improve":
                    return new { order = OrderJson(FindOrder(body, user)) };
                case "pay/order/claim":
                {
                    var o = FindOrder(body, user);
                    if (o.Status == 0)
                        throw new HttpError(400, new { referenceId = "0402", metadata = JsonConvert.SerializeObject(new { referenceId = "0402", message = "order not paid" }), message = "order not paid" });
                    if (o.Status == 1)
                    {
                        o.Status = 2;
                        var item = ((string)JObject.Parse(Skus.FirstOrDefault(s => s.id.ToString() == o.Sku).config ?? "{}")["propId"] ?? "1_0").Split('_'); // the SKU's market row
                        user.PendingItems.Add(new JObject { ["Tid"] = int.Parse(item[0]), ["Key"] = int.Parse(item[1]), ["Cnt"] = o.Quantity, ["sku"] = o.Sku });
                        Broker.Publish($"bird-camp/new-item/{user.UserId}", JsonConvert.SerializeObject(new { orderId = o.Id }));
                    }

                    return new { order = OrderJson(o), status = 0 };
                }
                case "pay/order/list":
                    return new { orders = _orders.Values.Where(o => o.UserId == user.UserId).Select(OrderJson) };
                case "pay/order/unclaimed":
                    return new { orders = _orders.Values.Where(o => o.UserId == user.UserId && o.Status == 1).Select(OrderJson) };
            }

            throw new HttpError(404, new { referenceId = "0404", metadata = "{}", message = "no route " + route });
        }

        public void Dispose()
        {
            _listener.Close();
            Broker.Dispose();
        }
    }

    /// <summary>Request headers, case-insensitive.</summary>
    public class NameValueLike
    {
        private readonly Dictionary<string, string> _values;

        public NameValueLike(Dictionary<string, string> values)
        {
            _values = new Dictionary<string, string>(values, StringComparer.OrdinalIgnoreCase);
        }

        public string this[string name] => _values.TryGetValue(name, out var v) ? v : null;
    }
}
