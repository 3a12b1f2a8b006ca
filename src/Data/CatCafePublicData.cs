/*
 * Serializable public profile data for a player, holding only a level number.
 */
namespace CatCafe.Data
{
    [System.Serializable]
    public class CatCafePublicData
    {
        public long level;
    }
}
