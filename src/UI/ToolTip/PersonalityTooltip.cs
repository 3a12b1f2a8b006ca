/*
 * A tooltip that shows either a cat's personality or its level. It fills the text from Cat just
 * before the base class displays it, and uses the localisation, resource and world managers it
 * inherits. LevelTooltip picks the level view for one showing only, then resets to the personality
 * view.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Localization;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.ToolTip
{
    public class PersonalityTooltip : Tooltip
    {
        private Text _titleText;
        private Text _descriptionText;
        private LocalizedText _localizedDescription;

        public CatItemData Cat;

        public bool LevelTooltip;

        void Awake()
        {
            Transform content = transform.SearchForNamedChild("Content");
            _titleText = content.SearchForNamedChild<Text>("Title");
            _descriptionText = content.SearchForNamedChild<Text>("Description");
            _localizedDescription = _descriptionText.GetComponent<LocalizedText>();
        }

        /// <summary>
        /// Text and colour are set before the base call, so the tooltip appears already filled.
        /// </summary>
        public override void  ShowTooltip(Vector2 position)
        {
            UpdateWithCat();
            SetTextColour();
            base.ShowTooltip(position);
        }

        private void SetTextColour()
        {
            _titleText.color = _descriptionText.color = ColourReference.GetColour(ColourEnum.BrownColourText);
        }

        public void UpdateWithCat()
        {
            // With no cat assigned, the text from the previous showing stays and the tooltip is
            // still shown.
            if (Cat == null)
            {
                return;
            }

            if (LevelTooltip == false)
            {
                string title = _localizationManager.GetString("PERSONALITY");
                // Only the first trait is used, so Traits must have at least one entry.
                string localKey = _resourceManager.GetLocalizationKeyFromCatTrait(Cat.Traits[0]);
                string personalityString = _localizationManager.GetString(localKey);
                _titleText.text = title + " : " + personalityString;
                _localizedDescription.SetKeyAndUpdate("PERSONALITY_DESCRIPTION");
            }
            else
            {
                // The level comes from the world's cat instance for this item ID, not from the
                // item data.
                string stickerString = _worldManager.GetCatForItemID(Cat.ID).Level.ToString();
                string levelString = _localizationManager.GetString("LEVEL");
                _titleText.text = levelString + " " + stickerString;
                _localizedDescription.SetKeyAndUpdate("LEVEL_DESCRIPTION");
                // Resetting here means the next ShowTooltip shows the personality view unless
                // LevelTooltip is set again.
                LevelTooltip = false;
            }
        }
    }
}
