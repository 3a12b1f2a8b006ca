/*
 * Test component whose public methods each pass fixed item strings to a private TestItemGifting
 * helper. Most strings use an item ID followed by ':' and a count; the cat test passes a bare ID.
 * ItemManager is injected by Zenject.
 */
using CatCafe.Managers;
using UnityEngine;
using Zenject;

namespace CatCafe.Tests
{
    public class ItemGiftingTests : MonoBehaviour
    {
        [Inject]
        private ItemManager _itemManager;

        private void TestItemGifting(string item)
        {
        }

        public void RunGiftTest1()
        {
            TestItemGifting("I_UP_C1:2");
        }

        public void RunGiftTest2()
        {
            TestItemGifting("U:1");
        }

        public void RunGiftCatTest()
        {
            TestItemGifting("CAT_003");
        }

        public void RunGiftHC()
        {
            TestItemGifting("HC:10");
        }

        public void RunGiftFC()
        {
            TestItemGifting("Tokens:100");
        }

        /// <summary>
        /// Sends six gift strings in a fixed order, one call each.
        /// </summary>
        public void RunGiveEpicItems()
        {
            TestItemGifting("SC:537");
            TestItemGifting("C:100");
            TestItemGifting("U:90");
            TestItemGifting("R:50");
            TestItemGifting("E:30");
            TestItemGifting("L:15");
        }
    }
}
