/*
 * Save header holding the format version and one-off migration flags.
 */
using System;

namespace CatCafe.Instances
{
    [Serializable]
    public class SaveInformationInstance
    {
        public const long SAVE_VERSION_SPEC = 29; 
        
        public bool DataValid = true;

        /// <summary>
        /// A fresh save records the current version spec, currently 29.
        /// </summary>
        public long SaveVersion = SAVE_VERSION_SPEC;
        public bool IsNewSave = true;

        public bool ShouldResetStateOnLoad;
        public bool ShouldGiveWallCustomisations;

        public bool SaveExistedBeforeBasketsCounted;
    }
}
