/*
 * Shows a popup describing one currency kind near a given point, keeping it horizontally inside
 * the camera view. Awake looks up the child texts, images and the two layout roots by name once.
 * Each show call then switches between a default layout (icon, title, up to three bullet points)
 * and an XP layout (level, XP progress, next-level rewards), and fills it through localization
 * keys. ShowTooltip positions the popup and starts the pop-in effect before its switch picks the
 * per-currency filler. The managers used here are the injected fields of the base Tooltip.
 */
using System.Collections.Generic;
using System.Linq;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Localization;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.ToolTip
{
    public class CurrencyTooltip : Tooltip
    {
        public Currency CurrentCurrency;

        public Camera mainCamera;
        public Canvas resizableCanvas;

        public Image CurrencyIcon;

        public Text Title;
        private LocalizedText _localizedTitle;

        public Text Point1;
        private LocalizedText _localizedPoint1;
        private Text _bulletPoint1;

        public Text Point2;
        private LocalizedText _localizedPoint2;
        private Text _bulletPoint2;

        public Text Point3;
        private LocalizedText _localizedPoint3;
        private Text _bulletPoint3;

        public string BulletPoint;

        public Image BG;

        public Text NextLevelLabel;
        private LocalizedText _localizedNextLevel;

        public Text LevelLabel;
        private LocalizedText _localizedLevelLabel;

        public Text XPLabel;
        private LocalizedText _localizedXPLabel;

        /// <summary>
        /// Rebuilt in Awake from the three reward icon images; index i must address the same slot
        /// as _localizedRewards[i], because ShowTooltipForXP fills both with one loop index.
        /// </summary>
        public List<Image> RewardImages = new List<Image>();
        public Image RewardImage1;
        public Image RewardImage2;
        public Image RewardImage3;

        public Text RewardText1;
        private LocalizedText _localizedReward1;

        public Text RewardText2;
        private LocalizedText _localizedReward2;

        public Text RewardText3;
        private LocalizedText _localizedReward3;

        private List<LocalizedText> _localizedRewards = new List<LocalizedText>();
        private List<PlayerLevelUpRewardDisplayable> _displayableRewards = new List<PlayerLevelUpRewardDisplayable>();

        /// <summary>
        /// World-space shift added to the requested point before edge clamping; by default the
        /// tooltip sits 1.4 units above the point passed in.
        /// </summary>
        public Vector2 Offset = new Vector2(0, 1.4f);

        /// <summary>
        /// Roots of the two alternative body layouts; UseXPFormat keeps only one of them active at
        /// a time.
        /// </summary>
        private Transform _defaultFormat;
        private Transform _XPFormat;

        /// <summary>
        /// Positioning and the pop-in effect run for every currency, including those the switch
        /// leaves without content; CurrentCurrency records what was asked for.
        /// </summary>
        public void ShowTooltip(Currency currency, Vector2 position)
        {
            CurrentCurrency = currency;
            PositionTooltip(position);

            DoShowTooltipEffect();

            switch (currency)
            {
                case Currency.Hearts:
                {
                    ShowTooltipForHearts();
                    break;
                }
                case Currency.Tokens:
                {
                    ShowTooltipForTokens();
                    break;
                }
                case Currency.HC:
                {
                    ShowTooltipForHC();
                    break;
                }
                case Currency.SC:
                {
                    ShowTooltipForSC();
                    break;
                }
                case Currency.XP:
                {
                    ShowTooltipForXP();
                    break;
                }
                // Kitten currency and any other value change no content, so the popup still shows
                // whatever icon and text it last held.
                case Currency.KittenCurrency:
                default:
                    break;
            }
        }

        /// <summary>
        /// The layout roots are found first because the later lookups search beneath them; the text
        /// and image references found here are reused by every show call.
        /// </summary>
        void Awake()
        {
            mainCamera = Camera.main;
            // The scale factor of this canvas is what PositionTooltip uses to turn the tooltip's
            // rect width into screen pixels.
            resizableCanvas = transform.root.SearchForNamedChild<Canvas>("StatusViewCanvas");
            BG = transform.SearchForNamedChild<Image>("BG");

            Transform body = transform.SearchForNamedChild("Body");

            _defaultFormat = body.SearchForNamedChild("DefaultFormat");
            _XPFormat = body.SearchForNamedChild("XPFormat");

            Title = _defaultFormat.SearchForNamedChild<Text>("Title");
            _localizedTitle = Title.GetComponent<LocalizedText>();

            CurrencyIcon = _defaultFormat.SearchForNamedChild<Image>("CurrencyIcon");

            Transform descriptionRoot = _defaultFormat.SearchForNamedChild("DescriptionRoot");
            Point1 = descriptionRoot.SearchForNamedChild<Text>("Point1/Text");
            _localizedPoint1 = Point1.GetComponent<LocalizedText>();
            _bulletPoint1 = descriptionRoot.SearchForNamedChild<Text>("Point1/BulletPoint");

            Point2 = descriptionRoot.SearchForNamedChild<Text>("Point2/Text");
            _localizedPoint2 = Point2.GetComponent<LocalizedText>();
            _bulletPoint2 = descriptionRoot.SearchForNamedChild<Text>("Point2/BulletPoint");

            Point3 = descriptionRoot.SearchForNamedChild<Text>("Point3/Text");
            _localizedPoint3 = Point3.GetComponent<LocalizedText>();
            _bulletPoint3 = descriptionRoot.SearchForNamedChild<Text>("Point3/BulletPoint");

            // Overrides any bullet glyph set in the inspector.
            BulletPoint = "•";

            LevelLabel = _XPFormat.SearchForNamedChild<Text>("LevelText");
            _localizedLevelLabel = LevelLabel.GetComponent<LocalizedText>();

            XPLabel = _XPFormat.SearchForNamedChild<Text>("XPText");
            _localizedXPLabel = XPLabel.GetComponent<LocalizedText>();

            NextLevelLabel = _XPFormat.SearchForNamedChild<Text>("NextLevel");
            _localizedNextLevel = NextLevelLabel.GetComponent<LocalizedText>();

            Transform rewardIcon1 = _XPFormat.SearchForNamedChild("RewardIcon1");
            Transform rewardIcon2 = _XPFormat.SearchForNamedChild("RewardIcon2");
            Transform rewardIcon3 = _XPFormat.SearchForNamedChild("RewardIcon3");

            RewardImage1 = rewardIcon1.SearchForNamedChild<Image>("Image");
            RewardImage2 = rewardIcon2.SearchForNamedChild<Image>("Image");
            RewardImage3 = rewardIcon3.SearchForNamedChild<Image>("Image");

            // Order 1, 2, 3 here must match the order of _localizedRewards below.
            RewardImages = new List<Image>() { RewardImage1, RewardImage2, RewardImage3 };

            RewardText1 = rewardIcon1.SearchForNamedChild<Text>("Text");
            _localizedReward1 = RewardText1.GetComponent<LocalizedText>();

            RewardText2 = rewardIcon2.SearchForNamedChild<Text>("Text");
            _localizedReward2 = RewardText2.GetComponent<LocalizedText>();

            RewardText3 = rewardIcon3.SearchForNamedChild<Text>("Text");
            _localizedReward3 = RewardText3.GetComponent<LocalizedText>();
            _localizedRewards = new List<LocalizedText>() { _localizedReward1, _localizedReward2, _localizedReward3 };
        }

        void Start()
        {
            // Start runs after Awake, so all six text references are already resolved; bullets and
            // point text share one brown text colour.
            _bulletPoint1.color = _bulletPoint2.color = _bulletPoint3.color = Point1.color =
                Point2.color = Point3.color = ColourReference.GetColour(ColourEnum.BrownColourText);
        }

        void ShowTooltipForHearts()
        {
            UseXPFormat(false);

            CurrencyIcon.sprite = _resourceManager.GetSpriteFromCurrency(Currency.Hearts);

            _localizedTitle.SetKeyAndUpdate("HEART_PLURAL");

            _localizedPoint1.SetKeyAndUpdate("CURRENCY_TOOLTIP_DEFAULT_HEARTS_POINT1");
            _localizedPoint2.SetKeyAndUpdate("CURRENCY_TOOLTIP_DEFAULT_HEARTS_POINT2");
            // Only hearts use a third point, so it is re-enabled here after other currencies hid
            // it; the Point3 parent holds both its bullet and its text.
            Point3.transform.parent.gameObject.SetActive(true);
            _localizedPoint3.SetKeyAndUpdate("CURRENCY_TOOLTIP_DEFAULT_HEARTS_POINT3");
        }

        void ShowTooltipForTokens()
        {
            UseXPFormat(false);

            CurrencyIcon.sprite = _resourceManager.GetSpriteFromCurrency(Currency.Tokens);

            _localizedTitle.SetKeyAndUpdate("TOKEN_PLURAL");

            _localizedPoint1.SetKeyAndUpdate("CURRENCY_TOOLTIP_DEFAULT_FC_POINT1");
            _localizedPoint2.SetKeyAndUpdate("CURRENCY_TOOLTIP_DEFAULT_FC_POINT2");
            // Hiding the Point3 parent hides its bullet and text together.
            Point3.transform.parent.gameObject.SetActive(false);
        }

        void ShowTooltipForHC()
        {
            UseXPFormat(false);

            CurrencyIcon.sprite = _resourceManager.GetSpriteFromCurrency(Currency.HC);

            _localizedTitle.SetKeyAndUpdate("HC");

            _localizedPoint1.SetKeyAndUpdate("CURRENCY_TOOLTIP_DEFAULT_HC_POINT1");
            _localizedPoint2.SetKeyAndUpdate("CURRENCY_TOOLTIP_DEFAULT_HC_POINT2");
            Point3.transform.parent.gameObject.SetActive(false);
        }

        void ShowTooltipForSC()
        {
            UseXPFormat(false);

            CurrencyIcon.sprite = _resourceManager.GetSpriteFromCurrency(Currency.SC);
            _resourceManager.GetCurrencySpriteIntoImage(Currency.SC, CurrencyIcon);

            _localizedTitle.SetKeyAndUpdate("FISH");

            _localizedPoint1.SetKeyAndUpdate("CURRENCY_TOOLTIP_DEFAULT_SC_POINT1");
            _localizedPoint2.SetKeyAndUpdate("CURRENCY_TOOLTIP_DEFAULT_SC_POINT2");
            Point3.transform.parent.gameObject.SetActive(false);
        }

        void ShowTooltipForXP()
        {
            UseXPFormat(true);

            // Xp DESCRIPTION:
            _localizedLevelLabel.SetKeyAndUpdate("LEVEL");
            // The level is read once and reused below to find the rewards for the next level.
            int currentPlayerLevel = _worldManager.GetInventory().Level;
            // Appends the level number after the localized label, so level 7 shows the label
            // followed by " 7".
            LevelLabel.text += " " + currentPlayerLevel;

            _localizedXPLabel.SetKeyAndUpdate("XP");
            // A negative requirement marks the top level and shows MAX instead of progress;
            // otherwise "n0" adds group separators, so 12345 of 20000 reads "12,345 / 20,000" in a
            // culture that groups with commas.
            if (_inventoryManager.GetXPRequiredForNextLevel() < 0)
            {
                XPLabel.text += ": MAX";
            }
            else
                XPLabel.text += " " + _worldManager.GetInventory().XP.ToString("n0") + " / " + _inventoryManager.GetXPRequiredForNextLevel().ToString("n0");

            // LEVEL REWARDS TO NEXT LEVEL:
            _localizedNextLevel.SetKeyAndUpdate("CURRENCY_TOOLTIP_XP_REWARDS_TAG");
            // Reward rows store Level as a string, so the target is built with ToString; at level
            // 4 this looks for the row whose Level is "5". With no matching row the reward slots
            // keep their earlier content.
            PlayerLevelUpRewardsData playerLevelUpRewardsData =
                _dataManager.PlayerLevelUpRewardsDB.Items.FirstOrDefault(i => i.Level == (currentPlayerLevel + 1).ToString());
            if (playerLevelUpRewardsData != null)
            {
                // Fills exactly three slots, so a matching row needs at least three Rewards
                // entries or the index throws.
                for (int i = 0; i < 3; i++)
                {
                    // Each displayable turns one reward string into the sprite and the description
                    // key shown in slot i.
                    PlayerLevelUpRewardDisplayable displayable =
                        new PlayerLevelUpRewardDisplayable(i, _resourceManager, _dataManager);
                    displayable.SetRewardString(playerLevelUpRewardsData.Rewards[i]);
                    _displayableRewards.Add(displayable);
                    RewardImages[i].sprite = displayable.itemSprite;
                    _localizedRewards[i].SetKeyAndUpdate(displayable.itemDescription);
                }
            }
        }

        /// <summary>
        /// True shows the XP layout and hides the default one; false does the reverse.
        /// </summary>
        void UseXPFormat(bool xpFormat)
        {
            _XPFormat.gameObject.SetActive(xpFormat);
            _defaultFormat.gameObject.SetActive(!xpFormat);
        }

        /// <summary>
        /// Places the tooltip at position plus Offset, then, if half its width crosses the left or
        /// right viewport edge, slides it sideways so that edge meets the border while keeping its
        /// viewport height.
        /// </summary>
        void PositionTooltip(Vector2 position)
        {
            transform.position = position + Offset;

            RectTransform thisRect = GetComponent<RectTransform>();

            // The rect width is in canvas units; multiplying by the scale factor gives screen
            // pixels.
            var width = thisRect.rect.width * resizableCanvas.scaleFactor;

            Vector2 sourceWidth = new Vector2(width, 0);
            // Converts the pixel width to a viewport fraction and halves it, treating the tooltip
            // as extending equally either side of its position; 400 units at scale 1.5 is 600 px,
            // which on a 1920 px wide view is 0.3125, so halfPivot.x is 0.15625.
            Vector2 halfPivot = mainCamera.ScreenToViewportPoint(sourceWidth) / 2;

            Vector2 viewportThisThing = mainCamera.WorldToViewportPoint(thisRect.transform.position);
            Vector2 pixelPoint = mainCamera.WorldToScreenPoint(thisRect.transform.position);

            // Continuing the example, a centre at viewport x 0.9 gives 1.05625, over 1, so the
            // centre moves to 0.84375 and the right edge lands on 1.
            if ((viewportThisThing + halfPivot).x > 1)
            {
                float height = viewportThisThing.y;
                float width1 = 1 - halfPivot.x;
                Vector2 fixedViewportPosition = new Vector2(width1, height);
                transform.position = mainCamera.ViewportToWorldPoint(fixedViewportPosition);
                // Only x and y from the conversion are kept; z is forced to 0.
                transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
            }
            else if ((viewportThisThing - halfPivot).x < 0)
            {
                // Mirror of the right-edge case: the centre goes to halfPivot.x so the left edge
                // lands on 0.
                float height = viewportThisThing.y;
                float width1 = halfPivot.x;
                Vector2 fixedViewportPosition = new Vector2(width1, height);
                transform.position = mainCamera.ViewportToWorldPoint(fixedViewportPosition);
                transform.position = new Vector3(transform.position.x, transform.position.y, 0f);
            }
        }
    }
}
