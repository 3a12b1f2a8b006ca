/*
 * Builds randomized goals from the goal-creation table and registers each one with the world
 * manager. GetNewGoal first replays any burnt-in goal ID queued in the inventory. Otherwise it
 * draws a creation entry whose type is not excluded and dispatches on its GoalType to a per-type
 * builder. Each builder fills a GoalItemData with a target amount, a reward string, a localized
 * description, an icon and a tracked event. Targets and rewards are rolled between the entry's
 * minimum and maximum, then passed through DoSmartRoundingOnInt. The data is wrapped in a
 * GoalInstance stamped with the current time and added to the world, and CreateAllCompleteGoal
 * follows the same path for the AllComplete type.
 */
using System.Collections;
using System.Linq;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using Newtonsoft.Json;
using Runaway.Extensions;
using UnityEngine;
using Zenject;
using System.Collections.Generic;

namespace CatCafe.Goal{
  /// <summary>
  /// Every builder reads the injected manager fields, so Initialise must have run before any create
  /// call.
  /// </summary>
  public class GoalCreator{
        private WorldManager _worldManager;
        private DataManager _dataManager;
        private LocalizationManager _localizationManager;
        private TimeManager _timeManager;
        private IGEventManager _igEventManager;
        private CatManager _catManager;

        [Inject]
        public void Initialise(WorldManager worldManager, DataManager dataManager, LocalizationManager localizationManager,
            TimeManager timeManager, IGEventManager iGEventManager, CatManager catManager){
            _worldManager = worldManager;
            _dataManager = dataManager;
            _localizationManager = localizationManager;
            _timeManager = timeManager;
            _igEventManager = iGEventManager;
            _catManager = catManager;
        }

        public GoalInstance CreateAllCompleteGoal(){
            // Only entries whose GoalType is AllComplete are candidates before the RandomItem
            // extension picks one of them.
            return CreateAllCompleteGoal(_dataManager.GoalCreationItemsDB.Items.Where(i => i.GoalType == GoalType.AllComplete).ToList()
                .RandomItem());
        }

        public GoalInstance CreateAllCompleteGoal(GoalCreationItemData goalCreationData){
            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.AllComplete;
            // The target is fixed at 3 rather than rolled, so the entry's MinTarget and MaxTarget
            // are ignored here.
            goalData.Amount = 3;
            
            // The reward string has the form "<RewardType>:<amount>". The int overload of
            // Random.Range excludes the maximum, so a minimum of 40 and a maximum of 60 rolls 40
            // to 59. A roll of 47 then rounds to 45, giving "<RewardType>:45".
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));
            
            string loc = _localizationManager.GetString("GOAL_ALLCOMPLETE");
            goalData.Description = string.Format(loc, goalData.Amount.ToString("n0"));
            goalData.RewardType = rewardType;
            goalData.GoalIcon = IconSpriteType.SC;

            GoalInstance goalInstance = new GoalInstance(goalData, _timeManager.GetLocalisedTime());

            // This overload registers the goal itself, so the instance is already in the world
            // when it is returned.
            _worldManager.AddGoal(goalInstance);
            return goalInstance;
        }

        public GoalInstance GetNewGoal(GoalType[] typesToIgnore){
            GoalItemData goalData = null;
            // A queued burnt-in goal takes priority over a random one, and typesToIgnore is not
            // consulted on this path.
            if(_worldManager.GetInventory().BurntInGoalIDs.Any()){
                // The head of the queue is removed from the inventory list before the goal is
                // built, so each queued ID is replayed once.
                string burntInGoalID = _worldManager.GetInventory().BurntInGoalIDs[0];
                _worldManager.GetInventory().BurntInGoalIDs.Remove(burntInGoalID);

                // Burnt-in goals reuse the predefined GoalItemData from GoalItemsDB that matches
                // the ID, instead of generating new data.
                goalData = _dataManager
                    .GoalItemsDB.Items.Where((i) => { return i.ID == burntInGoalID; }).FirstOrDefault();

                // Burnt-in goals are stamped with GetTime, whereas newly generated goals use
                // GetLocalisedTime.
                GoalInstance incompleteBurntGoalInstance = new GoalInstance(goalData, _timeManager.GetTime());
                incompleteBurntGoalInstance.IsBurntIn = true;

                // Solo goals start with progress pre-filled from the current world state. Other
                // burnt-in goals instead treat their Description as a localization key and replace
                // it with the localized text.
                if(goalData.SoloGoal){
                    incompleteBurntGoalInstance.currentAmount = getInitalAmountForSoloGoal(goalData);
                }else{
                    incompleteBurntGoalInstance.Description = _localizationManager.GetString(incompleteBurntGoalInstance.Description);
                }

                _worldManager.AddGoal(incompleteBurntGoalInstance);
                return incompleteBurntGoalInstance;
            }

            bool isClear = false;
            GoalCreationItemData goalCreationData = _dataManager.GoalCreationItemsDB.Items[Random.Range(0, _dataManager.GoalCreationItemsDB.Items.Count)];
            // Draws repeat until the entry's GoalType is not in typesToIgnore. With an empty
            // array, the first draw is accepted.
            while(isClear == false){
                // The upper bound is the count of non-AllComplete entries, but it indexes the full
                // list, and Random.Range excludes it. With 10 entries, 2 of them AllComplete, only
                // indexes 0 to 7 can be drawn.
                goalCreationData = _dataManager.GoalCreationItemsDB.Items[Random.Range(0, _dataManager.GoalCreationItemsDB.Items.Where(i=> i.GoalType != GoalType.AllComplete).ToList().Count)];
                isClear = true;
                for(int i = 0; i<typesToIgnore.Length; i++){
                    if(goalCreationData.GoalType == typesToIgnore[i]){
                        isClear = false;
                        break;
                    }
                }
            }

            // Each builder returns unregistered data. Wrapping and AddGoal happen once, below the
            // switch.
            switch(goalCreationData.GoalType){
                case GoalType.Assign:
                    goalData = CreateAssignGoal(goalCreationData);
                    break;
                case GoalType.AssignCat:
                    goalData = CreateAssignCatGoal(goalCreationData);
                    break;
                case GoalType.AssignTrait:
                    goalData = CreateAssignTraitGoal(goalCreationData);
                    break;
                case GoalType.Minigame:
                    goalData = CreateMinigameGoal(goalCreationData);
                    break;
                case GoalType.Earn:
                    goalData = CreateEarnGoal(goalCreationData);
                    break;
                case GoalType.LevelUpCats:
                    goalData = CreateLevelUpCatGoal(goalCreationData);
                    break;
                case GoalType.OpenBaskets:
                    goalData = CreateOpenBasketsGoal(goalCreationData);
                    break;
                case GoalType.CheckBio:
                    goalData = CreateCheckBioGoal(goalCreationData);
                    break;
                case GoalType.EarnBasket:
                    goalData = CreateEarnBasketsGoal(goalCreationData);
                    break;
                case GoalType.StartBasket:
                    goalData = CreateStartBasketGoal(goalCreationData);
                    break;
                case GoalType.TapCollectable:
                    goalData = CreateTapCollectableBasketGoal(goalCreationData);
                    break;
                case GoalType.Photo:
                    goalData = CreatePhotoGoal(goalCreationData);
                    break;
            }

            GoalInstance goalInstance = new GoalInstance(goalData, _timeManager.GetLocalisedTime());

            _worldManager.AddGoal(goalInstance);
            return goalInstance;
        }

        /// <summary>
        /// Computes the starting progress of a burnt-in solo goal from live world state, so
        /// activity already present counts toward it. Types without a case, and the excluded
        /// OpenBaskets ID, return 0.
        /// </summary>
        private float getInitalAmountForSoloGoal(GoalItemData goalData){
            switch(goalData.Type){
                case GoalType.Assign:
                    // Counts interactions whose end time (start + suspend duration + session time)
                    // lies more than 10 seconds after now. For example, one ending in 8 seconds is
                    // excluded and one ending in 30 seconds is counted.
                    return (from i in _worldManager.GetAllCatInteractions() where (long)(i.InteractionStartTime + i.InteractionSuspendDuration + i.SessionTime - _timeManager.GetTime()).TotalSeconds > 10 select i).ToList().Count;
                case GoalType.LevelUpCats:
                    // Counts every cat whose Level is greater than 1.
                    return (from i in _worldManager.GetAllCats() where i.Level > 1 select i).ToList().Count();
                case GoalType.StartBasket:
                    return (from i in _worldManager.GetAllEarnedDeliveries() where i.TimerIsCountingDown == true select i).ToList().Count;
                case GoalType.OpenBaskets:
                    // For any OpenBaskets ID other than t_openbasket1, progress is 1 only when
                    // there are no earned deliveries and 0 otherwise. t_openbasket1 breaks out of
                    // the switch and reaches the final return 0.
                    if(goalData.ID != "t_openbasket1"){
                        if((from i in _worldManager.GetAllEarnedDeliveries() select i).ToList().Count != 0){
                            return 0;
                        }else{
                            return 1;
                        }
                    }                    
                    break;
                case GoalType.Earn:
                    // Earn progress starts at the goal cat's TotalHeartsEarned, whatever the
                    // goal's CollectType.
                    return _worldManager.GetCatForItemID(goalData.CatID).TotalHeartsEarned;
            }
            return 0;
        }

        private GoalItemData CreateAssignGoal(GoalCreationItemData goalCreationData){
            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.Assign;
            // MaxTarget is exclusive in the int Random.Range, and the roll is then rounded. For
            // example, 23 becomes 25 and 8 stays 8.
            goalData.Amount = DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinTarget,goalCreationData.MaxTarget));
            
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));
            
            string loc = _localizationManager.GetString("GOAL_ASSIGN");
            goalData.Description = string.Format(loc, goalData.Amount.ToString("n0"));
            goalData.RewardType = rewardType;
            goalData.GoalIcon = IconSpriteType.Tokens;
            goalData.EventType = TrackedEvent.CustomerInteraction;

            return goalData;
        }

        private GoalItemData CreateAssignCatGoal(GoalCreationItemData goalCreationData){
            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.AssignCat;
            goalData.Amount = DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinTarget,goalCreationData.MaxTarget));
            
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));
            // Only cats with Level above 0 are eligible. The chosen cat's ItemID is stored and
            // then looked up again for its name.
            goalData.CatID = _worldManager.GetAllCats().Where(i => i.Level > 0).ToArray().RandomItem().ItemID;
            
            string loc = _localizationManager.GetString("GOAL_CAT_ASSIGN");
            // The cat data's Name is passed to GetString as a localization key. The format
            // receives the name first and the amount second.
            string catName = _localizationManager.GetString((_worldManager.GetCatForItemID(goalData.CatID).Data as CatItemData).Name);
            goalData.Description = string.Format(loc, catName, goalData.Amount.ToString("n0"));
            goalData.RewardType = rewardType;
            goalData.GoalIcon = IconSpriteType.Tokens;
            goalData.EventType = TrackedEvent.CustomerInteraction;
            return goalData;
        }

        private GoalItemData CreateAssignTraitGoal(GoalCreationItemData goalCreationData){
            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.AssignTrait;
            goalData.Amount = DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinTarget,goalCreationData.MaxTarget));
            
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));
            // The cat is picked from the same Level above 0 pool as the cat-specific assign goals,
            // and only its trait is kept for the goal.
            goalData.CatID = _worldManager.GetAllCats().Where(i => i.Level > 0).ToArray().RandomItem().ItemID;
            // Uses the chosen cat's first trait, so a cat with an empty Traits list cannot be used
            // here.
            goalData.Trait = (_worldManager.GetCatForItemID(goalData.CatID).Data as CatItemData).Traits[0];
            
            string loc = _localizationManager.GetString("GOAL_TRAIT_ASSIGN");
            // The key is CAT_TRAIT_ followed by the uppercased trait name, so a trait named Calm
            // looks up CAT_TRAIT_CALM.
            string catTrait = _localizationManager.GetString(string.Format("{0}{1}", "CAT_TRAIT_", goalData.Trait.ToString().ToUpperInvariant()));
            goalData.Description = string.Format(loc, catTrait, goalData.Amount.ToString("n0"));
            goalData.RewardType = rewardType;
            goalData.GoalIcon = IconSpriteType.Tokens;
            goalData.EventType = TrackedEvent.CustomerInteraction;
            return goalData;
        }

        private GoalItemData CreateMinigameGoal(GoalCreationItemData goalCreationData){
            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.Minigame;
            goalData.Amount = DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinTarget,goalCreationData.MaxTarget));
            
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));

            // The candidates are the MinigameType values 0, 1 and 2. Random.Range(0, 3) picks one
            // of the three, since the maximum is exclusive.
            int[] minigames = {0,1,2};
            goalData.Minigame = (MinigameType)minigames[Random.Range(0,minigames.Length)];

            string loc = _localizationManager.GetString("GOAL_MINIGAME");
            // The key is MINIGAME_NAME_ followed by the uppercased enum name, passed before the
            // amount in the format.
            string goalMinigameName = _localizationManager.GetString(string.Format("{0}{1}", "MINIGAME_NAME_", goalData.Minigame.ToString().ToUpperInvariant()));
            goalData.Description = string.Format(loc, goalMinigameName, goalData.Amount.ToString("n0"));
            goalData.RewardType = rewardType;
            goalData.GoalIcon = IconSpriteType.FurnitureIcon;
            goalData.EventType = TrackedEvent.Minigame;
            return goalData;
        }

        private GoalItemData CreateEarnGoal(GoalCreationItemData goalCreationData){
            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.Earn;
            goalData.Amount = DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinTarget,goalCreationData.MaxTarget));
            
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));
            goalData.CollectType = goalCreationData.CollectType;

            string loc = _localizationManager.GetString("GOAL_EARN");
            // The amount fills the first placeholder and the raw enum name of CollectType fills
            // the second, without localization.
            goalData.Description = string.Format(loc, goalData.Amount.ToString("n0"), goalData.CollectType.ToString());
            goalData.RewardType = rewardType;
            
            // The icon and tracked event follow the currency. Any other currency only logs,
            // leaving GoalIcon and EventType at their GoalItemData defaults.
            switch(goalCreationData.CollectType){
                case Currency.Hearts:
                    goalData.GoalIcon = IconSpriteType.Hearts;
                    goalData.EventType = TrackedEvent.EarnHeart;
                    break;
                case Currency.SC:
                    goalData.GoalIcon = IconSpriteType.SC;
                    goalData.EventType = TrackedEvent.EarnSC;
                    break;
                case Currency.Tokens:
                    goalData.GoalIcon = IconSpriteType.Tokens;
                    goalData.EventType = TrackedEvent.EarnFurnitureToken;
                    break;
                default:
                    UnityEngine.Debug.Log("CreateEarnGoal error: No tracked event type for Currency " + goalCreationData.CollectType);
                    break;
            }
            return goalData;
        }

        private GoalItemData CreateLevelUpCatGoal(GoalCreationItemData goalCreationData){
            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.LevelUpCats;
            // Level-up goals always target a single level-up of the one chosen cat, and no target
            // is rolled.
            goalData.Amount = 1;
            
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));
            goalData.CatID = _worldManager.GetAllCats().Where(i => i.Level > 0).ToArray().RandomItem().ItemID;
            
            string loc = _localizationManager.GetString("GOAL_CAT_LEVEL_UP");
            goalData.Description = string.Format(loc, _localizationManager.GetString((_worldManager.GetCatForItemID(goalData.CatID).Data as CatItemData).Name));
            goalData.RewardType = rewardType;
            goalData.GoalIcon = IconSpriteType.Tokens;
            goalData.EventType = TrackedEvent.CatLevelUp;
            return goalData;
        }

        private GoalItemData CreateCheckBioGoal(GoalCreationItemData goalCreationData){
            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.CheckBio;
            goalData.Amount = DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinTarget,goalCreationData.MaxTarget));
            
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));

            string loc = _localizationManager.GetString("GOAL_CHECK_BIO");
            goalData.Description = string.Format(loc, goalData.Amount.ToString("n0"));
            goalData.RewardType = rewardType;
            goalData.GoalIcon = IconSpriteType.NoteCard;
            goalData.EventType = TrackedEvent.BioOpened;
            return goalData;
        }

        private GoalItemData CreateOpenBasketsGoal(GoalCreationItemData goalCreationData){
            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.OpenBaskets;
            goalData.Amount = DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinTarget,goalCreationData.MaxTarget));
            
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));

            string loc = _localizationManager.GetString("GOAL_OPEN_BASKETS");
            goalData.Description = string.Format(loc, goalData.Amount.ToString("n0"));
            goalData.RewardType = rewardType;
            goalData.GoalIcon = IconSpriteType.DeliveryBasketUncommon;
            goalData.EventType = TrackedEvent.BasketOpened;
            return goalData;
        }

        private GoalItemData CreateEarnBasketsGoal(GoalCreationItemData goalCreationData){
            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.EarnBasket;
            goalData.Amount = DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinTarget,goalCreationData.MaxTarget));
            
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));

            string loc = _localizationManager.GetString("GOAL_EARN_BASKETS");
            goalData.Description = string.Format(loc, goalData.Amount.ToString("n0"));
            goalData.RewardType = rewardType;
            goalData.GoalIcon = IconSpriteType.DeliveryBasketUncommon;
            goalData.EventType = TrackedEvent.BasketEarned;
            return goalData;
        }

        private GoalItemData CreateStartBasketGoal(GoalCreationItemData goalCreationData){
            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.StartBasket;
            goalData.Amount = DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinTarget,goalCreationData.MaxTarget));
            
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));

            string loc = _localizationManager.GetString("GOAL_Start_BASKETS");
            goalData.Description = string.Format(loc, goalData.Amount.ToString("n0"));
            goalData.RewardType = rewardType;
            goalData.GoalIcon = IconSpriteType.DeliveryBasketUncommon;
            goalData.EventType = TrackedEvent.StartBasket;
            return goalData;
        }

        private GoalItemData CreateTapCollectableBasketGoal(GoalCreationItemData goalCreationData){
            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.TapCollectable;
            goalData.Amount = DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinTarget,goalCreationData.MaxTarget));
            
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));
            // CollectType is copied onto the goal, but the description only receives the amount.
            goalData.CollectType = goalCreationData.CollectType;

            string loc = _localizationManager.GetString("GOAL_TAP_COLLECTABLES");
            goalData.Description = string.Format(loc, goalData.Amount.ToString("n0"));
            goalData.RewardType = rewardType;
            goalData.GoalIcon = IconSpriteType.DeliveryBasketUncommon;
            goalData.EventType = TrackedEvent.TapCollectable;
            return goalData;
        }

        private GoalItemData CreatePhotoGoal(GoalCreationItemData goalCreationData){
            // The snapshot objective is chosen before the goal data is built. Its count, target
            // cat ID, objective type and interaction state are serialized into VarString.
            SnapshotGoalData snapshotData = _dataManager.SnapshotGoalDataDB.GetRandomItem();

            // In low graphics mode, a FullCafe objective is replaced by a fresh pick from indexes
            // 1 to Count - 2, because the int maximum is exclusive. Index 0 and the last entry are
            // skipped, and the replacement's type is not checked again.
            if(PlayerPrefs.GetInt("LowGraphicsMode") == 1 && snapshotData.SnapshotObjectiveType == SnapshotObjectiveType.FullCafe){
                IList<SnapshotGoalData> sadb = _dataManager.SnapshotGoalDataDB.Items;
                int random = UnityEngine.Random.Range(1, sadb.Count - 1);
                snapshotData = sadb[random];
            }

            // RequiredCountMin is inclusive and RequiredCountMax is exclusive.
            int count = UnityEngine.Random.Range(snapshotData.RequiredCountMin, snapshotData.RequiredCountMax);
            // "-" marks an objective with no specific cat, and the same value is tested below to
            // choose the description format.
            string generatedCatID = "-";
            if(snapshotData.GenerateSpecificTarget && snapshotData.SnapshotObjectiveType == SnapshotObjectiveType.Cat){
                // Any cat may be chosen here, without the Level above 0 filter used by the other
                // cat goals.
                generatedCatID = (_worldManager.GetAllCats().RandomItem().Data as CatItemData).ID;
            }

            SnapshotObjectiveInstance objectiveInstance = new SnapshotObjectiveInstance(count,
                                                                                        generatedCatID,
                                                                                        snapshotData.SnapshotObjectiveType,
                                                                                        snapshotData.SnapshotInteractionState);


            GoalItemData goalData = new GoalItemData();
            goalData.ID = goalCreationData.ID;
            goalData.Type = GoalType.Photo;
            goalData.Amount = DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinTarget,goalCreationData.MaxTarget));
            
            string rewardType = goalCreationData.RewardType + ":" +
                                      DoSmartRoundingOnInt(UnityEngine.Random.Range(goalCreationData.MinReward,goalCreationData.MaxReward));


            string localisationString = objectiveInstance.GetLocalisationKeyForObjective();
            string loc = _localizationManager.GetString(localisationString);

            // Cat objectives get a first format pass. It inserts the target cat's localized name
            // when a specific cat was generated, and RequiredCount otherwise. Other objective
            // types skip this pass.
            if(objectiveInstance.SnapshotContentInstance.SnapshotObjectiveType == SnapshotObjectiveType.Cat){
                if(objectiveInstance.SnapshotContentInstance.ItemID != "-" ){
                    // First throws if no cat's ItemID matches the objective's ItemID.
                    var castCatData = _worldManager.GetAllCats().Where(i => i.ItemID == objectiveInstance.SnapshotContentInstance.ItemID).First().Data as CatItemData;
                    loc = string.Format(loc, _localizationManager.GetString(castCatData.Name));
                }else{
                    loc = string.Format(loc, objectiveInstance.RequiredCount);
                }
            }

            string jsonData = JsonConvert.SerializeObject(objectiveInstance);
            goalData.VarString = jsonData;
            // A second format pass applies Amount to whatever text the first pass produced. For
            // non-cat objectives, this is the only pass.
            goalData.Description = string.Format(loc, goalData.Amount.ToString("n0"));
            goalData.RewardType = rewardType;
            goalData.GoalIcon = IconSpriteType.Cactus;
            goalData.EventType = TrackedEvent.TakeSnapshot;
            return goalData;
        }

        // Rounds a number to 5s/10s dependent on magnitude
        private int DoSmartRoundingOnInt(int n)
        {

            // Values up to 10 are returned unchanged, including zero and negatives.
            if (n <= 10)
            {
                return n;
            }
            else if (n <= 100)
            {
                // Values from 11 to 100 go to the nearest multiple of 5. For example, 47 becomes
                // 45, 48 becomes 50 and 98 becomes 100.
                return 5 * (int)System.Math.Round(n / 5d);
            }             
            else if (n < 1000)
            {
                // Values from 101 to 999 go to the nearest multiple of 10. Math.Round defaults to
                // rounding midpoints to even, so 125 becomes 120, 135 becomes 140 and 995 becomes
                // 1000.
                return 10 * (int)System.Math.Round(n / 10d);
            }

            // Values of 1000 and above are returned unrounded.
            return n;
        }
    }
}
