/*
 * Serializable storage entry for one furniture item with a Quantity count, built from
 * FurnitureItemData through the base ItemInstance constructor.
 */
using System;
using UnityEngine;
using CatCafe.Data;
using CatCafe.Enums;

namespace CatCafe.Instances
{
    [System.Serializable]
    public class FurnitureStorageInstance : ItemInstance
    {
        public int Quantity;

        public FurnitureStorageInstance() { }

        // Using constructed data
        public FurnitureStorageInstance(FurnitureItemData furnitureItemData) : base(furnitureItemData) { }
    }
}
