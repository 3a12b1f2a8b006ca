/*
 * Maps colour names from ColourEnum to colours set up in the Inspector. When the component wakes,
 * it copies its serialized hexColours entries into a static dictionary shared by all callers.
 * Static lookups read that dictionary and return black for anything unknown.
 */
using System.Collections.Generic;
using CatCafe.Enums;
using UnityEngine;

namespace CatCafe.Managers
{
    public class ColourReference : MonoBehaviour
    {
        [SerializeField]
        public ColourDefiner[] hexColours;

        /// <summary>
        /// Static, so entries from every instance that has woken share one table, and later entries
        /// overwrite earlier ones with the same key.
        /// </summary>
        private static Dictionary<ColourEnum, Color> Colours = new Dictionary<ColourEnum, Color>();

        private void Awake()
        {
            foreach (var col in hexColours)
            {
                AddColour(col.colour, col.colourName);
            }
        }

        private void AddColour(Color colour, ColourEnum colourToOverride)
        {
            // An entry that repeats a key replaces the stored colour instead of throwing, as
            // Dictionary.Add would.
            if (Colours.ContainsKey(colourToOverride))
            {
                Colours[colourToOverride] = colour;
                return;
            }
            Colours.Add(colourToOverride, colour);
        }

        public static Color GetColour(ColourEnum colour)
        {
            // Returns black when the key is missing, including before any instance has woken.
            return !Colours.ContainsKey(colour) ? Color.black : Colours[colour];
        }

        public static Color GetColourFromItemRarity(ItemRarity rarity)
        {
            switch(rarity)
            {
                case ItemRarity.Common: return GetColour(ColourEnum.CommonRarity);
                case ItemRarity.Uncommon: return GetColour(ColourEnum.UncommonRarity);
                case ItemRarity.Rare: return GetColour(ColourEnum.RareRarity);
                case ItemRarity.Epic: return GetColour(ColourEnum.EpicRarity);
                case ItemRarity.Legendary: return GetColour(ColourEnum.LegendaryRarity);
                default:
                    // A rarity with no mapping logs a warning and falls through to black.
                    Debug.LogWarningFormat("Was unable to find color for rarity: {0}", rarity.ToString());
                    break;
            }

            return Color.black;
        }
    }
}
