/*
 * Saves and loads the world state either as a JSON file in the app's persistent data folder or
 * through a platform server, chosen by GlobalSettings.SaveLocally. A coroutine calls SaveGame
 * every SaveFrequency seconds, and the _saving, _saveQueued and _lastSaveStartTime fields keep
 * saves one at a time: a request made during a save is queued for one re-run, and a save running
 * longer than 15 seconds is given up. Data whose save version is below the newest constant is
 * migrated by UpgradeSaveData before it is written and after it is read from a file or the server.
 * Server replies go through HandleSaveUserResult and HandleGetUserDataResult, which either update
 * the account data and run the success callback or raise OnErrorDuringSave or OnErrorDuringLoad.
 * Initialize, called by injection, must run first, because it fills every dependency field.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Events;
using CatCafe.Injection;
using CatCafe.Instances;
using CatCafe.Managers;
using CI.HttpClient;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UPlatform;
using UnityEngine;
using Zenject;
using PlayerAccountManager = CatCafe.Managers.PlayerAccountManager;

public class PersistenceManager : IOfflineSubscribable
{
    public delegate void GameUserIDChanged();   // delegate

    /// <summary>
    /// Save format versions in ascending order. UpgradeSaveData runs each migration step whose
    /// constant is above the stored version, and BASKET_STATS_SAVE_VERSION is the newest, so it is
    /// both the target version and the threshold every caller checks.
    /// </summary>
    private const long RELEASE_SAVE_VERSION = 21;
    private const long XP_CHANGES_SAVE_VERSION = 22;
    private const long WALL_CUSTOMISATION_SAVE_VERSION = 23;
    private const long DELIVERY_SAVE_VERSION = 25;
    private const long SHOP_REFACTOR_SAVE_VERSION = 26;
    private const long DATA_VALID_MYSTERY_WHIRLPOOL = 27;
    private const long SHELF_GAME_VISITED_RESET = 28;
    private const long BASKET_STATS_SAVE_VERSION = 29;

    private WorldManager _worldManager;
    private PlayerAccountManager _playerAccountManager;
    private PlatformServer<WorldInstance, CatCafePublicData> _platformServer;
    private GlobalSettings _globalSettings;
    private PlatformSettingsManager _platformSettingsManager;

    /// <summary>
    /// Handle to the running save coroutine, or null once stopped.
    /// </summary>
    private UnityTaskManager.Task _saveLoop;
    /// <summary>
    /// Set from the start of a save until its completion callback runs, and cleared early by the
    /// timeout, by StopSaveLoop or when data is invalid.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// A single pending request: any number of SaveGame calls during one save collapse into one
    /// re-run.
    /// </summary>
    private bool _saveQueued;
    private const string SAVE_FILE_NAME = "WorldInstance.json";

    private uint _currentSaveSequenceNumber;

    /// <summary>
    /// Measured with realtimeSinceStartup, so the timeout is unaffected by Time.timeScale or paused
    /// frames.
    /// </summary>
    private float _lastSaveStartTime;
    private const float SAVE_TIMEOUT_TIME = 15f;

    public event EventHandler<PersistenceErrorEventArgs> OnErrorDuringLoad;
    public event EventHandler<PersistenceErrorEventArgs> OnErrorDuringSave;

    /// <summary>
    /// Passes through to the world instance. While this is false, SaveGame(Action) writes nothing,
    /// locally or remotely.
    /// </summary>
    public bool DataValid
    {
        get { return _worldManager.WorldInstance.DataValid; }
        set { _worldManager.WorldInstance.DataValid = value; }
    }

    private string SavePath
    {
        get { return System.IO.Path.Combine(Application.persistentDataPath, SAVE_FILE_NAME); }
    }

    public event GameUserIDChanged OnGameUserIDChanged;

    /// <summary>
    /// Registers this manager with the platform server as an IOfflineSubscribable, the interface
    /// GoOnline and GoOffline belong to.
    /// </summary>
    [Inject]
    private void Initialize(WorldManager worldManager, PlayerAccountManager playerAccountManager, PlatformServer<WorldInstance, CatCafePublicData> platformServer, GlobalSettings globalSettings,
        PlatformSettingsManager platformSettingsManager)
    {
        _worldManager = worldManager;
        _playerAccountManager = playerAccountManager;
        _platformServer = platformServer;
        _globalSettings = globalSettings;
        _platformSettingsManager = platformSettingsManager;

        _platformServer.Subscribe(this);
    }
    
    public void StartSaveLoop()
    {
        // Stopping first means at most one loop is ever running, even if this is called twice.
        StopSaveLoop();
        _saveLoop = new UnityTaskManager.Task(SaveLoopCoroutine(), true);
    }

    /// <summary>
    /// The flags are cleared too, so a save still in flight when the loop stops cannot block the
    /// next SaveGame call.
    /// </summary>
    public void StopSaveLoop()
    {
        if (_saveLoop != null && _saveLoop.Running)
        {
            _saveLoop.Stop();
        }

        _saveLoop = null;
        _saving = false;
        _saveQueued = false;
    }

    private IEnumerator SaveLoopCoroutine()
    {
        // The wait object is built once, so SaveFrequency is read only here, and the first save
        // comes one full interval after the loop starts rather than at once.
        WaitForSeconds waiter = new WaitForSeconds(_globalSettings.SaveFrequency);
        while (true)
        {
            yield return waiter;
            SaveGame();
        }
    }

    /// <summary>
    /// Example: a save starts at t=100; a call at t=110 is queued, and a call at t=120 finds 20 s
    /// &gt; 15 s, clears both flags and recurses, which now takes the normal path and starts a
    /// fresh save.
    /// </summary>
    public void SaveGame()
    {
        if (_saving)
        {
            var currentTime = Time.realtimeSinceStartup;
            if (currentTime - _lastSaveStartTime > SAVE_TIMEOUT_TIME)
            {
                Debug.LogFormat($"Save timed out. Attemping to save again. Last save request: {_lastSaveStartTime}, now: {currentTime}");
                _saveQueued = false;
                _saving = false;
                SaveGame();
                return;
            }

            Debug.LogFormat($"Save already in progress, Queueing. Last save request: {_lastSaveStartTime}, now: {currentTime}");
            _saveQueued = true;
            return;
        }

        _saving = true;
        _lastSaveStartTime = Time.realtimeSinceStartup;

        // The callback runs at once for local saves. For remote saves it runs only when
        // HandleSaveUserResult reports success, or when an OnErrorDuringSave handler runs the
        // callback passed in its event args; otherwise _saving stays set until a later call passes
        // the timeout.
        SaveGame(() =>
        {
            _saving = false;
            Debug.LogFormat("Saved Data at: {0}, Online: {1}", DateTime.Now.ToString(), _platformServer.IsOnline());
            if (_saveQueued)
            {
                Debug.LogFormat($"Previous Save Queued. Re-triggering save");
                _saveQueued = false;
                SaveGame();
            }
        });
    }

    /// <summary>
    /// Sends only the account's game record, with an empty data string, through the same result
    /// handling as a full save. An invalid player id is logged and rethrown to the caller.
    /// </summary>
    public void SaveUserGame(Action onUserDataSaveSuccessful)
    {
        try
        {
            _platformServer.SaveUser(null, _playerAccountManager.UserGameData, "", true, data =>
            {
                HandleSaveUserResult(data, onUserDataSaveSuccessful);
            });
        }
        catch (PlayerIDInvalidException ex)
        {
            Debug.Log("PersistenceManager: SaveUserGame Attempted to save userGame with id 0");
            throw;
        }
    }

    public void SaveGame(Action onUserDataSaveSuccessful)
    {
        // The flags are cleared as well as skipping the save, so the periodic loop keeps calling
        // without queueing behind a save that never started.
        if (!DataValid)
        {
            Debug.LogWarning("Data invalid, save disabled!");
            _saving = false;
            _saveQueued = false;
            return;
        }

        if (_globalSettings.SaveLocally)
        {
            // SaveLocalGame's result is not checked, so the callback runs after the attempt
            // whether or not the file was written.
            SaveLocalGame();

            if (onUserDataSaveSuccessful != null)
            {
                onUserDataSaveSuccessful();
            }
        }
        else
        {
            SaveRemoteGame(onUserDataSaveSuccessful);
        }
    }

    private void SaveRemoteGame(Action onUserDataSaveSuccessful)
    {
        try
        {
            // Migration happens before serialising, so the server always receives the newest
            // format.
            if (_worldManager.WorldInstance.SaveVersion < BASKET_STATS_SAVE_VERSION)
            {
                Debug.LogWarningFormat("Saved data version ({0}) less than required version ({1}), migrating save to new version",
                    _worldManager.WorldInstance.SaveVersion, BASKET_STATS_SAVE_VERSION);
                UpgradeSaveData();
            }
            
            //save to PlatformServer
            UserGame<CatCafePublicData> userGameData = _playerAccountManager.AccountInformation.GameUserData;
            // The public block is rebuilt on each save and carries only the player's level.
            userGameData.@public = new CatCafePublicData();
            userGameData.@public.level = _worldManager.GetInventory().Level;

            _platformServer.SaveUser(null, userGameData, _worldManager.WorldInstance.ToJson(), true, data =>
            {
                HandleSaveUserResult(data, onUserDataSaveSuccessful);
            });

        }
        catch (PlayerIDInvalidException ex)
        {
            // This may cause the exception but should be null anyway
            if (_playerAccountManager.AccountInformation.GameUserData.id == 0)
            {
                Debug.Log("PersistenceManager: SaveRemoteGame Attempted to save userGame with id 0");
            }

            // Logged and rethrown, so callers of SaveGame see the exception.
            throw;
        }
    }

    private bool SaveLocalGame()
    {
        // The migration sits outside the try block, so an exception thrown while migrating reaches
        // the caller, while a failed write is only logged and returns false.
        if (_worldManager.WorldInstance.SaveVersion < BASKET_STATS_SAVE_VERSION)
        {
            Debug.LogWarningFormat("Save data version ({0}) less than required version ({1}), migrating save to new version",
                _worldManager.WorldInstance.SaveVersion, BASKET_STATS_SAVE_VERSION);
            UpgradeSaveData();
        }

        try
        {
            var jsonString = _worldManager.WorldInstance.ToJson();
            // WriteAllText replaces the whole file on each save.
            System.IO.File.WriteAllText(SavePath, jsonString);
            Debug.LogFormat("Saved state to {0}", SavePath);
            return true;
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            return false;
        }
    }

    public void LoadGame(Action onUserDataLoadSuccessful = null)
    {
        if (_globalSettings.SaveLocally)
        {
            // The local load runs synchronously and the callback follows even if loading failed;
            // callers must check DataValid.
            LoadOrCreateLocalGame();

            if (onUserDataLoadSuccessful != null)
            {
                onUserDataLoadSuccessful();
            }
        }
        else
        {
            LoadRemoteGame(onUserDataLoadSuccessful);
        }
    }

    private void LoadRemoteGame(Action onUserDataLoadSuccessful)
    {
        // Asynchronous: the callback runs later, from HandleGetUserDataResult, and only if the
        // reply is free of errors.
        _platformServer.GetUser(userData =>
        {
            HandleGetUserDataResult(userData, onUserDataLoadSuccessful);
        });
    }

    private bool LoadOrCreateLocalGame()
    {
        try
        {
            //if save file doesn't exist
            if (!System.IO.File.Exists(SavePath))
            {
                Debug.LogFormat("{0} data file doesn't exist: {1}. Creating empty world data.", SAVE_FILE_NAME, SavePath);
                // This branch doesn't set DataValid, so the value returned is whatever the fresh
                // state holds.
                _worldManager.InitialiseState();
            }
            else
            {
                var jsonString = System.IO.File.ReadAllText(SavePath);
                _worldManager.WorldInstance.FromJson(jsonString);
                // Set before migrating, so a flag cleared by an earlier failed load no longer
                // blocks saving once the file has parsed.
                DataValid = true;

                if (_worldManager.WorldInstance.SaveVersion < BASKET_STATS_SAVE_VERSION)
                {
                    Debug.LogWarningFormat("Loaded data version ({0}) less than required version ({1}), migrating save to new version", _worldManager.WorldInstance.SaveVersion, BASKET_STATS_SAVE_VERSION);
                    UpgradeSaveData();
                }

                // The reset check runs after migration here, whereas the remote load checks it
                // before migrating.
                if (_worldManager.WorldInstance.ShouldResetStateOnLoad)
                {
                    Debug.Log("Save file is marked for reset. Creating empty world data.");
                    _worldManager.InitialiseState();
                }

            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            // Any read, parse or migration error disables saving, so the unreadable file stays on
            // disk instead of being overwritten.
            DataValid = false;
        }
        return DataValid;

    }

    /// <summary>
    /// Steps run in ascending version order, and each one can apply to the same save. Example: a
    /// save at version 22 skips the first two steps, runs the wall, delivery, shop, data-valid,
    /// shelf and basket steps, then ends at 29. Each check rereads SaveVersion, so whether later
    /// steps still run after InitialiseState depends on the version the fresh state carries.
    /// </summary>
    private void UpgradeSaveData()
    {
        var didUpdate = false;

        if (_worldManager.WorldInstance.SaveVersion < RELEASE_SAVE_VERSION)
        {
            _worldManager.InitialiseState();
            _worldManager.WorldInstance.IsNewSave = true;
            didUpdate = true;
        }

        if (_worldManager.WorldInstance.SaveVersion < XP_CHANGES_SAVE_VERSION)
        {
            // Runs once per save because the version is raised at the end; a second run would
            // multiply by 16 in total.
            _worldManager.GetInventory().XP *= 4;
            didUpdate = true;
        }

        if (_worldManager.WorldInstance.SaveVersion < WALL_CUSTOMISATION_SAVE_VERSION)
        {
            _worldManager.WorldInstance.ShouldGiveWallCustomisations = true;
            didUpdate = true;
        }

        if (_worldManager.WorldInstance.SaveVersion < DELIVERY_SAVE_VERSION)
        {
            //Migrate previous version of delivery instance collections
            //This code will likely remain unused, since the mail rework put free deliveries in the first slot, while previously that format (currentFriendsMail) was after all earned deliveries had been processed.

            //Fix rest of delivery instances
            foreach (var deliveryInstance in _worldManager.WorldInstance.DeliveryInstanceDB.Items)
            {
                deliveryInstance.IsOpenable = deliveryInstance.IsReadyToOpen;
                // Converts the old 1-based slot number to the new 0-based index, so slot 1 becomes
                // index 0.
                deliveryInstance.SlotIndex = deliveryInstance.DeliverySlot - 1;
                deliveryInstance.TimerIsCountingDown = deliveryInstance.IsOpening;
            }

            //Put earned deliveries in earned list
            var earnedDeliveryInstances = _worldManager.WorldInstance.DeliveryInstanceDB.Items.Where(i => !i.IsFreeDelivery).ToList();

            //Put free deliveries in friends list
            var freeDeliveryInstances = _worldManager.WorldInstance.DeliveryInstanceDB.Items.Where(i => i.IsFreeDelivery).ToList();

            _worldManager.WorldInstance.DeliveryInstanceDB = null;

            //Place instances in new lists
            var earnedDeliveryTracker = _worldManager.WorldInstance.EarnedDeliveryTrackerInstance;
            var currentFriendsMail = _worldManager.WorldInstance.FreeDeliveryTrackerInstance;
            earnedDeliveryTracker.EarnedDeliveries.Items = earnedDeliveryInstances;
            currentFriendsMail.CurrentDeliveries.Items = freeDeliveryInstances;

            //Set Last delivery arrived time for free deliveries
            if (freeDeliveryInstances.Any())
            {
                // The free tracker takes the latest open start time among the free deliveries. The
                // Any check is needed because Max throws on an empty sequence.
                currentFriendsMail.LastDeliveryArrivedTime = freeDeliveryInstances.Max(i => i.DeliveryOpenStartTime);
            }

            //Move delivery state from InventoryInstance to the new EarnedDeliveryTrackerInstance
            var inventoryInstance = _worldManager.GetInventory();
            earnedDeliveryTracker.firstTimeDeliverySetup = inventoryInstance.firstTimeDeliverySetup;
            earnedDeliveryTracker.NumDeliveries = inventoryInstance.NumDeliveries;
            earnedDeliveryTracker.DeliveryVersionNumber = inventoryInstance.DeliveryVersionNumber;

            //Move burnt and normal ids to list of PooledEarnedDeliveryInstance
            var newBurnt = new List<PooledEarnedDeliveryInstance>();
            // Duplicate ids collapse into one pool entry with a count; for example ids 5, 5, 7
            // become (5, 2) and (7, 1).
            foreach (var burntInDeliveryID in inventoryInstance.BurntInDeliveryIDs)
            {
                var existingPool = newBurnt.FirstOrDefault(i => i.DeliveryID == burntInDeliveryID);
                if (existingPool != null)
                {
                    existingPool.PoolQuantity++;
                }
                else
                {
                    newBurnt.Add(new PooledEarnedDeliveryInstance(burntInDeliveryID, 1));
                }
            }
            earnedDeliveryTracker.BurntInDeliveryPool = newBurnt;

            //Move normal delivery IDs to list of PooledEarnedDeliveryInstance
            inventoryInstance.BurntInDeliveryIDs = null;

            var newNormalDeliveries = new List<PooledEarnedDeliveryInstance>();
            foreach (var earnedDeliveryID in inventoryInstance.NormalDeliveryIDs)
            {
                var existingPool = newNormalDeliveries.FirstOrDefault(i => i.DeliveryID == earnedDeliveryID);
                if (existingPool != null)
                {
                    existingPool.PoolQuantity++;
                }
                else
                {
                    newNormalDeliveries.Add(new PooledEarnedDeliveryInstance(earnedDeliveryID, 1));
                }
            }
            earnedDeliveryTracker.EarnedDeliveryPool = newNormalDeliveries;

            // The old id lists are cleared only after their contents have been copied into the
            // tracker pools.
            inventoryInstance.NormalDeliveryIDs = null;

            didUpdate = true;
        }

        if (_worldManager.WorldInstance.SaveVersion < SHOP_REFACTOR_SAVE_VERSION)
        {
            //Remove all shop items so they don't confuse the refactor
            _worldManager.RemoveAllShopItems();
            _worldManager.RemoveAllTimedShopPacks();
            didUpdate = true;
        }

        if (_worldManager.WorldInstance.SaveVersion < DATA_VALID_MYSTERY_WHIRLPOOL)
        {
            DataValid = true;
            didUpdate = true;
        }

        if (_worldManager.WorldInstance.SaveVersion < SHELF_GAME_VISITED_RESET)
        {
            var inventory = _worldManager.GetInventory();
            // These three shelf types count as not visited again after migration.
            inventory.VisitedShelfItems.Remove(ShelfItemType.Flutter);
            inventory.VisitedShelfItems.Remove(ShelfItemType.Splash);
            inventory.VisitedShelfItems.Remove(ShelfItemType.Starlight);
            didUpdate = true;
        }

        if (_worldManager.WorldInstance.SaveVersion < BASKET_STATS_SAVE_VERSION) 
        {
            _worldManager.WorldInstance.SaveExistedBeforeBasketsCounted = true;
            didUpdate = true;
        }

        //set it to the latest version once it's been fully migrated
        if (didUpdate)
        {
            _worldManager.WorldInstance.SaveVersion = BASKET_STATS_SAVE_VERSION;
        }
    }

    private void HandleSaveUserResult(UserData<WorldInstance, CatCafePublicData> userData, Action onUserDataSaveSuccessful)
    {
        // Besides errors, maintenance and reset flags, a reply fails when the server version
        // differs from the known one; that check only applies when the reply's version is positive
        // and a local value exists. For example, reply 5 against local 4 fails, while reply 0
        // skips the check.
        if (userData.HasErrors(true) || userData.user.maintenance || userData.userGame.maintenance || userData.userGame.reset ||
        (userData.serverVersion > 0 && _platformSettingsManager.ServerVersionHasValue && userData.serverVersion != _platformSettingsManager.ServerVersion))
        {
            // Error 40 is added when the reply body cannot be deserialised. A save the server
            // answered is treated as successful then, and the account data is not updated from the
            // reply; a request that got no answer is a failed save.
            if (userData.errors.Contains(40) && userData.IsSuccessStatusCode)
            {
                Debug.LogWarning("Error deserialising returned JSON encountered");

                if (onUserDataSaveSuccessful != null)
                {
                    onUserDataSaveSuccessful();
                }
            }
            else
            {
                Debug.LogFormat("HandleSaveUserResult - Error on save : {0} errors", userData.HasErrors() ? userData.errors.Count : 0);

                if (OnErrorDuringSave != null)
                {
                    // The handler receives the success callback, so it can retry or finish the
                    // save flow itself.
                    OnErrorDuringSave(this, new PersistenceErrorEventArgs(userData, onUserDataSaveSuccessful));
                }

                return;
            }
        }
        else
        {
            // Player account is not required to save the game if we are running
            // with local saving
            if (_playerAccountManager.AccountInformation != null)
            {
                // Storing the returned record means the next remote save sends what the server
                // last returned.
                _playerAccountManager.AccountInformation.GameUserData = userData.userGame;
            }

            if (onUserDataSaveSuccessful != null)
            {
                onUserDataSaveSuccessful();
            }
        }
    }

    private void HandleGetUserDataResult(UserData<WorldInstance, CatCafePublicData> userData, Action onUserDataLoadSuccessful)
    {
        // Unlike the save handler, a game record id of 0 counts as a failure here, and the server
        // version is not compared.
        if (userData.HasErrors(true) || userData.user.maintenance || userData.userGame.maintenance || userData.userGame.id == 0 || userData.userGame.reset)
        {
            if (OnErrorDuringLoad != null)
            {
                OnErrorDuringLoad(this, new PersistenceErrorEventArgs(userData, onUserDataLoadSuccessful));
            }

            return;
        }
        _worldManager.WorldInstance.FromJson(userData.userGameBucketsJson);
        //update latest ID after loading save
        _playerAccountManager.AccountInformation.GameUserData = userData.userGame;
        OnGameUserIDChanged?.Invoke();
        // Reset is checked before migration here, so a reset world is then migrated if its version
        // is old. DataValid is not changed on this path.
        if (_worldManager.WorldInstance.ShouldResetStateOnLoad)
        {
            Debug.Log("Save file is marked for reset. Creating empty world data.");
            _worldManager.InitialiseState();
        }

        if (_worldManager.WorldInstance.SaveVersion < BASKET_STATS_SAVE_VERSION)
        {
            Debug.LogWarningFormat("Loaded data version ({0}) less than required version ({1}), migrating save to new version",
                _worldManager.WorldInstance.SaveVersion, BASKET_STATS_SAVE_VERSION);
            UpgradeSaveData();
        }

        if (onUserDataLoadSuccessful != null)
        {
            onUserDataLoadSuccessful();
        }
    }

    /// <summary>
    /// The save goes through the normal queued SaveGame path, and only when the account has a game
    /// record to save against.
    /// </summary>
    public void GoOnline()
    {
        Debug.Log("Going online!");

        if (_playerAccountManager.AccountInformation.GameUserData != null)
        {
            SaveGame();
        }
    }

    /// <summary>
    /// Only logs; the save loop keeps running and later saves follow the SaveLocally setting as
    /// before.
    /// </summary>
    public void GoOffline()
    {
        Debug.Log("Going offline!");
    }
}
