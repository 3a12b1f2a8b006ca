/*
 * Shows the developer menu only when GlobalSettings.DevMenuEnabled is set, then wires each child
 * Button to a DebugCommands handler chosen by the button GameObject's name. With the setting off,
 * the menu is deactivated and no listeners are added. A button whose name matches no case gets no
 * listener and does nothing when clicked. Listeners are added once, in Start.
 */
using CatCafe.Injection;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Dev
{
    public class DevMenu : UIBehaviour
    {
        #region Injected

        [Inject]
        private GlobalSettings _globalSettings;

        [Inject]
        private DebugCommands _debugCommands;
        #endregion

        #region Unity Methods

        private void Start()
        {
            // Deactivated up front so the menu is hidden unless the flag check below turns it back
            // on.
            gameObject.SetActive(false);
            
            if (_globalSettings.DevMenuEnabled)
            {
                // Reactivated before the button search, because with the object inactive the
                // default GetComponentsInChildren would skip every button.
                gameObject.SetActive(true);

                // The default overload leaves out inactive children, so a button whose own object
                // is disabled at this moment is never wired.
                Button[] buttons = GetComponentsInChildren<Button>();

                foreach (Button button in buttons)
                {
                    // Matching is on the exact GameObject name, case and spaces included; buttons
                    // sharing a name all get the same handler.
                    switch (button.name)
                    {
                        // Resets the game through the debug commands.
                        case "ResetGameButton":
                            button.onClick.AddListener(_debugCommands.ResetGameButtonHandler);
                            break;
                        // The Give... cases below grant XP, currencies, furniture or hearts
                        // through one handler each.
                        case "GiveXPButton":
                            button.onClick.AddListener(_debugCommands.GiveXPButtonHandler);
                            break;
                        case "GiveSCButton":
                            button.onClick.AddListener(_debugCommands.GiveSCButtonHandler);
                            break;
                        case "GiveHCButton":
                            button.onClick.AddListener(_debugCommands.GiveHCButtonHandler);
                            break;
                        // Button name and handler name differ here: GiveFCButton calls
                        // GiveFCHandler.
                        case "GiveFCButton":
                            button.onClick.AddListener(_debugCommands.GiveFCHandler);
                            break;
                        case "GiveFurnitureButton":
                            button.onClick.AddListener(_debugCommands.GiveFurnitureButtonHandler);
                            break;
                        case "GiveHearts":
                            button.onClick.AddListener(_debugCommands.GiveHeartsHandler);
                            break;
						// Levels every cat up through a single handler.
						case "LevelUpAllCats":
							button.onClick.AddListener(_debugCommands.LevelUpAllCats);
							break;
						// CheatTimeButton is bound to SkipTimeButtonHandler, so the names do not
						// line up.
						case "CheatTimeButton":
                            button.onClick.AddListener(_debugCommands.SkipTimeButtonHandler);
                            break;
                        // Stops running minigames.
                        case "StopMinigames":
                            button.onClick.AddListener(_debugCommands.StopMinigamesHandler);
                            break;
                        // Grants every cat at once.
                        case "GiveAllCatsButton":
                            button.onClick.AddListener(_debugCommands.GiveAllCatsHandler);
                            break;
                        // Switches to the customer viewer.
                        case "CustomerViewer":
                            button.onClick.AddListener(_debugCommands.GoToCustomerViewerHandler);
                            break;
                        // Toggles the incentivised-share setting.
                        case "ToggleShareIncentive":
                            button.onClick.AddListener(_debugCommands.ToggleIncentivisedShare);
                            break;
                        // Starts a mini interaction directly.
                        case "StartMiniInteractionButton":
                            button.onClick.AddListener(_debugCommands.StartMiniInteraction);
                            break;
                        // Grants items through GiveItemsHandler.
                        case "GiveItems":
                            button.onClick.AddListener(_debugCommands.GiveItemsHandler);
                            break;
                        // Brings in a VIP customer.
                        case "IntroduceVIPCustomer":
                            button.onClick.AddListener(_debugCommands.IntroduceVIPCustomerHandler);
                            break;
                        // Each Trigger...Minigame case starts one specific minigame through its
                        // own handler.
                        case "TriggerBrushMinigame":
                            button.onClick.AddListener(_debugCommands.TriggerBrushMinigameHandler);
                            break;
                        case "TriggerDrinkMinigame":
                            button.onClick.AddListener(_debugCommands.TriggerDrinkMinigameHandler);;
                            break;
                        case "TriggerPawprintsMinigame":
                            button.onClick.AddListener(_debugCommands.TriggerPawprintsMinigameHandler);
                            break;
                        case "TriggerSaladMinigame":
                            button.onClick.AddListener(_debugCommands.TriggerSaladMinigameHandler);
                            break; 
                        case "TriggerSundaeMinigame":
                            button.onClick.AddListener(_debugCommands.TriggerSundaeMinigameHandler);
                            break;
                        case "TriggerSmoothieMinigame":
                            button.onClick.AddListener(_debugCommands.TriggerSmoothieMinigameHandler);
                            break;
                        case "TriggerAdMinigame":
                            button.onClick.AddListener(_debugCommands.TriggerAdMinigameHandler);
                            break;
                        case "TriggerWaffleMinigame":
                            button.onClick.AddListener(_debugCommands.TriggerWaffleMinigameHandler);
                            break;      
                        case "TriggerCatTreatMinigame":
                            button.onClick.AddListener(_debugCommands.TriggerCatTreatMinigameHandler);
                            break;
                        // The cat toy and thrown cat treat triggers use handlers without the
                        // Handler suffix.
                        case "TriggerCatToyMinigame":
                            button.onClick.AddListener(_debugCommands.TriggerCatToyMinigame);
                            break;
                         case "TriggerThrowCatTreatMinigame":
                            button.onClick.AddListener(_debugCommands.TriggerThrowCatTreatMinigame);
                            break;
						// Grants hearts to cats rather than to the player.
						case "GiveCatHearts":
							button.onClick.AddListener(_debugCommands.GiveCatHearts);
							break;
						// This label contains a space, so the button GameObject must be named with
						// the space exactly.
						case "Free Delivery":
							button.onClick.AddListener(_debugCommands.FreeDelivery);
							break;
						// Each Introduce... case brings in one particular customer through its own
						// handler.
						case "IntroduceCherry":
							button.onClick.AddListener(_debugCommands.IntroduceCherryHandler);
							break;
						case "IntroduceSarah":
							button.onClick.AddListener(_debugCommands.IntroduceSarahHandler);
							break;
						case "IntroduceRiley":
							button.onClick.AddListener(_debugCommands.IntroduceRileyHandler);
							break;
						case "IntroduceJunSeo":
							button.onClick.AddListener(_debugCommands.IntroduceJunSeoHandler);
							break;
						case "IntroduceJordan":
							button.onClick.AddListener(_debugCommands.IntroduceJordanHandler);
							break;
						case "IntroduceSuzy":
							button.onClick.AddListener(_debugCommands.IntroduceSuzyHandler);
							break;
						case "IntroduceRin":
							button.onClick.AddListener(_debugCommands.IntroduceRinHandler);
							break;
						case "IntroduceJada":
							button.onClick.AddListener(_debugCommands.IntroduceJadaHandler);
							break;
						case "IntroduceLeon":
							button.onClick.AddListener(_debugCommands.IntroduceLeonHandler);
							break;
						case "IntroduceRupert":
							button.onClick.AddListener(_debugCommands.IntroduceRupertHandler);
							break;
						case "IntroduceLuca":
							button.onClick.AddListener(_debugCommands.IntroduceLucaHandler);
							break;
						case "IntroduceJiyoo":
							button.onClick.AddListener(_debugCommands.IntroduceJiyooHandler);
							break;
                        // These two Introduce... button names map to Arrive... handlers instead.
                        case "IntroduceUniqueCustomer":
                            button.onClick.AddListener(_debugCommands.ArriveUniqueCustomer);
                            break;
                        case "IntroduceShelby":
                            button.onClick.AddListener(_debugCommands.ArriveShelby);
                            break;
						// Bound to the video analysis debug command.
						case "VideoAnalysis":
							button.onClick.AddListener(_debugCommands.VideoAnalysis);
							break;
						// Saves through SaveHandler on demand.
						case "ForceSave":
							button.onClick.AddListener(_debugCommands.SaveHandler);
							break;
						// ForceCrash is wired to ForceNullPointerException.
						case "ForceCrash":
							button.onClick.AddListener(_debugCommands.ForceNullPointerException);
							break;
						// Switches the game into offline mode.
						case "ForceOffline":
							button.onClick.AddListener(_debugCommands.ForceOfflineMode);
							break;
					}
                }
            }
        }
        #endregion
    }
}
