/*
 * Shop card variant for timed packs. On Awake it finds the countdown texts and the limited-offer
 * group and adds their graphics to the base card's fade set. Refresh tints the price with the
 * yellow accent colour. The nested Factory builds the card, binds the pack data and ID, refreshes
 * it, adds one content row per pack entry and then measures the card's width for layout.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using CatCafe.Managers;
using CatCafe.Data;
using CatCafe.Instances;
using CatCafe.UI;
using CatCafe.Enums;
using Runaway.Extensions;

namespace CatCafe.UI
{
    public class ShopCardComplex : ShopCard
    {
        RectTransform _limitedOfferParent;

        Text _countdownText;
        Text _countdownHeader;
        Coroutine _updateCountdownCoroutine;

        WorldManager _worldManager;
		TimeManager _timeManager;

        /// <summary>
        /// Reading this property has a side effect. If WorldManager holds no timed record for this
        /// pack ID, one is built from the ID and TimeManager.GetTime() and registered, so later
        /// reads return that same record.
        /// </summary>
        public TimedShopPackInstance TimedShopPackInstance
        {
            get
            {
                TimedShopPackInstance timedInstance = _worldManager.GetTimedInstanceForShopPackID(ShopPackID);
                if (timedInstance == null)
                {
                    timedInstance = new TimedShopPackInstance(ShopPackID, _timeManager.GetTime());
                    _worldManager.AddTimedShopPack(timedInstance);
                }

                return timedInstance;
            }
        }
        
        [Inject]
        private void Initialize(WorldManager worldManager, TimeManager timeManager)
		{
            _worldManager = worldManager;
            _timeManager = timeManager;
        }

        /// <summary>
        /// Calls base.Awake first, then registers the countdown and limited-offer graphics so they
        /// fade together with the rest of the card.
        /// </summary>
        protected override void Awake()
		{
            base.Awake();

            _countdownText = transform.SearchForNamedChild<Text>("Card/Timer/CountdownText");
            _limitedOfferParent = transform.SearchForNamedChild<RectTransform>("Card/LimitedOffer");
            _countdownHeader = transform.SearchForNamedChild<Text>("Card/Timer/ExpiresIn");

            AddGraphicsToFade(_countdownText, _countdownHeader);
            var limitedOfferGraphics = _limitedOfferParent.GetComponentsInChildren<Graphic>();
            AddGraphicsToFade(limitedOfferGraphics);
        }

        public override void Refresh()
        {
            base.Refresh();

            // Runs after base.Refresh, so the accent colour takes precedence over any price colour
            // the base refresh sets.
            _price.color = ColourReference.GetColour(ColourEnum.YellowAccentColour);
        }

        public class Factory : Factory<ShopCardComplex>
        {
            [Inject] PackContentItemUI.Factory _shopPackContentsItemFactory;
            [Inject] TimeManager _timeManager;

            /// <summary>
            /// Creates a new Shop Card UI object from prefab.
            /// </summary>
            /// <param name="shopPack">The ShopPack object this UI element is supposed to represent.</param>
            public ShopCardComplex Create(ShopPackData shopPack, bool hangerVisible = true)
            {
                // Clear runs first, then the pack data and ID are bound, and only then does
                // Refresh run, so the refresh reads the new pack.
                ShopCardComplex card = base.Create();
                card.Clear();

                card._shopPackData = shopPack;
                card._shopPackID = shopPack.ID;
                card.Refresh();

                ArrangeContents(card);

                // The width is measured after the content rows are added and aligned, so those
                // rows count toward LayoutWidth.
                card.LayoutWidth = RectTransformUtility.CalculateRelativeRectTransformBounds(card._cardTransform).size.x;
                
                if (!hangerVisible)
                {
                    card.HideHangerAndReposition();
                }

                return card;
            }

            /// <summary>
            /// Creates one content item per ContentList entry and parents it under Card/Contents
            /// with worldPositionStays false, so it keeps its local layout. The
            /// ManualContentFitter, which Contents must carry, then stacks the items vertically,
            /// and their graphics join the card's fade set.
            /// </summary>
            private void ArrangeContents(ShopCardComplex card)
            {
                RectTransform contents = card.transform.SearchForNamedChild<RectTransform>("Card/Contents");
                var contentFitter = contents.GetComponent<ManualContentFitter>();

                foreach (var pack in card.ShopPackData.ContentList)
                {
                    var content = _shopPackContentsItemFactory.Create(pack);
                    content.transform.SetParent(contents, false);
                }

                contentFitter.AlignChildrenVertically();
                var graphics = contents.GetComponentsInChildren<Graphic>();
                card.AddGraphicsToFade(graphics);
            }
        }
    }
}
