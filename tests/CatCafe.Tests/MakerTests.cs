/*
 * Checks two pieces of game code on their own. The expansion lock finds its renderer and label in
 * a hand-built hierarchy of nested objects. The login scene's account card shows an earlier
 * account made for this device through the platform client.
 */
using System;
using System.Globalization;
using System.IO;
using CatCafe.Animators;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.UI;
using PlatformServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UPlatform;
using Xunit;

namespace CatCafe.Tests
{
    [Collection("Engine")]
    public class MakerTests : EngineTest
    {
        /// <summary>
        /// SetParent with false keeps the new object's local position, so each child starts at its
        /// parent's origin.
        /// </summary>
        static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        [Fact]
        public void ExpansionLockFindsItsRendererAndLabelByNameAtAnyDepth()
        {
            var root = new GameObject("ExpansionLock");
            // The renderer sits under an extra "Offset" object, so it can only be found by a
            // search through the whole hierarchy, not among the root's direct children.
            var renderer = Child(Child(root, "Offset"), "LockRenderer");
            var canvas = Child(renderer, "Canvas");
            canvas.AddComponent<Canvas>();
            // The label is five levels below the root: Offset, LockRenderer, Canvas, Panel, then
            // LevelText.
            var label = Child(Child(canvas, "Panel"), "LevelText").AddComponent<Text>();
            renderer.AddComponent<ExpansionLockRenderer>();
            var expansionLock = root.AddComponent<ExpansionLockBehaviour>();

            expansionLock.UpdateLabel("12");
            // Hiding the lock deactivates the Canvas object itself, which the activeSelf check
            // below reads.
            expansionLock.SetVisible(false);

            Assert.Equal("12", label.text);
            Assert.False(canvas.activeSelf);
        }

        [Fact]
        public void ReinstalledGameShowsTheDevicesSavedAccountWithTheDayItWasMade()
        {
            using (StandInServer server = StandInServer.StartOnFreePort())
            {
                // A game played on this device before the reinstall.
                string device = SystemInfo.deviceUniqueIdentifier;
                LoginData earlier = null;
                // The login goes straight through the platform client with this device's
                // identifier, so the login scene later lists the account as one of the device's
                // own.
                new PlatformServer<WorldInstance, CatCafePublicData>(server.Url)
                    .Login(device, "guest-earlier", device, (int)Constants.AccountTypes.GUEST, null, d => earlier = d);
                MainScene.RunUntil(() => earlier != null, "the earlier login");

                Host.Start.Register(server.Url, false);
                SceneManager.LoadScene(Host.Start.LoginScene);
                MainScene.RunUntil(() => GameObject.Find("DeviceAccounts/Cards/DeviceAccountCard") != null, "the device's accounts");

                // The server keeps Unix times; the card shows the local day as day/month/year.
                var card = GameObject.Find("DeviceAccounts/Cards/DeviceAccountCard").GetComponent<DeviceAccountCard>();
                // The expected text is built with the invariant culture, giving two-digit day,
                // month and year separated by slashes on any machine.
                string today = DateTime.Now.ToString("dd/MM/yy", CultureInfo.InvariantCulture);
                Assert.Equal("guest-earlier", card.AccountID);
                Assert.Equal(today, card.CreatedOn);
                Assert.Equal(today, card.UpdatedOn);
            }
        }
    }
}
