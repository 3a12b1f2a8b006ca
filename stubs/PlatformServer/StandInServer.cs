// Stand-in for the game's platform server (the real server is not rebuilt): answers the endpoints of the
// game's Constants.UrlEndpoints on 127.0.0.1 in the shapes the UPlatform client parses (the contract is in
// the README), with all state in memory. Purchases are never paid: IAP confirm and close always refuse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace PlatformServerStandIn
{
    public class StandInServer : IDisposable
    {
        const string Api = "/catcafe/api/";
        const string DlcPath = "/dlc/";
        const string DlcVersion = "1";
        const int ServerVersion = 1;
        /// <summary>Lowest and recommended build; every build of the game passes.</summary>
        const float MinVersion = 1;
        const int AdminMailType = 1;

        // Codes of the game's Constants.errors that this stand-in answers with.
        const int ErrorUnknown = 0;
        const int ErrorOAuthToken = 2;
        const int ErrorSocialAccountExists = 9;
        const int ErrorBankTransNotFound = 14;
        const int ErrorParamsIncorrect = 16;
        const int ErrorBankTransNotSaved = 28;
        const int ErrorBankTransConfirmFailed = 35;

        class Account
        {
            public long UserId;
            public int AccountType;
            public string AccountId;
        }

        class Player
        {
            public long Id;
            public JObject User;
            public JObject UserGame;
            public JToken Bucket;
            public long Balance;
            public long LastTransaction;
            public readonly List<JObject> Mail = new List<JObject>();
        }

        HttpListener _listener;
        readonly string _dlcFolder;
        readonly object _lock = new object();
        readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        readonly Dictionary<long, Player> _players = new Dictionary<long, Player>();
        readonly Dictionary<string, long> _tokens = new Dictionary<string, long>();
        readonly Dictionary<string, List<long>> _devices = new Dictionary<string, List<long>>();
        long _nextId = 1;

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port; } }
        /// <summary>Error logs the game posted.</summary>
        public List<JObject> Logs { get; private set; }
        /// <summary>Addresses subscribed to the newsletter.</summary>
        public List<string> Subscribers { get; private set; }
        /// <summary>Calendar items per game (Splash, Starlight, Flutter, CatCafe), sent with the settings.</summary>
        public Dictionary<string, JArray> Calendars { get; private set; }

        /// <param name="dlcFolder">Folder whose files are served as the DLC; null serves none.</param>
        public StandInServer(int port, string dlcFolder = null)
        {
            Port = port;
            _dlcFolder = dlcFolder;
            Logs = new List<JObject>();
            Subscribers = new List<string>();
            Calendars = new[] { "Splash", "Starlight", "Flutter", "CatCafe" }.ToDictionary(g => g, g => new JArray());
        }

        public static StandInServer StartOnFreePort(string dlcFolder = null)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new StandInServer(port, dlcFolder);
            server.Start();
            return server;
        }

        /// <summary>Listens on the port; after Stop, again, with the state kept.</summary>
        public void Start()
        {
            var listener = _listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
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
                    catch (Exception)
                    {
                        return;
                    }
                    var _ = Task.Run(() => Handle(context));
                }
            });
        }

        /// <summary>Stops listening at once (HttpListener.Abort), as a server that goes away; a request still in progress gets an empty reply.</summary>
        public void Stop()
        {
            _listener?.Abort();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Puts an admin mail item (message, item id and amount) in the mailbox of the user whose
        /// game id is userId, and returns the mail item's id.
        /// </summary>
        public int PutMail(long userId, string item, int amount, string message, string sender = "admin")
        {
            lock (_lock)
            {
                Player player = _players[userId];
                int id = (int)_nextId++;
                player.Mail.Add(new JObject
                {
                    ["id"] = id,
                    ["sender"] = sender,
                    ["created_on"] = Now(),
                    ["data"] = new JObject { ["mailType"] = AdminMailType, ["data"] = item, ["message"] = message, ["amount"] = amount },
                });
                return id;
            }
        }

        /// <summary>
        /// Puts a calendar item of a type ("event", "weekendBonus") for a game (Splash, Starlight, Flutter, CatCafe) in
        /// the settings, running from now for the given hours, and returns its id.
        /// </summary>
        public string PutCalendarItem(string game, string type, double hours)
        {
            lock (_lock)
            {
                string id = (_nextId++).ToString();
                Calendars[game].Add(new JObject
                {
                    ["id"] = id, ["name"] = type, ["type"] = type, ["desc"] = "", ["gameDesc"] = "",
                    ["startTime"] = Now(), ["endTime"] = Now() + (long)(hours * 3600), ["buffIcon"] = "",
                });
                return id;
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            int status = 200;
            byte[] reply;
            try
            {
                if (request.HttpMethod == "GET" && path.StartsWith(DlcPath))
                {
                    reply = DlcFile(path.Substring(DlcPath.Length));
                    status = reply == null ? 404 : 200;
                }
                else
                {
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    lock (_lock)
                    {
                        JObject answer = Route(request.HttpMethod, path, request.Headers, body, ref status);
                        reply = Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None));
                    }
                    context.Response.ContentType = "application/json";
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Platform server stand-in: " + request.HttpMethod + " " + path + ": " + e.Message);
                status = 500;
                reply = Encoding.UTF8.GetBytes(Errors(ErrorUnknown).ToString());
            }
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = reply == null ? 0 : reply.Length;
            if (reply != null)
            {
                context.Response.OutputStream.Write(reply, 0, reply.Length);
            }
            context.Response.Close();
        }

        JObject Route(string method, string path, System.Collections.Specialized.NameValueCollection headers, string body, ref int status)
        {
            if (path == "/")
            {
                return Ok();
            }
            string endpoint = method + " " + (path.StartsWith(Api) ? path.Substring(Api.Length) : path);
            switch (endpoint)
            {
                case "GET settings": return Settings();
                case "POST loginNative": return Login(headers["device-id"], JObject.Parse(body));
                case "GET user/findByDeviceId": return UsersOfDevice(headers["device-id"]);
            }

            Player player = Authorised(headers["Authorization"]);
            if (player == null)
            {
                status = 401;
                return Errors(ErrorOAuthToken);
            }
            switch (endpoint)
            {
                case "GET user": return UserReply(player);
                case "POST user": return SaveUser(player, JObject.Parse(body));
                case "POST account/add": return AddAccount(player, JObject.Parse(body));
                case "POST hc/initialise": return ChangeBalance(player, (long)JObject.Parse(body)["amount"], true);
                case "POST hc/earn": return ChangeBalance(player, (long)JObject.Parse(body)["amount"], false);
                case "POST hc/spend": return ChangeBalance(player, -Math.Abs((long)JObject.Parse(body)["cost"]), false);
                case "GET mailbox": return new JObject { ["mailItems"] = new JArray(player.Mail.ToArray()), ["errors"] = new JArray() };
                case "GET session": return Ok();
                case "POST subscribe":
                    Subscribers.Add((string)JObject.Parse(body)["email"]);
                    Console.WriteLine("subscribed " + Subscribers[Subscribers.Count - 1]);
                    return new JObject { ["success"] = true, ["message"] = "Subscribed", ["errors"] = new JArray() };
                case "POST log":
                    Logs.Add(JObject.Parse(body));
                    return Ok();
                case "POST bank/confirmTransaction": return Errors(ErrorBankTransConfirmFailed);
                case "POST bank/closeTransaction": return Errors(ErrorBankTransNotFound);
            }
            status = 404;
            return Errors(ErrorUnknown);
        }

        JObject Settings()
        {
            var dlcVersions = new JArray(new JObject { ["maxBuild"] = 0, ["dlcVersion"] = DlcVersion });
            var platformSettings = new JObject();
            foreach (var calendar in Calendars)
            {
                platformSettings[calendar.Key] = new JObject { ["calendar"] = calendar.Value };
            }
            var settings = new JObject
            {
                ["id"] = 1,
                ["name"] = "catcafe",
                ["version"] = ServerVersion,
                ["maintenance"] = false,
                ["errors"] = new JArray(),
                ["time"] = Now(),
                ["updated_on"] = Now(),
                ["update_desc"] = "",
                ["dlc_url"] = Url + DlcPath,
                ["settings"] = new JObject
                {
                    ["dlcVersionsiOS"] = dlcVersions,
                    ["dlcVersionsAndroid"] = dlcVersions,
                    ["dlcVersionsAmazon"] = dlcVersions,
                    ["platformSettings"] = platformSettings,
                },
            };
            foreach (string store in new[] { "ios", "android", "amazon" })
            {
                settings["min_version_" + store] = MinVersion;
                settings["recommended_version_" + store] = MinVersion;
                settings["max_analytics_version_" + store] = int.MaxValue;
                settings["store_url_" + store] = "";
            }
            settings["store_url_web"] = "";
            return settings;
        }

        JObject Login(string deviceId, JObject login)
        {
            string accountId = (string)login["fbUpdate"];
            if (string.IsNullOrEmpty(accountId))
            {
                return Errors(ErrorParamsIncorrect);
            }
            Account account;
            if (!_accounts.TryGetValue(accountId, out account))
            {
                account = new Account { UserId = NewPlayer().Id, AccountType = (int?)login["socialType"] ?? 0, AccountId = accountId };
                _accounts[accountId] = account;
            }
            if (deviceId != null)
            {
                if (!_devices.ContainsKey(deviceId))
                {
                    _devices[deviceId] = new List<long>();
                }
                if (!_devices[deviceId].Contains(account.UserId))
                {
                    _devices[deviceId].Add(account.UserId);
                }
            }
            string token = Guid.NewGuid().ToString("N");
            _tokens[token] = account.UserId;
            return new JObject { ["userAccount"] = AccountJson(account), ["access_token"] = token, ["errors"] = new JArray() };
        }

        JObject UsersOfDevice(string deviceId)
        {
            var users = new JArray();
            List<long> ids;
            if (deviceId != null && _devices.TryGetValue(deviceId, out ids))
            {
                foreach (long id in ids)
                {
                    Account account = _accounts.Values.First(a => a.UserId == id);
                    users.Add(new JObject { ["userGame"] = _players[id].UserGame, ["userAccount"] = AccountJson(account) });
                }
            }
            return new JObject { ["users"] = users, ["errors"] = new JArray() };
        }

        JObject UserReply(Player player)
        {
            var reply = new JObject
            {
                ["time"] = Now(),
                ["serverVersion"] = ServerVersion,
                ["errors"] = new JArray(),
                ["user"] = player.User,
                ["userGame"] = player.UserGame,
            };
            if (player.Bucket != null)
            {
                reply["userGameBucket"] = player.Bucket;
            }
            return reply;
        }

        /// <summary>
        /// Keeps the user, game record and world data the game sent (any of them may be missing),
        /// and marks the mail items listed under platformTasks.mailItemRead as read.
        /// </summary>
        JObject SaveUser(Player player, JObject save)
        {
            var read = save["platformTasks"]?["mailItemRead"] as JArray;
            if (read != null)
            {
                foreach (JToken item in read)
                {
                    player.Mail.RemoveAll(m => (int)m["id"] == (int)item["mail_item_id"]);
                }
            }
            if (save["user"] is JObject user)
            {
                player.User = user;
            }
            if (save["userGame"] is JObject userGame)
            {
                userGame["updated_on"] = Now();
                player.UserGame = userGame;
            }
            if (save["userGameBucket"] != null && save["userGameBucket"].Type != JTokenType.Null)
            {
                player.Bucket = save["userGameBucket"];
            }
            return (bool?)save["return_user"] == true ? UserReply(player) : Ok();
        }

        JObject AddAccount(Player player, JObject added)
        {
            string accountId = (string)added["account_id"];
            Account account;
            if (_accounts.TryGetValue(accountId, out account) && account.UserId != player.Id)
            {
                return Errors(ErrorSocialAccountExists);
            }
            _accounts[accountId] = new Account { UserId = player.Id, AccountType = (int)added["account_type"], AccountId = accountId };
            return Ok();
        }

        /// <summary>
        /// Sets (initialise) or changes the user's hard currency balance and records a transaction.
        /// A spend beyond the balance is refused and changes nothing.
        /// </summary>
        JObject ChangeBalance(Player player, long amount, bool set)
        {
            JObject reply;
            if (!set && player.Balance + amount < 0)
            {
                reply = Errors(ErrorBankTransNotSaved);
            }
            else
            {
                player.Balance = set ? amount : player.Balance + amount;
                player.LastTransaction++;
                reply = Ok();
            }
            reply["hc_transaction_id"] = player.LastTransaction;
            reply["balance"] = player.Balance;
            return reply;
        }

        byte[] DlcFile(string versionAndName)
        {
            int slash = versionAndName.IndexOf('/');
            if (_dlcFolder == null || slash < 0)
            {
                return null;
            }
            string file = Path.Combine(_dlcFolder, Uri.UnescapeDataString(versionAndName.Substring(slash + 1)));
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        Player NewPlayer()
        {
            long id = _nextId++;
            long now = Now();
            var player = new Player
            {
                Id = id,
                User = new JObject
                {
                    ["id"] = id.ToString(), ["username"] = null, ["email"] = null, ["maintenance"] = false,
                    ["created_on"] = now, ["updated_on"] = now, ["emailVerified"] = false,
                },
                UserGame = new JObject
                {
                    ["id"] = id, ["maintenance"] = false, ["public"] = new JObject(), ["reset"] = false,
                    ["sponsor_parent_id"] = null, ["created_on"] = now, ["updated_on"] = now,
                    ["gdpr_acceptance"] = false, ["save_seq"] = 0,
                },
            };
            _players[id] = player;
            return player;
        }

        Player Authorised(string authorization)
        {
            const string bearer = "Bearer ";
            long id;
            if (authorization != null && authorization.StartsWith(bearer) && _tokens.TryGetValue(authorization.Substring(bearer.Length), out id))
            {
                return _players[id];
            }
            return null;
        }

        static JObject AccountJson(Account account)
        {
            return new JObject { ["user_id"] = account.UserId.ToString(), ["account_type"] = account.AccountType, ["account_id"] = account.AccountId };
        }

        static JObject Ok()
        {
            return new JObject { ["errors"] = new JArray() };
        }

        static JObject Errors(int code)
        {
            return new JObject { ["errors"] = new JArray(code) };
        }

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
