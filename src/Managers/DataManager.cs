/*
 * Loads the game's JSON data tables into typed DataProvider collections. For each table it reads
 * either an encrypted downloaded file from persistent storage or a built-in Resources text asset.
 * Injection calls Initialise, which stores the dependencies and fills the localized string tables
 * from Resources at once. LoadDataBlobs then fills every table, builds the customer-name paths and
 * loads the names for the current language. When DownloadDLC is on, ManifestContains reads
 * DLCManifestItems, so LoadDLCManifest has to run before LoadDataBlobs and
 * LoadDLCStringsIfExistsInManifest.
 */
using CatCafe.Data;
using CatCafe.Injection;
using CatCafe.Minigames;
using Newtonsoft.Json;
using Runaway.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Zenject;

namespace CatCafe.Managers
{
    public class DataManager
    {
        /// <summary>
        /// Maps a blob name to its path under Resources/Data; any blob name not listed here is used
        /// as the path unchanged. The dictionary is static, so the customer-name entries that
        /// BuildCustomerNamePaths adds are shared by every instance and stay for the whole run.
        /// </summary>
        private static Dictionary<string, string> DATA_RESOURCES_PATH = new Dictionary<string, string>
        {
            { "PartsData", "CustomerData/PartsData" },
            { "Occupations", "CustomerData/Occupations" },
            { "PartTypesToMixes", "CustomerData/PartTypesToMixes" },
            { "RegionToEyeColorWeights", "CustomerData/RegionData/RegionToEyeColorWeights" },
            { "RegionToHairColorWeights", "CustomerData/RegionData/RegionToHairColorWeights" },
            { "RegionToSkinColorWeights", "CustomerData/RegionData/RegionToSkinColorWeights" }
        };

        /// <summary>
        /// Set by Initialise; LoadCustomerNameData fills this manager's name tables.
        /// </summary>
        public CustomerNameManager CustomerNameManager { get; private set; } = null;
        /// <summary>
        /// Set by Initialise; LoadDataBlobs fills its eye, hair and skin colour weight tables.
        /// </summary>
        public CustomerRegionToColorsManager RegionToColorsManager { get; private set; } = null;

        /// <summary>
        /// Lists the downloaded files. ManifestContains compares each item's file field with a blob
        /// name to choose between disk and Resources.
        /// </summary>
        public DataProvider<ManifestItemData> DLCManifestItems = new DataProvider<ManifestItemData>();

        public DataProvider<CatItemData> CatsDB = new DataProvider<CatItemData>();
        public DataProvider<FurnitureItemData> FurnitureDB = new DataProvider<FurnitureItemData>();
        public DataProvider<ShopPackData> ShopPackDB = new DataProvider<ShopPackData>();
        public DataProvider<ShopSectionData> ShopSectionDB = new DataProvider<ShopSectionData>();
        public DataProvider<DeliveryItemData> DeliveryItemsDB = new DataProvider<DeliveryItemData>();
        public DataProvider<GoalItemData> GoalItemsDB = new DataProvider<GoalItemData>();
        public DataProvider<GoalHelpData> GoalHelpItemsDB = new DataProvider<GoalHelpData>();
		public DataProvider<GoalCreationItemData> GoalCreationItemsDB = new DataProvider<GoalCreationItemData>();
		public DataProvider<PartItemData> CustomerPartsDB = new DataProvider<PartItemData>();
        public DataProvider<PartTypeToMixesData> PartTypeToMixesDB = new DataProvider<PartTypeToMixesData>();

        public DataProvider<OccupationData> CustomerOccupationDB = new DataProvider<OccupationData>();

        public DataProvider<PlayerLevelData> PlayerLevelDB = new DataProvider<PlayerLevelData>();
        public DataProvider<CatUpgradeData> CatUpgradeDB = new DataProvider<CatUpgradeData>();
        public DataProvider<CatSessionData> CatSessionDB = new DataProvider<CatSessionData>();
        public DataProvider<ExpansionAreaData> ExpansionAreaDB = new DataProvider<ExpansionAreaData>();

        public DataProvider<MiscConfigData> MiscConfigDB = new DataProvider<MiscConfigData>();
        /// <summary>
        /// Set by LoadDataBlobs to the first entry of MiscConfigDB and stays null until then.
        /// </summary>
        public MiscConfigData MiscConfigData { get; private set; } = null;
        public DataProvider<CatUpgradeItemData> CatUpgradeItemDB = new DataProvider<CatUpgradeItemData>();
        public DataProvider<TrackedEventData> TrackedEventDB = new DataProvider<TrackedEventData>();
        public DataProvider<VIPCustomerData> VIPCustomerDB = new DataProvider<VIPCustomerData>();
        public DataProvider<PersonalityAnimationsData> PersonalityAnimationsDB = new DataProvider<PersonalityAnimationsData>();
        public DataProvider<PlayerLevelUpRewardsData> PlayerLevelUpRewardsDB = new DataProvider<PlayerLevelUpRewardsData>();
        public DataProvider<NewGameFurnitureData> NewGameFurnitureDB = new DataProvider<NewGameFurnitureData>();
        public DataProvider<MinigameSettings> MinigameSettingsDB = new DataProvider<MinigameSettings>();
        public DataProvider<IGEventData> InGameEventDB = new DataProvider<IGEventData>();
        public DataProvider<ShelfItemData> ShelfItemDataDB = new DataProvider<ShelfItemData>();
        public DataProvider<UniqueCustomerData> UniqueCustomerDB = new DataProvider<UniqueCustomerData>();
        /// <summary>
        /// Uses the same record type as CustomerOccupationDB but is loaded from the
        /// "UniqueOccupations" blob.
        /// </summary>
        public DataProvider<OccupationData> UniqueCustomerOccupationDB = new DataProvider<OccupationData>();
        public DataProvider<CompartmentMGData> CompartmentMinigameDataDB = new DataProvider<CompartmentMGData>();
        public DataProvider<NewsData> NewsDB = new DataProvider<NewsData>();
        public DataProvider<SnapshotGoalData> SnapshotGoalDataDB = new DataProvider<SnapshotGoalData>();

        /// <summary>
        /// Zenject fills injected fields before it calls [Inject] methods, so this field is already
        /// set when Initialise reads the language.
        /// </summary>
        [Inject]
        private LocalizationManager _localizationManager;
        private EncryptionManager _encryptionManager;
        private GlobalSettings _globalSettings;

        /// <summary>
        /// Current-language table and English fallback. Each is replaced as a whole dictionary,
        /// never merged key by key.
        /// </summary>
        public Dictionary<string, string> LocalisedStrings { get; private set; } = null;
        public Dictionary<string, string> LocalisedStringsFallback { get; private set; } = null;

        [Inject]
        private void Initialise(CustomerNameManager customerNameManager, CustomerRegionToColorsManager regionToColorManager, EncryptionManager encryptionManager, GlobalSettings globalSettings)
        {
            CustomerNameManager = customerNameManager;
            RegionToColorsManager = regionToColorManager;
            _encryptionManager = encryptionManager;
            _globalSettings = globalSettings;

            // Only the string tables load here. Every other table waits for LoadDataBlobs.
            LoadEarlyDataBlobs();
        }

        ///<summary>
        ///This is NOT Called in "Load Data Blobs" due to the fact that we want to load the DLC manifest
        ///before everything else so that we know to load in the extensions strints and dlc items.
        ///If the DLCManifestItems is null this is simple due to the fact we have not reached that state yet
        ///so we return the invalid way to know if the manifest is loaded,
        ///else it is all OK.
        ///</summary>
        public bool LoadDLCManifest()
        {
            // Reads "_manifest" straight from disk, because LoadDataBlob would call
            // ManifestContains and need the manifest it is loading. A missing file, a failed
            // decryption or a failed parse all hand null to SetItems.
            DLCManifestItems.SetItems(LoadDataBlobFromFile<ManifestItemData>("_manifest"));

            // The result tells whether SetItems left a list in place, which is the only success
            // check the caller gets.
            return DLCManifestItems.Items != null;
        }

        ///<summary>
        ///This creates data required for the loading UI before the real language set can be read from data
        ///<summary>
        public void LoadEarlyDataBlobs()
        {
            // Uses Resources only, so it works before the manifest is loaded or any download
            // exists.
            LoadLocalStrings();
        }

        ///<summary>
        ///Evaluates settings and loads all datablobs from the correct location.
        ///<summary>
        public void LoadDataBlobs()
        {
            // The string passed to each LoadDataBlob call is both the manifest file name and the
            // DATA_RESOURCES_PATH key. Several differ from their field names, such as
            // "AnalyticData" for TrackedEventDB and "NewGameFurniture".
            ShopPackDB.SetItems(LoadDataBlob<ShopPackData>("ShopPackData"));
            ShopSectionDB.SetItems(LoadDataBlob<ShopSectionData>("ShopSectionData"));
            CatsDB.SetItems(LoadDataBlob<CatItemData>("CatItemData"));
            FurnitureDB.SetItems(LoadDataBlob<FurnitureItemData>("FurnitureItemData"));
            DeliveryItemsDB.SetItems(LoadDataBlob<DeliveryItemData>("DeliveryItemData"));
            // "PartsData" is in DATA_RESOURCES_PATH, so when loaded from Resources it reads
            // Data/CustomerData/PartsData.
            CustomerPartsDB.SetItems(LoadDataBlob<PartItemData>("PartsData"));
            CustomerOccupationDB.SetItems(LoadDataBlob<OccupationData>("Occupations"));
            PartTypeToMixesDB.SetItems(LoadDataBlob<PartTypeToMixesData>("PartTypesToMixes"));
            PlayerLevelDB.SetItems(LoadDataBlob<PlayerLevelData>("PlayerLevelData"));
            CatUpgradeDB.SetItems(LoadDataBlob<CatUpgradeData>("CatUpgradeData"));
            CatSessionDB.SetItems(LoadDataBlob<CatSessionData>("CatSessionData"));
            ExpansionAreaDB.SetItems(LoadDataBlob<ExpansionAreaData>("ExpansionAreaData"));
            MiscConfigDB.SetItems(LoadDataBlob<MiscConfigData>("MiscConfigData"));
            CatUpgradeItemDB.SetItems(LoadDataBlob<CatUpgradeItemData>("CatUpgradeItemData"));
            TrackedEventDB.SetItems(LoadDataBlob<TrackedEventData>("AnalyticData"));
            GoalItemsDB.SetItems(LoadDataBlob<GoalItemData>("GoalItemData"));
            GoalHelpItemsDB.SetItems(LoadDataBlob<GoalHelpData>("GoalHelpItemData"));
            GoalCreationItemsDB.SetItems(LoadDataBlob<GoalCreationItemData>("GoalCreationItemData"));
            VIPCustomerDB.SetItems(LoadDataBlob<VIPCustomerData>("VIPCustomerData"));
            PersonalityAnimationsDB.SetItems(LoadDataBlob<PersonalityAnimationsData>("PersonalityAnimationsData"));
            PlayerLevelUpRewardsDB.SetItems(LoadDataBlob<PlayerLevelUpRewardsData>("PlayerLevelUpRewardsData"));
            NewGameFurnitureDB.SetItems(LoadDataBlob<NewGameFurnitureData>("NewGameFurniture"));
            MinigameSettingsDB.SetItems(LoadDataBlob<MinigameSettings>("MinigameSettings"));
            InGameEventDB.SetItems(LoadDataBlob<IGEventData>("InGameEventData"));
            ShelfItemDataDB.SetItems(LoadDataBlob<ShelfItemData>("ShelfItemData"));
            UniqueCustomerDB.SetItems(LoadDataBlob<UniqueCustomerData>("UniqueCustomerData"));
            UniqueCustomerOccupationDB.SetItems(LoadDataBlob<OccupationData>("UniqueOccupations"));
            CompartmentMinigameDataDB.SetItems(LoadDataBlob<CompartmentMGData>("CompartmentMGData"));
            NewsDB.SetItems(LoadDataBlob<NewsData>("NewsData"));
            SnapshotGoalDataDB.SetItems(LoadDataBlob<SnapshotGoalData>("SnapshotGoalData"));
            // The region colour tables are stored in RegionToColorsManager's providers rather than
            // in this class.
            RegionToColorsManager.EyeColorWeightsDB.SetItems(LoadDataBlob<RegionToEyeColorWeightsData>("RegionToEyeColorWeights"));
            RegionToColorsManager.HairColorWeightsDB.SetItems(LoadDataBlob<RegionToHairColorWeightsData>("RegionToHairColorWeights"));
            RegionToColorsManager.SkinColorWeightsDB.SetItems(LoadDataBlob<RegionToSkinColorWeightsData>("RegionToSkinColorWeights"));

            // Only the first MiscConfigData record is used; any later records are ignored.
            MiscConfigData = MiscConfigDB.Items[0];
            // Must run before LoadCustomerNameData, whose Resources lookups depend on the name
            // paths added to DATA_RESOURCES_PATH.
            BuildCustomerNamePaths();
            LoadCustomerNameData();
        }

        private void BuildCustomerNamePaths()
        {
            // Spelled as SystemLanguage member names. LoadCustomerNameData lowercases
            // language.ToString() and must get the same suffix built here.
            List<string> languages = new List<string>
            {
                "English",
                "French",
                "Spanish",
                "Portuguese",
                "Italian",
                "German",
                "ChineseSimplified",
                "ChineseTraditional",
                "Dutch",
                "Japanese",
                "Korean",
                "Vietnamese",
                "Russian",
                "Swedish",
                "Danish",
                "Finnish",
                "Norwegian",
                "Turkish",
                "Greek",
                "Indonesian",
                "Thai"
            };

            // Name lists, one per region and gender. LoadCustomerNameData loads each of them.
            List<string> filenames = new List<string>
            {
                "AmericaEuropeMaleNames",
                "AmericaEuropeFemaleNames",
                "EastAsiaMaleNames",
                "EastAsiaFemaleNames",
                "SouthAsiaMaleNames",
                "SouthAsiaFemaleNames",
                "AfricaMaleNames",
                "AfricaFemaleNames",
                "SouthAmericaPolynesiaMaleNames",
                "SouthAmericaPolynesiaFemaleNames"
            };

            // Builds one key for each language and file pair, 21 × 10 = 210 in all. For example,
            // English with AmericaEuropeMaleNames gives key "AmericaEuropeMaleNames-english",
            // which maps to "CustomerData/CustomerNames/English/AmericaEuropeMaleNames-english".
            foreach (string language in languages)
            {
                string lowerLanguage = language.ToLowerInvariant();
                string suffix = $"-{lowerLanguage}";

                foreach (string filename in filenames)
                {
                    // The dictionary is static and this runs on every LoadDataBlobs call, so the
                    // guard stops a repeat call from throwing on a duplicate key.
                    if (!DATA_RESOURCES_PATH.ContainsKey(filename + suffix))
                    {
                        string fullfilename = $"CustomerData/CustomerNames/{language}/{filename}{suffix}";

                        DATA_RESOURCES_PATH.Add(filename + suffix, fullfilename);
                    }
                }
            }
        }

        /// <summary>
        /// Loads file+suffix and falls back to the English list when the result is null or empty. A
        /// failed Resources load returns an empty list, so it also triggers the fallback.
        /// </summary>
        private IList<CustomerNameData> AttemptToLoadCustomerNameData(string file, string suffix)
        {
            string english = "-english";
            IList<CustomerNameData> data = LoadDataBlob<CustomerNameData>(file + suffix);
            if (data == null || !data.Any())
            {
                // The English result is returned as is, even if it is empty too.
                return LoadDataBlob<CustomerNameData>(file + english);
            }
            return data;
        }

        private void LoadCustomerNameData()
        {
            // For example, SystemLanguage.ChineseSimplified becomes suffix "-chinesesimplified". A
            // language outside BuildCustomerNamePaths' list has no map entry, so its bare blob
            // name is tried as the Resources path.
            SystemLanguage language = _localizationManager.Language;
            string lowerLanguage = language.ToString().ToLowerInvariant();
            lowerLanguage = "-" + lowerLanguage;

            CustomerNameManager.AmericaEuropeMaleNamesDB.SetItems(AttemptToLoadCustomerNameData("AmericaEuropeMaleNames", lowerLanguage));
            CustomerNameManager.AmericaEuropeFemaleNamesDB.SetItems(AttemptToLoadCustomerNameData("AmericaEuropeFemaleNames", lowerLanguage));

            CustomerNameManager.EastAsiaMaleNamesDB.SetItems(AttemptToLoadCustomerNameData("EastAsiaMaleNames", lowerLanguage));
            CustomerNameManager.EastAsiaFemaleNamesDB.SetItems(AttemptToLoadCustomerNameData("EastAsiaFemaleNames", lowerLanguage));

            CustomerNameManager.AfricaMaleNamesDB.SetItems(AttemptToLoadCustomerNameData("AfricaMaleNames", lowerLanguage));
            CustomerNameManager.AfricaFemaleNamesDB.SetItems(AttemptToLoadCustomerNameData("AfricaFemaleNames", lowerLanguage));

            CustomerNameManager.SouthAsiaMaleNamesDB.SetItems(AttemptToLoadCustomerNameData("SouthAsiaMaleNames", lowerLanguage));
            CustomerNameManager.SouthAsiaFemaleNamesDB.SetItems(AttemptToLoadCustomerNameData("SouthAsiaFemaleNames", lowerLanguage));

            CustomerNameManager.SouthAmericaPolynesiaMaleNamesDB.SetItems(AttemptToLoadCustomerNameData("SouthAmericaPolynesiaMaleNames", lowerLanguage));
            CustomerNameManager.SouthAmericaPolynesiaFemaleNamesDB.SetItems(AttemptToLoadCustomerNameData("SouthAmericaPolynesiaFemaleNames", lowerLanguage));
        }

        ///<summary>
        ///Save a string as a given asset.
        ///<summary>
        ///<param name="assetName">The name of the asset to write.</param>
        ///<param name="fileContents">The string containing file contents.</param>
        public bool SaveDLCToFile(string assetName, string fileContents)
        {
            // Unlike LoadRawFromFile, this adds no ".json", so assetName must be the complete file
            // name. The contents are written unchanged, while the readers pass what they read
            // through _encryptionManager.Decrypt.
            string assetPath = Path.Combine(Application.persistentDataPath, assetName);

            try
            {
                File.WriteAllText(assetPath, fileContents);

                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogFormat("Error writing to file: {0}", assetName);
                UnityEngine.Debug.LogFormat("{0}", e.Message);
                UnityEngine.Debug.LogFormat("{0}", e.StackTrace);

                return false;
            }
        }

        /// <summary>
        /// Exact match with the default string equality, so the comparison is case-sensitive. For
        /// example, "French" matches only a manifest entry whose file field is exactly "French".
        /// </summary>
        private bool ManifestContains(string blobName)
        {
            return DLCManifestItems.Items.Select(i => i.file).Contains(blobName);
        }

        /// <summary>
        /// Picks the source for one table. A blob listed in the manifest is read only from disk, so
        /// if that read fails the result is null and Resources is not tried.
        /// </summary>
        private IList<T> LoadDataBlob<T>(string blobName)
        {
            IList<T> loadedData = null;

            // Because of the && short-circuit, the manifest is never read when DownloadDLC is off.
            if (_globalSettings.DownloadDLC && ManifestContains(blobName))
            {
                loadedData = LoadDataBlobFromFile<T>(blobName);
            }
            else
            {
                // For example, "PartsData" becomes "CustomerData/PartsData", while "CatItemData"
                // has no entry and is passed through, which loads Data/CatItemData.
                loadedData = LoadDataBlobFromResources<T>(DATA_RESOURCES_PATH.ContainsKey(blobName) ? DATA_RESOURCES_PATH[blobName] : blobName);
            }

            return loadedData;
        }

        private IList<T> LoadDataBlobFromFile<T>(string blobName)
        {
            // Null here means the file is missing or could not be decrypted. Both are already
            // logged.
            string json = LoadAndDecryptRawFromFile(blobName);

            if (json == null)
            {
                return null;
            }

            try
            {
                // A parse error or a failed cast to IList<T> is caught below and also gives null.
                return (IList<T>)JsonHelper.FromJson<T>(json);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogFormat("Error loading {0} data blob:", blobName);
                UnityEngine.Debug.LogFormat("{0}", e.Message);
                UnityEngine.Debug.LogFormat("{0}", e.StackTrace);

                return null; // Should be impossible to happen once tested.
            }
        }

        /// <summary>
        /// Every failure gives an empty list rather than null. This includes a missing asset, where
        /// the as-cast gives null and reading .text throws.
        /// </summary>
        private static IList<T> LoadDataBlobFromResources<T>(string blobName)
        {
            try
            {
                // Resources.Load takes a path relative to a Resources folder with no file
                // extension.
                return (IList<T>)JsonHelper.FromJson<T>((Resources.Load(Path.Combine("Data", blobName)) as TextAsset).text);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogFormat("Error loading {0} data blob:", blobName);
                UnityEngine.Debug.LogFormat("{0}", e.Message);
                UnityEngine.Debug.LogFormat("{0}", e.StackTrace);

                // This path gives an empty list while the file path gives null, so callers that
                // check only for null miss Resources failures.
                return new List<T> { }; // Should be impossible to happen once tested.
            }
        }

        /// <summary>
        /// Reads the raw file, then decrypts it. Null means the file is missing, could not be read,
        /// or failed to decrypt.
        /// </summary>
        public string LoadAndDecryptRawFromFile(string assetName)
        {
            string json = LoadRawFromFile(assetName);

            if (json == null)
            {
                return null;
            }

            try
            {
                return _encryptionManager.Decrypt(json);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogFormat("Error decrypting file contents: {0}", assetName);
                UnityEngine.Debug.LogFormat("{0}", e.Message);
                UnityEngine.Debug.LogFormat("{0}", e.StackTrace);

                return null;
            }
        }

        public string LoadRawFromFile(string assetName)
        {
            // For example, "_manifest" is read from persistentDataPath/_manifest.json.
            string assetPath = Path.Combine(Application.persistentDataPath, assetName) + ".json";

            // A missing file is logged and returns null. LoadAndDecryptRawFromFile passes that
            // null on without trying to decrypt.
            if (!File.Exists(assetPath))
            {
                UnityEngine.Debug.LogFormat("File does not exist at {0}", assetPath);

                return null;
            }

            try
            {
                return File.ReadAllText(assetPath);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogFormat("Error loading {0} from file:", assetPath);
                UnityEngine.Debug.LogFormat("{0}", e.Message);
                UnityEngine.Debug.LogFormat("{0}", e.StackTrace);

                return null;
            }
        }

        /// <summary>
        /// Builds both tables from Resources only, ignoring the manifest. A failed load gives an
        /// empty list and so an empty dictionary.
        /// </summary>
        public void LoadLocalStrings()
        {
            // The same variable is reused: first it gives the current language name, then the name
            // "English" for the fallback.
            SystemLanguage level = _localizationManager.Language;
            string languageKey = level.ToString();
            level = SystemLanguage.English;
            string fallbackKey = level.ToString();
            // For example, Japanese loads Resources path Data/LocalizationData/Japanese.
            IList<LocalizationStringData> stringBlob = LoadDataBlobFromResources<LocalizationStringData>($"LocalizationData/{languageKey}");
            IList<LocalizationStringData> fallbackStringBlob = LoadDataBlobFromResources<LocalizationStringData>($"LocalizationData/{fallbackKey}");


            LocalisedStrings = new Dictionary<string, string>();

            foreach (var stringData in stringBlob)
            {
                // Dictionary.Add throws on a repeated Key in the blob, which stops the whole load.
                LocalisedStrings.Add(stringData.Key, stringData.String);
            }

            LocalisedStringsFallback= new Dictionary<string, string>();

            foreach (var stringData in fallbackStringBlob)
            {
                LocalisedStringsFallback.Add(stringData.Key, stringData.String);
            }

            return;
        }

        ///<summary>
        ///Replace the localised strings if the correct files are in the manifest?
        ///<summary>
        public void LoadDLCStringsIfExistsInManifest()
        {
            // The language's enum name is also the manifest file name, so French is looked up as
            // "French" and read from French.json.
            SystemLanguage level = _localizationManager.Language;
            string languageKey = level.ToString();

            // The downloaded table replaces the built-in one as a whole, not key by key. If the
            // file fails to load, stringBlob is null and the built-in table is kept.
            if (_globalSettings.DownloadDLC && ManifestContains(languageKey))
            {
                IList<LocalizationStringData> stringBlob = LoadDataBlobFromFile<LocalizationStringData>(languageKey);

                if (stringBlob != null)
                {
                    LocalisedStrings = new Dictionary<string, string>();

                    foreach (var stringData in stringBlob)
                    {
                        LocalisedStrings.Add(stringData.Key, stringData.String);
                    }
                }
            }

            // The English fallback is checked separately, so either table can come from a download
            // while the other stays built in.
            level = SystemLanguage.English;
            string fallbackKey = level.ToString();

            if (_globalSettings.DownloadDLC && ManifestContains(fallbackKey))
            {
                IList<LocalizationStringData> fallbackStringBlob = LoadDataBlobFromFile<LocalizationStringData>(fallbackKey);

                if (fallbackStringBlob != null)
                {
                    // Replaced only when the downloaded fallback loads; otherwise the Resources
                    // fallback from LoadLocalStrings stays.
                    LocalisedStringsFallback = new Dictionary<string, string>();

                    foreach (var stringData in fallbackStringBlob)
                    {
                        LocalisedStringsFallback.Add(stringData.Key, stringData.String);
                    }
                }
            }

            return;
        }
    }
}
