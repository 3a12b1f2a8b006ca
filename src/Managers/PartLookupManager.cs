/*
 * Read-only lookups over the customer-part and part-type tables held by the injected DataManager.
 * Each query scans the table's Items with LINQ and returns the first match, null, or a list of all
 * matches.
 */
using CatCafe.Behaviours;
using CatCafe.Enums;
using System.Collections.Generic;
using System.Linq;
using CatCafe.Data;
using DG.Tweening;
using UnityEngine;
using Zenject;
using System;
using CatCafe.Instances;
using CatCafe.UI;
using CatCafe;
using CatCafe.Managers;
using CatCafe.UI.Panel;
using CatCafe.UIControllers;
using UnityEngine.UI;
using CatCafe.Interfaces;
using Runaway;
using CatCafe.Managers.UnityTaskManager;

namespace CatCafe.Managers
{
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
            // Builds the key in the type_id form, e.g. type "hat" and id "3" look up "hat_3"; null
            // is returned when no row matches.
            string uniqueId = partType + "_" + idInType;
            return _dataManager.CustomerPartsDB.Items.Where(i=> i.UniqueId == uniqueId).FirstOrDefault();
        }

        public PartItemData GetPartDataForID(string id)
        {

            return _dataManager.CustomerPartsDB.Items.Where(i => i.ID == id).FirstOrDefault();
        }

        public List<PartItemData> GetAllPartsOfType(string partType)
        {
            // Returns a new list, which is empty when no part has that type.
            return _dataManager.CustomerPartsDB.Items.Where(i => i.Type == partType).ToList();
        }

        public PartTypeToMixesData GetResourcesForPartType(string partType)
        {
            // First row for the part type, or null when there is none.
            PartTypeToMixesData item =  _dataManager.PartTypeToMixesDB.Items.Where(i => i.PartType == partType).FirstOrDefault();
            if (item != null)
                return item;
            else
                return null;
        }
    }
}
