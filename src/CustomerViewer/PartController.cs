/*
 * Backs one row of the part picker. It holds an index into the database parts of SlavePartType,
 * cycles it with the two arrow buttons, fades the hide button while the part is hidden, and shows
 * the selected part's ID and alias. PartIndex -1 means hidden, and _storedIndex keeps the index to
 * restore. Every user change is reported to CustomerViewerManager, which reads PartIndex back when
 * rebuilding the outfit.
 */
using System.Collections.Generic;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using CatCafe.Data;

namespace CatCafe.CustomerViewer
{
    public class PartController : MonoBehaviour
    {
        public string SlavePartType;

        [HideInInspector]
        public int PartIndex;
        /// <summary>
        /// Index restored when a hidden part is shown again; it starts at 0.
        /// </summary>
        private int _storedIndex;

        private ChangePartButton _LArrow, _RArrow;
        private Button _hideButton;
        private Image _hideButtonImage;

        private Text _partDescription;
        private bool _partIsActive = true;

        private List<PartItemData> _slaveParts;

        public CustomerViewerManager CustomerViewerManager;

        public CustomerPartData CustomerPartData;

        /// <summary>
        /// Part types that start hidden. The manager also skips these when it seeds the first
        /// outfit.
        /// </summary>
        public static List<string> InitiallyDisabledPartTypes = new List<string>
        {
            "Beards",
            "Skirts",
            "Hats",
            "Socks",
            "Glasses",
            "Belts",
            "Bracelets"
        };

        private void Awake()
        {
            _LArrow = transform.SearchForNamedChild<ChangePartButton>("L_Arrow");
            _RArrow = transform.SearchForNamedChild<ChangePartButton>("R_Arrow");

            _hideButton = transform.SearchForNamedChild<Button>("HideButton");
            _hideButtonImage = _hideButton.GetComponent<Image>();

            _partDescription = transform.SearchForNamedChild<Text>("PartValue");
        }

        private void Start()
        {
            // The list keeps database order, so PartIndex means the same position here as in the
            // manager's lookups.
            _slaveParts = CustomerPartData.CustomerPartsDB.Items.Where(i => i.Type == SlavePartType).ToList();
            if (_slaveParts.Count == 0)
            {
                Debug.LogWarning("No parts found of type: " + SlavePartType);
            }

            // Set handler
            _LArrow.OnPartChanged += HandlePartChanged;
            _RArrow.OnPartChanged += HandlePartChanged;

            if (InitiallyDisabledPartTypes.Contains(SlavePartType))
            {
                SetHideButtonImageActive(false);
                _partIsActive = false;
                // _storedIndex is still 0 at this point, so the first arrow press or toggle shows
                // the type's first part.
                PartIndex = -1;
            }

            UpdatePartDescription();
        }

        private void HandlePartChanged(int delta)
        {
            // While the part is hidden, an arrow press only restores the stored index and ignores
            // the delta.
            if (!_partIsActive)
            {
                // set back to origin value
                PartIndex = _storedIndex;
                _partIsActive = true;
            }
            else
            {
                // Wraps at both ends: with 5 parts, index 4 plus 1 gives 0, and index 0 minus 1
                // gives 4.
                int newIndex = PartIndex + delta;
                if (newIndex >= _slaveParts.Count)
                {
                    newIndex = 0;
                }
                if (newIndex < 0)
                {
                    newIndex = _slaveParts.Count - 1;
                }
                PartIndex = newIndex;
            }

            SetHideButtonImageActive(true);
            UpdatePartDescription();

            CustomerViewerManager.OnPartValueChanged(this);
        }

        /// <summary>
        /// Showing restores _storedIndex. Hiding first saves PartIndex into _storedIndex and then
        /// sets PartIndex to -1. Pass false for shouldUpdateComponents when the caller is already
        /// rebuilding the outfit.
        /// </summary>
        public void SetPartActive(bool active, bool shouldUpdateComponents = true)
        {
            _partIsActive = active;
            if (active)
            {
                SetHideButtonImageActive(true);
                PartIndex = _storedIndex;
            }
            else
            {
                SetHideButtonImageActive(false);
                _storedIndex = PartIndex;
                PartIndex = -1;
            }

            UpdatePartDescription();

            if (shouldUpdateComponents)
                CustomerViewerManager.UpdateComponents();
        }

        public void HandleTogglePart()
        {
            SetPartActive(!_partIsActive);
        }

        private void SetHideButtonImageActive(bool active)
        {
            Color color = _hideButtonImage.color;
            if (active)
            {
                color.a = 1f;
            }
            else
            {
                // A hidden part is shown by fading the hide button to 30% opacity.
                color.a = 0.3f;
            }
            _hideButtonImage.color = color;
        }

        public void SetStoredAndCurrentIndex(int newIndex)
        {
            PartIndex = _storedIndex = newIndex;
        }

        public void UpdatePartDescription()
        {
            // _slaveParts is only indexed while active, because PartIndex is -1 while hidden.
            if (_partIsActive)
            {
                _partDescription.text = string.Format("ID: {0}  (In Type: {1})\n{2}",
                    _slaveParts[PartIndex].ID,
                    _slaveParts[PartIndex].IdInType,
                    _slaveParts[PartIndex].Alias);
            }
            else
            {
                _partDescription.text = "";
            }
        }
    }
}
