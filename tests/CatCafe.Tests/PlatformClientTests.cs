/*
 * Drives PlatformServer against a StandInServer started for each test instance. The tests cover
 * login, fetching and saving the user, falling back to the local cache when offline, and queuing a
 * spend made without a connection. Each instance gets its own temporary data directory through an
 * environment variable set before EngineStandIn.Reset, plus its own server, and Dispose removes
 * both. Client replies arrive through callbacks only as frames run, so every call goes through
 * Await, which pumps frames until the reply lands or ten seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CatCafe.Data;
using Newtonsoft.Json;
using PlatformServerStandIn;
using UnityEngine;
using UPlatform;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// The game's platform client (UPlatform.PlatformServer) against the server stand-in, started
    /// in-process on a free loopback port.
    /// </summary>
    [Collection("Engine")]
    public class PlatformClientTests : IDisposable
    {
        /// <summary>
        /// The save type the client is built with; coins is the only value the tests send through
        /// the server and the cache.
        /// </summary>
        public class SavedWorld
        {
            public int coins;
        }

        /// <summary>
        /// A GUID in N format makes the directory name unique to each test instance, so one test's
        /// cached files never reach another.
        /// </summary>
        readonly string _dataPath = Path.Combine(Path.GetTempPath(), "catcafe-platform-" + Guid.NewGuid().ToString("N"));
        readonly StandInServer _server;

        public PlatformClientTests()
        {
            Environment.SetEnvironmentVariable("CATCAFE_PERSISTENT_DATA_PATH", _dataPath);
            EngineStandIn.Reset();
            _server = StandInServer.StartOnFreePort();
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_dataPath, true);
        }

        [Fact]
        public void NewDeviceLogsInAsANewUserRegisteredToIt()
        {
            var client = new PlatformServer<SavedWorld, CatCafePublicData>(_server.Url);
            // Logging in on device-A with account guest-A must answer that account and hand out
            // the access token the later calls need.
            LoginData login = Await<LoginData>(done => client.Login("device-A", "guest-A", "device-A", (int)Constants.AccountTypes.GUEST, null, d => done(d)));
            Assert.False(login.HasErrors());
            Assert.Equal("guest-A", login.userAccount.account_id);
            client.AccessToken = login.access_token;

            var user = GetUser(client);
            Assert.False(user.HasErrors());
            Assert.NotEqual(0u, user.userGame.id);

            // Recovering by device ID must list exactly one user, the one just created.
            var onDevice = Await<RecoveredUserData<CatCafePublicData>>(done => client.RecoverUser("device-A", d => done(d)));
            Assert.Equal(user.userGame.id, Assert.Single(onDevice.users).userGame.id);
        }

        [Fact]
        public void SavedGameComesBackFromTheServer()
        {
            var client = LoggedIn("guest-B");
            var user = GetUser(client);
            user.userGame.@public = new CatCafePublicData { level = 4 };
            var saved = Await<UserData<SavedWorld, CatCafePublicData>>(done => client.SaveUser(null, user.userGame, new SavedWorld { coins = 7 }, true, d => done(d)));
            Assert.False(saved.HasErrors());
            // The first save of a new game is numbered 1.
            Assert.Equal(1u, saved.userGame.save_seq);

            // Without the local copy, the game can only come from the server.
            File.Delete(Application.persistentDataPath + Constants.CacheFileNames["USER_DATA"]);
            var loaded = GetUser(client);
            Assert.False(loaded.HasErrors());
            Assert.Equal(7, loaded.userGameBuckets.coins);
            Assert.Equal(4, loaded.userGame.@public.level);
        }

        [Fact]
        public void UnreachableServerSendsTheClientOfflineAndTheCacheAnswers()
        {
            var client = LoggedIn("guest-C");
            var user = GetUser(client);
            Await<UserData<SavedWorld, CatCafePublicData>>(done => client.SaveUser(null, user.userGame, new SavedWorld { coins = 9 }, true, d => done(d)));

            _server.Stop();
            // The client learns of the stopped server only through CheckConnectionStatus, whose
            // result arrives as frames run.
            client.CheckConnectionStatus();
            RunFramesUntil(() => !client.IsOnline());

            var cached = GetUser(client);
            // The cached answer carries the no-connection code, but HasErrors(true) leaves that
            // code out. So the 9 coins saved before the outage still come back as a good result.
            Assert.Contains((int)CommonErrorCodes.NoConnection, cached.errors);
            Assert.False(cached.HasErrors(true));
            Assert.Equal(9, cached.userGameBuckets.coins);
        }

        [Fact]
        public void ACachedCopyWithoutAGameStillGetsTheServerAnswer()
        {
            var client = LoggedIn("guest-D");
            Assert.False(GetUser(client).HasErrors());

            // The cached copy left without its game record.
            new ReturnedDataSerialiser(true).Serialise("{\"userGame\":null}", Constants.CacheFileNames["USER_DATA"]);

            var user = GetUser(client);
            Assert.False(user.HasErrors());
            Assert.NotEqual(0u, user.userGame.id);
        }

        [Fact]
        public void ASpendWhileOfflineIsQueuedWithTheCostTheServerWouldGet()
        {
            var client = LoggedIn("guest-E");
            // Reachability is switched off for the spend only and restored in finally, so a failed
            // assertion cannot leave later tests in the Engine collection offline.
            Application.internetReachability = NetworkReachability.NotReachable;
            try
            {
                var spent = Await<HCTransactionData>(done => client.SpendHC("ITEM", 5, 1, 3, d => done(d)));
                Assert.Contains((int)CommonErrorCodes.NoConnection, spent.errors);
            }
            finally
            {
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            }

            string queued = new ReturnedDataSerialiser(true).Deserialise(Constants.CacheFileNames["SPEND_HC"]);
            var entry = Assert.Single(JsonConvert.DeserializeObject<List<SpendHC>>(queued));
            // SpendHC was asked for 5, and the queued entry holds -5, the amount stored as a
            // negative cost.
            Assert.Equal(-5, entry.cost);
        }

        PlatformServer<SavedWorld, CatCafePublicData> LoggedIn(string accountId)
        {
            var client = new PlatformServer<SavedWorld, CatCafePublicData>(_server.Url);
            // The device ID is built from the account ID, so each test logs in from its own
            // device.
            LoginData login = Await<LoginData>(done => client.Login("device-" + accountId, accountId, "device", (int)Constants.AccountTypes.GUEST, null, d => done(d)));
            client.AccessToken = login.access_token;
            return client;
        }

        static UserData<SavedWorld, CatCafePublicData> GetUser(PlatformServer<SavedWorld, CatCafePublicData> client)
        {
            return Await<UserData<SavedWorld, CatCafePublicData>>(done => client.GetUser(d => done(d)));
        }

        // Replies reach the client on the frame loop, so frames run until the callback has come.
        static T Await<T>(Action<Action<T>> call) where T : class
        {
            // Because T is a reference type, null means no reply yet. A callback that itself
            // passes null cannot be told apart and ends in the time-out.
            T result = null;
            call(r => result = r);
            RunFramesUntil(() => result != null);
            return result;
        }

        static void RunFramesUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // The ten-second limit turns a lost reply into a test failure instead of a hang.
                // The 2 ms sleep gives other threads time between frames.
                Assert.True(clock.Elapsed.TotalSeconds < 10, "no reply within 10 s");
                EngineStandIn.RunFrame();
                Thread.Sleep(2);
            }
        }
    }
}
