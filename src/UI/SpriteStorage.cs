/*
 * Describes where a sprite lives and fetches it when first asked. SpriteToAtlasStorage only pairs
 * an atlas name with a sprite name. SpriteStorage holds either a plain Resources path or an atlas
 * path with a sprite name, and loads the sprite the first time its Sprite property is read,
 * keeping the result for later reads. Atlas-backed sprites are fetched through ResourceManager. A
 * static dictionary keeps loaded atlases by path and is shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CatCafe.UI
{
    public class SpriteToAtlasStorage
    {
		public string SpriteName;
        public string AtlasName;

        /// <summary>
        /// The atlas name comes first and the sprite name second, the same order as the
        /// SpriteStorage(path, spriteName) constructor.
        /// </summary>
        public SpriteToAtlasStorage(string atlasName, string spriteName)
        {
            SpriteName = spriteName;
            AtlasName = atlasName;
        }
    }

    public class SpriteStorage
    {
        enum SpriteStorageType
        {
            Sprite,
            SpriteAtlas
        }

        private Sprite _sprite;

        private readonly SpriteStorageType StorageType;
        private readonly string Path;
        private readonly string SpriteName;

        /// <summary>
        /// Static, so atlases loaded through GetOrCacheAtlas stay in memory across all
        /// SpriteStorage instances, keyed by their Resources path.
        /// </summary>
        private static IDictionary<string, UnityEngine.U2D.SpriteAtlas> _atlasCache = new Dictionary<string, UnityEngine.U2D.SpriteAtlas>();

        public SpriteStorage(string path, string spriteName)
        {
            StorageType = SpriteStorageType.SpriteAtlas;
            Path = path;
            SpriteName = spriteName;
        }

        public SpriteStorage(string path)
        {
            StorageType = SpriteStorageType.Sprite;
            Path = path;
            SpriteName = string.Empty;
        }

        public Sprite Sprite
        {
            get
            {
                // A null or empty Path skips loading and returns null; a failed load leaves
                // _sprite null, so the next read tries again.
                if(_sprite == null && !string.IsNullOrEmpty(Path))
                {
                    switch (StorageType)
                    {
                        case SpriteStorageType.Sprite:
                            _sprite = Resources.Load<Sprite>(Path);
                            break;
                        case SpriteStorageType.SpriteAtlas:
                            // Atlas sprites come from ResourceManager, not from this class's own
                            // atlas cache.
                            CatCafe.Managers.ResourceManager _resourceManager = new Managers.ResourceManager(); 
                            _sprite = _resourceManager.GetSpriteFromCachedAtlas(Path, SpriteName);
                            if (_sprite == null)
                            {
                                Debug.LogFormat("Unable to load SpriteAtlas: {0}", Path);
                            }
                            break;
                    }
                }

                return _sprite;
            }
        }

        private static UnityEngine.U2D.SpriteAtlas GetOrCacheAtlas(string atlasPath)
        {
            UnityEngine.U2D.SpriteAtlas atlas = null;

            if (_atlasCache.TryGetValue(atlasPath, out atlas))
            {
                return atlas;
            }

            atlas = Resources.Load<UnityEngine.U2D.SpriteAtlas>(atlasPath);
            
            // Only atlases that were found are cached, so a missing path is looked up in Resources
            // again on the next call.
            if(atlas != null)
            {
                _atlasCache.Add(atlasPath, atlas);
            }

            return atlas;
        }
    }
}
