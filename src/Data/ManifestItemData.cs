using System;

namespace CatCafe.Data
{
    /// <summary>
    /// Describes a downloadable file by its short name, its type and an associated md5
    /// </summary>
    [Serializable]
    public class ManifestItemData : ItemData
    {
        public string file;
        public string type;
        public string md5;

        /// <summary>
        /// Adds the dot itself: file "cats" with type "png" gives "cats.png".
        /// </summary>
        public string FullPath
        {
            get
            {
                return file + "." + type;
            }
        }
    }
}
