using System.Collections.Generic;
using System.Linq;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.Interfaces;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    /// <summary>
    /// The café grows by expansion areas: each area of ExpansionAreaData opens once the player
    /// reaches its LevelRequired, and its unlock state is saved in the world's expansion
    /// instances. The rectangles come from the scene's ExpansionDefinitions, matched by ID; an
    /// area the scene does not define is never counted.
    /// </summary>
    public class ExpansionManager : IGameStartable
    {
        public delegate void OnUpdateWorldAreaHandler(Rect worldArea);

        /// <summary>
        /// Raised with the new total area whenever an area unlocks.
        /// </summary>
        public event OnUpdateWorldAreaHandler OnUpdateWorldArea;

        /// <summary>
        /// World units the camera and the boundary keep past the edge of the unlocked area.
        /// </summary>
        public readonly float CameraMargin = 1f;

        private WorldManager _worldManager;
        private DataManager _dataManager;
        private InventoryManager _inventoryManager;
        private ExpansionDefinitions _expansionDefinitions;

        [Inject]
        private void Initialise(WorldManager worldManager, DataManager dataManager, InventoryManager inventoryManager,
            ExpansionDefinitions expansionDefinitions, StartableManager startableManager)
        {
            _worldManager = worldManager;
            _dataManager = dataManager;
            _inventoryManager = inventoryManager;
            _expansionDefinitions = expansionDefinitions;

            _inventoryManager.OnPlayerLevelUp += HandlePlayerLevelUp;
            startableManager.RegisterForStartup(this);
        }

        /// <summary>
        /// The smallest rectangle holding every unlocked area.
        /// </summary>
        public Rect TotalUnlockedArea
        {
            get
            {
                List<Rect> rects = GetUnlockedAreaRects();
                if (rects.Count == 0)
                {
                    return new Rect();
                }

                Vector2 min = rects[0].min;
                Vector2 max = rects[0].max;
                foreach (Rect rect in rects)
                {
                    min = Vector2.Min(min, rect.min);
                    max = Vector2.Max(max, rect.max);
                }
                return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            }
        }

        public void GameStarted()
        {
            // A save made before an area was added, or before its level was lowered, opens it
            // here.
            UnlockAreasForLevel(_inventoryManager.GetPlayerLevel());
        }

        public int GetNumberOfUnlockedExpansions()
        {
            return GetUnlockedAreaRects().Count;
        }

        /// <summary>
        /// The level that opens the next locked area, or -1 when every area is open.
        /// </summary>
        public int GetNextUnlockLevel()
        {
            List<ExpansionAreaInstance> locked = GetExpansionAreas().Where(i => !i.IsUnlocked).ToList();
            if (locked.Count == 0)
            {
                return -1;
            }
            return locked.Min(i => ((ExpansionAreaData)i.Data).LevelRequired);
        }

        public bool UnlockedAreaContains(Vector2 point)
        {
            return GetUnlockedAreaRects().Any(rect => rect.Contains(point));
        }

        private void HandlePlayerLevelUp(float newLevel)
        {
            UnlockAreasForLevel(newLevel);
        }

        private void UnlockAreasForLevel(float level)
        {
            bool unlockedAny = false;
            foreach (ExpansionAreaInstance area in GetExpansionAreas())
            {
                if (!area.IsUnlocked && ((ExpansionAreaData)area.Data).LevelRequired <= level)
                {
                    area.IsUnlocked = true;
                    unlockedAny = true;
                }
            }

            if (unlockedAny && OnUpdateWorldArea != null)
            {
                OnUpdateWorldArea(TotalUnlockedArea);
            }
        }

        /// <summary>
        /// One saved instance for every area that both the data and the scene know, created locked
        /// the first time it is asked for; loaded instances get their data attached here.
        /// </summary>
        private List<ExpansionAreaInstance> GetExpansionAreas()
        {
            ExpansionAreaInstanceProvider saved = _worldManager.WorldInstance.ExpansionAreaInstanceDB;
            List<ExpansionAreaInstance> areas = new List<ExpansionAreaInstance>();

            foreach (ExpansionAreaData data in _dataManager.ExpansionAreaDB.Items)
            {
                if (!_expansionDefinitions.DoesExpansionExistForID(data.ID))
                {
                    continue;
                }

                ExpansionAreaInstance area = saved.GetByItemID(data.ID);
                if (area == null)
                {
                    area = saved.AddInstance(new ExpansionAreaInstance { ItemID = data.ID, InstanceID = System.Guid.NewGuid().ToString() });
                }
                area.Data = data;
                areas.Add(area);
            }
            return areas;
        }

        private List<Rect> GetUnlockedAreaRects()
        {
            return GetExpansionAreas().Where(i => i.IsUnlocked)
                .Select(i => _expansionDefinitions.GetExpansionAreaRectForID(i.ItemID)).ToList();
        }
    }
}
