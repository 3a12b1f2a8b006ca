/*
 * A tooltip that explains a requirement, either an upgrade item or hearts. Awake finds the title
 * and description texts by child name and colours them once. UpdateWithItem uses the item's name
 * key with a fixed description key. SetupWithHearts uses a fixed title key and writes the hearts
 * text directly, not through a key.
 */
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Localization;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.ToolTip
{
    public class RequirementTooltip : Tooltip
    {
        private Text _titleText;
        private LocalizedText _localizedTitle;
        private Text _descriptionText;
        private LocalizedText _localizedDescription;

        void Awake()
        {
            Transform container = transform.SearchForNamedChild("Content");
            _titleText = container.SearchForNamedChild<Text>("Title");
            _localizedTitle = _titleText.GetComponent<LocalizedText>();

            _descriptionText = container.SearchForNamedChild<Text>("Description");
            _localizedDescription = _descriptionText.GetComponent<LocalizedText>();

            SetColours();
        }

        private void SetColours()
        {
            _titleText.color = _descriptionText.color = ColourReference.GetColour(ColourEnum.BrownColourText);
        }

        public void UpdateWithItem(UpgradeItemProxy itemProxy)
        {
            // The proxy's id is looked up in the upgrade item database, and the item's Name is
            // used as a localisation key.
            CatUpgradeItemData itemData = _dataManager.CatUpgradeItemDB.GetByID(itemProxy.id);

            _localizedTitle.SetKeyAndUpdate(itemData.Name);
            _localizedDescription.SetKeyAndUpdate("ITEM_ACQUISITION_DESCRIPTION");
        }

        public void SetupWithHearts()
        {
            _localizedTitle.SetKeyAndUpdate("HEART_PLURAL");
            string hearts = _localizationManager.GetString("CURRENCY_TOOLTIP_DEFAULT_HEARTS_POINT2");
            // Assigning text directly leaves the LocalizedText description key unchanged, so that
            // component could later overwrite this text.
            _descriptionText.text = hearts;
        }
    }
}
