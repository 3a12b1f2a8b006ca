/*
 * Serializable furniture item built from FurnitureItemData. Before serialization, any piece that
 * is not placed has its position reset to the one recorded before dragging, so a drag in progress
 * is not what gets saved.
 */
using System;
using UnityEngine;
using CatCafe.Managers;
using CatCafe.Behaviours;
using CatCafe.Data;
using CatCafe.Animators;
using CatCafe.AI;
using CatCafe.Enums;

namespace CatCafe.Instances
{
    [System.Serializable]
    public class FurnitureInstance : ItemInstance
    {
        public bool IsPurchasePreview;
        public bool IsPlaced;
        public float preDraggingPositionX;
        public float preDraggingPositionY;
        public bool HasPreDragPosition;

        public FurnitureInstance() { }

        // Using constructed data
        public FurnitureInstance(Data.FurnitureItemData furnitureItemData) : base(furnitureItemData) { }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();

            // This changes the live PositionX/Y as well as the saved values.
            if(!IsPlaced)
            {
                PositionX = preDraggingPositionX;
                PositionY = preDraggingPositionY;
            }
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
        }
    }
}
