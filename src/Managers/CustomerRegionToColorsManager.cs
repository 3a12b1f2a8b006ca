/*
 * Gives a colour weight for a customer part. It looks up the region's weight row in the hair, eye
 * or skin provider, chosen by the part's Type string.
 */
using UnityEngine;
using CatCafe.Data;
using CatCafe.Enums;
using System.Linq;

namespace CatCafe.Managers
{
    public class CustomerRegionToColorsManager
    {
        public DataProvider<RegionToEyeColorWeightsData> EyeColorWeightsDB = new DataProvider<RegionToEyeColorWeightsData>();
        public DataProvider<RegionToHairColorWeightsData> HairColorWeightsDB = new DataProvider<RegionToHairColorWeightsData>();
        public DataProvider<RegionToSkinColorWeightsData> SkinColorWeightsDB = new DataProvider<RegionToSkinColorWeightsData>();

        public void SetupManager()
        {
        }

        public int GetWeightForRegionAndPart(Region customerRegion, PartItemData part)
        {
            var returnValue = 0;
            // Type must match one of these strings exactly; any other type skips the lookups and
            // falls through to the default weight.
            switch (part.Type)
            {
                case "Hairstyles":
                    // First throws if the provider has no row for this region.
                    returnValue = HairColorWeightsDB.Items.Where(i => i.Region == customerRegion).First().GetValue(part.PartColor);
                    break;
                case "Eyes":
                    returnValue = EyeColorWeightsDB.Items.Where(i => i.Region == customerRegion).First().GetValue(part.PartColor);
                    break;
                case "Skins":
                    returnValue = SkinColorWeightsDB.Items.Where(i => i.Region == customerRegion).First().GetValue(part.PartColor);
                    break;
            }

            // Example: a zero weight and an unmatched type both come back as 1, so this method
            // never returns 0.
            if (returnValue == 0)
            {
                returnValue = 1;
            }

            return returnValue;
        }

        
    }
}
