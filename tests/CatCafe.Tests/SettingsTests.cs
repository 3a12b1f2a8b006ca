/*
 * Drives the main and settings scenes with console-style commands. Run turns a path or command
 * line into input with Host.Program.Command, delivers it and runs 20 frames. OpenSettings taps the
 * status bar's settings button and waits until the controller is showing and no longer animating.
 * The tests cover the account section, a Facebook account already taken, volume and notification
 * settings surviving a restart, logout with recovery from the device account card, help badges set
 * from the debug hook, and the developer menu.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.UIControllers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace CatCafe.Tests
{
    /// <summary>
    /// The settings scene, the dev menu, the debug hooks and the customer viewer, driven from the
    /// console as a player or developer drives them.
    /// </summary>
    [Collection("Engine")]
    public class SettingsTests : EngineTest
    {
        const string SettingsButton = "MainUI/StatusViewCanvas/ResizableCanvas/StatusBar/SettingsButton";
        const string Content = "SettingsUI/Window/ScrollView/Viewport/Content/";
        const string Dialogues = "MainUI/ModalCanvas/ModalDialogueContainer/";

        static void Run(string line)
        {
            EngineStandIn.Deliver(Host.Program.Command(line));
            EngineStandIn.RunFrames(20);
        }

        static SettingsUIController OpenSettings(DiContainer container)
        {
            SettingsUIController settings = container.Resolve<SettingsUIController>();
            Run(SettingsButton);
            MainScene.RunUntil(() => settings.IsShowing && !settings.IsAnimating, "the settings shown");
            return settings;
        }

        /// <summary>
        /// GameObject.Find returns only active objects, and calling GetComponent on a null result
        /// throws, so the path must be active when this runs.
        /// </summary>
        static T Find<T>(string path)
        {
            return GameObject.Find(path).GetComponent<T>();
        }

        /// <summary>
        /// Between a Reset and the new scene's load there may be no GameManager yet, so its absence
        /// counts as not started rather than failing.
        /// </summary>
        static bool GameStarted()
        {
            GameManager gameManager = Object.FindObjectOfType<GameManager>();
            return gameManager != null && gameManager.GetComponent<StartableManager>().IsGameStarted();
        }

        /// <summary>
        /// GameObject.Find misses inactive objects too, so a hidden panel counts as closed, just
        /// like a destroyed one.
        /// </summary>
        static bool Closed(string panel)
        {
            return GameObject.Find(Dialogues + panel) == null;
        }

        [Fact]
        public void SettingsShowThePlayerRegisterLinksAndBackCloses()
        {
            using (var scene = new MainScene())
            {
                // The debug hooks are in a developer build only.
                Assert.Null(GameObject.Find("DebugTests"));
                PlayerAccountManager account = scene.Resolve<PlayerAccountManager>();
                SettingsUIController settings = OpenSettings(scene.Container);
                // The user ID text must show the account's ID, and the name text must show Guest.
                Assert.Equal(account.AccountID, Find<Text>(Content + "AccountDataSettings/UserIDText").text);
                Assert.Equal("Guest", Find<Text>(Content + "AccountDataSettings/NameText").text);

                // Register links the account to Facebook. A notification must then be confirmed,
                // after which the register button is gone.
                Run(Content + "AccountDataSettings/RegisterButton");
                MainScene.RunUntil(() => account.IsAccountLinkedToFacebook, "the account linked");
                Run(Dialogues + "ModalNotificationDialoguePanel/Confirm");
                MainScene.RunUntil(() => Closed("ModalNotificationDialoguePanel"), "the dialogue closed");
                Assert.Null(GameObject.Find(Content + "AccountDataSettings/RegisterButton"));

                Run("back");
                // Back is complete only once the SettingsUI scene is unloaded and its animation
                // has stopped.
                MainScene.RunUntil(() => !SceneManager.GetSceneByName("SettingsUI").isLoaded && !settings.IsAnimating, "the settings closed");
            }
        }

        [Fact]
        public void RegisterWithAnAccountAnotherPlayerHoldsShowsTakenAndTheDialoguesClose()
        {
            using (var scene = new MainScene())
            {
                // Another device has made a player of the sign-in's account.
                var login = new StringContent("{\"fbUpdate\": \"local-facebook-user\", \"socialType\": 2}", Encoding.UTF8, "application/json");
                login.Headers.Add("device-id", "another-device");
                // A native login from another-device with the same Facebook user makes that
                // account another player's. Result blocks until the server answers, and
                // EnsureSuccessStatusCode throws if the server refused.
                new HttpClient().PostAsync(scene.Server.Url + "/catcafe/api/loginNative", login).Result.EnsureSuccessStatusCode();
                OpenSettings(scene.Container);

                Run(Content + "AccountDataSettings/RegisterButton");
                // The settings' alert and the remote error handler's, which has no follow-up action.
                MainScene.RunUntil(() => !Closed("ModalErrorDialoguePanel"), "the taken dialogue");
                Run(Dialogues + "ModalErrorDialoguePanel/Confirm");
                Run(Dialogues + "ModalErrorDialoguePanel/Confirm");
                MainScene.RunUntil(() => Closed("ModalErrorDialoguePanel"), "the dialogues closed");
                // The refusal leaves the account unlinked.
                Assert.False(scene.Resolve<PlayerAccountManager>().IsAccountLinkedToFacebook);
            }
        }

        [Fact]
        public void DraggedVolumeIsSavedAndANotificationTurnedOffStaysOffAfterARestart()
        {
            using (var scene = new MainScene())
            {
                OpenSettings(scene.Container);
                // A drag of 50 to the left lands the music slider at 0.25, and AudioManager must
                // take the new volume at once.
                Run("drag " + Content + "CommunityAndSoundSettings/Sound/MusicSlider -50,0");
                Assert.Equal(0.25f, scene.Resolve<AudioManager>().MusicVolume);
                Run(Content + "NotificationSettings/CustomersDoneToggle");
                Assert.False(scene.Resolve<PushNotificationManager>().AllowCustomerNotifications);

                // After Reset, the game is started again from the login scene against the same
                // server, as a restart would do.
                EngineStandIn.Reset();
                Host.Start.Register(scene.Server.Url, false);
                SceneManager.LoadScene(Host.Start.LoginScene);
                MainScene.RunUntil(GameStarted, "the game again");
                // The container comes from the SceneContext of the restarted game rather than from
                // scene.
                OpenSettings(Object.FindObjectOfType<SceneContext>().Container);
                Assert.False(Find<Toggle>(Content + "NotificationSettings/CustomersDoneToggle").isOn);
                Assert.Equal(0.25f, Find<Slider>(Content + "CommunityAndSoundSettings/Sound/MusicSlider").value);
            }
        }

        [Fact]
        public void LogoutSavesAndTheAccountCardRecoversTheGame()
        {
            using (var scene = new MainScene())
            {
                MainScene.RunUntilAnswered(); // the start's save is not the one counted
                var saves = new List<string>();
                // A save is recognised only by a log message starting with "Saved Data at".
                Application.logMessageReceived += (message, trace, type) =>
                {
                    if (message.StartsWith("Saved Data at")) saves.Add(message);
                };
                OpenSettings(scene.Container);
                Run(Content + "AccountDataSettings/LogoutButton/LogoutImage");
                // Logout must both save and return to the login scene before the device account
                // card is looked for.
                MainScene.RunUntil(() => saves.Count > 0 && SceneManager.GetSceneByName(Host.Start.LoginScene).isLoaded, "the save and the login scene");

                MainScene.RunUntil(() => GameObject.Find("DeviceAccounts/Cards/DeviceAccountCard") != null, "the account card");
                // Tapping the account card must start the game again from that account.
                Run("DeviceAccounts/Cards/DeviceAccountCard");
                MainScene.RunUntil(GameStarted, "the game recovered");
            }
        }

        [Fact]
        public void HelpOpensTheFAQAndTheBadgesFollowTheUnreadCountOfTheDebugHook()
        {
            // developer: true makes the DebugTests hooks exist; the player-build test asserts that
            // they are absent.
            using (var scene = new MainScene(developer: true))
            {
                GameObject badge = GameObject.Find(SettingsButton).transform.Find("HelpshiftAttentionBadge").gameObject;
                Assert.False(badge.activeSelf);
                // The debug hook switches the status bar's badge on directly.
                Run("DebugTests/HelpshiftTests/TurnAttentionBadgesOn");
                Assert.True(badge.activeSelf);

                OpenSettings(scene.Container);
                // The hook runs again with the settings open, so the Help row's badge appears too.
                Run("DebugTests/HelpshiftTests/TurnAttentionBadgesOn");
                Assert.NotNull(GameObject.Find(Content + "CommunityAndSoundSettings/Community/Help/HelpshiftAttentionBadge"));
                // Opening the FAQ reports nothing unread.
                Run(Content + "CommunityAndSoundSettings/Community/Help");
                Assert.False(badge.activeSelf);
                Assert.Null(GameObject.Find(Content + "CommunityAndSoundSettings/Community/Help/HelpshiftAttentionBadge"));
            }
        }

        [Fact]
        public void DevMenuGivesSoftCurrencyAndOpensTheCustomerViewerWhoseArrowsChangeParts()
        {
            const string Skins = "CustomerViewer/Controllers/Skins";
            using (var scene = new MainScene(developer: true))
            {
                InventoryManager inventory = scene.Resolve<InventoryManager>();
                OpenSettings(scene.Container);
                long sc = inventory.GetCurrency(Currency.SC);
                Run(Content + "DevMenuArea1/GiveSCButton");
                // The developer button adds exactly 50 soft currency.
                Assert.Equal(sc + 50, inventory.GetCurrency(Currency.SC));

                Run(Content + "DevMenuArea1/CustomerViewer");
                Text value = Find<Text>(Skins + "/PartValue");
                Assert.StartsWith("ID: Skins_1", value.text);
                // Right moves from Skins_1 to Skins_2. The two Left taps go back past Skins_1 and
                // wrap round to the entry starting Skins_3.
                Run(Skins + "/R_Arrow");
                Assert.StartsWith("ID: Skins_2", value.text);
                Run(Skins + "/L_Arrow");
                Run(Skins + "/L_Arrow");
                Assert.StartsWith("ID: Skins_3", value.text);
                Run(Skins + "/HideButton");
                Assert.Equal("", value.text);
            }
        }
    }
}
