using CatCafe.Behaviours;
using CatCafe.Constants.IDs;
using CatCafe.Enums;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Data;
using DG.Tweening;
using Fyber;
using UnityEngine;
using UniRx.Triggers;
using Zenject;
using Purchasing.Bundles;
using System;
using CatCafe.Instances;
using CatCafe.UI.Types;
using CatCafe.Constants;
using CatCafe.Constants.master;
using CatCafe.Extensions;
using CatCafe.UI;
using CatCafe;
using CatCafe.Managers;
using CatCafe.Messages;
using CatCafe.Behaviours.UIBehaviours.Interactables;
using CatCafe.Observables;
using CatCafe.UI.Panel;
using CatCafe.UIControllers;
using CatCafe.Behaviours.CatStateActions;
using CatCafe.UI.View.MainMenu;
using UniRx;
using UnityEngine.UI;
using CatCafe.Interfaces;
using Runaway;
using CatCafe.Managers.UnityTaskManager;
using CatCafe.Utilities;

namespace CatCafe.Managers
{
    /// <summary>
    /// Read-only queries over the customer parts and part mixes tables.
    /// </summary>
    public class PartLookupManager
    {
        private DataManager _dataManager;

        [Inject]
        void Initialise(DataManager dataManager)
        {
            _dataManager = dataManager;
        }

        public PartItemData GetPartDataForTypeAndIdInType(string partType, string idInType)
        {
            // Lookup key is type and id joined by an underscore, for example type "ear" and id "3"
            // give "ear_3".
            string uniqueId = partType + "_" + idInType;
            // Returns null when no row matches, and the first row when keys repeat.
            return _dataManager.CustomerPartsDB.Items.Where(i=> i.UniqueId == uniqueId).FirstOrDefault();
        }

        public PartItemData GetPartDataForID(string id)
        {

            // Matches on ID rather than UniqueId; returns null when nothing matches.
            return _dataManager.CustomerPartsDB.Items.Where(i => i.ID == id).FirstOrDefault();
        }

        public List<PartItemData> GetAllPartsOfType(string partType)
        {
            // Returns an empty list, not null, for an unknown type.
            return _dataManager.CustomerPartsDB.Items.Where(i => i.Type == partType).ToList();
        }

        public PartTypeToMixesData GetResourcesForPartType(string partType)
        {
            // Returns null when the part type has no entry.
            PartTypeToMixesData item =  _dataManager.PartTypeToMixesDB.Items.Where(i => i.PartType == partType).FirstOrDefault();
            if (item != null)
                return item;
            else
                return null;
        }
    }
}
