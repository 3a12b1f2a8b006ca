using CatCafe.Enums;
using CatCafe.Managers;
using UnityEngine;
using Xunit;

namespace CatCafe.Tests
{
    /// <summary>
    /// Buttons of the main scene's views run the handlers saved with them: a menu-bar button opens its
    /// menu, and a dialogue's Confirm closes it and answers yes through the saved call's argument.
    /// </summary>
    [Collection("Engine")]
    public class SavedListenerTests : EngineTest
    {
        const string ModalPanel = "MainUI/ModalCanvas/ModalDialogueContainer/ModalNotificationDialoguePanel";

        [Fact]
        public void MenuBarButtonOpensItsMenu()
        {
            using (var scene = new MainScene())
            {
                MenuManager menus = scene.Resolve<MenuManager>();
                Assert.True(menus.allMenusClosed);

                Assert.True(EngineStandIn.Click("MainUI/MenuPanelCanvas/MenuBar/MenuBarPanel/CatInventoryButton"));
                EngineStandIn.RunFrames(5);

                Assert.False(menus.allMenusClosed);
            }
        }

        [Fact]
        public void DialogueConfirmAnswersYes()
        {
            using (var scene = new MainScene())
            {
                bool? answer = null;
                scene.Resolve<ModalDialogueManager>().CreateModalDialogueWithTitleAndDescriptionAndDeniability(
                    "ERROR_TITLE", "ERROR_TITLE", true, ModalDialogueType.Notification, accepted => answer = accepted);
                MainScene.RunUntil(() => GameObject.Find(ModalPanel + "/Confirm") != null, "the dialogue");

                Assert.True(EngineStandIn.Click(ModalPanel + "/Confirm"));
                MainScene.RunUntil(() => answer.HasValue, "the answer");

                Assert.True(answer);
                MainScene.RunUntil(() => GameObject.Find(ModalPanel) == null, "the dialogue closing");
            }
        }
    }
}
