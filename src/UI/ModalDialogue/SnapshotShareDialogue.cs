/*
 * Shows a saved snapshot so the player can share or save it: SetModalDialogueFields loads the
 * image file at the SnapshotShareBase's save path into a texture, sizes the photo by camera size,
 * and shows the share-incentive badge when sharing is rewarded. Button handlers forward to the
 * SnapshotUIBehaviour held by the snapshot UI controller. The loaded texture belongs to this panel
 * and is released by CleanupTexture on dismissal or close. GetReferences and
 * SetModalDialogueFields here replace the base versions without calling them, so the base title,
 * description and button handling is not applied.
 */
using CatCafe.Enums;
using CatCafe.Managers;
using CatCafe.SnapshotSharing;
using Runaway.Extensions;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.ModalDialogue 
{
    public class SnapshotShareDialogue : ModalDialoguePanel
    {
        private SnapshotShareBase _base;
        private SnapshotModeUIController _snapshotUIController;
        private ShareIncentiveManager _shareIncentiveManager;

        private Transform _photo;
        private Image _photoImage;
        private LayoutElement _photoLayout;
        private Text _shareToText;
        private Texture2D _photoTexture2D;
        private Sprite _photoSprite;

        /// <summary>
        /// Only the two share-button labels are collected, and SetColours tints them brown once in
        /// Awake.
        /// </summary>
        private List<Text> _buttonLabels = new List<Text>();

        private Transform _incentiveBadge;
        private Text _incentiveAmountText;

        [Inject]
        private void Initialize(SnapshotModeUIController snapshotManager, ShareIncentiveManager shareIncentiveManager)
        {
            _snapshotUIController = snapshotManager;
            _shareIncentiveManager = shareIncentiveManager;
        }

        private void Awake()
        {
            AnimationSpeed = 7f;

            GetReferences();

            SetColours();
        }

        protected override void GetReferences()
        {
            _photo = transform.SearchForNamedChild("Container/Photo", false);
            _photoImage = _photo.SearchForNamedChild<Image>("PhotoImage", false);
            _photoLayout = _photo.GetComponent<LayoutElement>();

            _shareToText = transform.SearchForNamedChild<Text>("Container/ShareTo", false);

            // All paths are relative to this panel; the incentive badge and its amount text are
            // found under the first share button.
            Transform buttonTransform = transform.SearchForNamedChild("Container/ButtonGroup", false);

            _buttonLabels.Add(buttonTransform.transform.SearchForNamedChild<Text>("TwitterButton/ButtonText", false));
            _buttonLabels.Add(buttonTransform.transform.SearchForNamedChild<Text>("FacebookButton/ButtonText", false));

            // Share incentive
            _incentiveBadge = buttonTransform.transform.SearchForNamedChild("TwitterButton/IncentiveBadge", false);
            _incentiveAmountText = _incentiveBadge.SearchForNamedChild<Text>("AmountText", false);
        }

        private void SetColours()
        {
            Color brownText = ColourReference.GetColour(ColourEnum.BrownColourText);

            _shareToText.color = brownText;
            
            for(int i = 0; i < _buttonLabels.Count; i++)
            {
                _buttonLabels[i].color = brownText;
            }
        }

        public override void SetModalDialogueFields(ModalDialogueBase modalDialogue)
        {
            try
            {
                _base = modalDialogue as SnapshotShareBase;
            }
            catch
            {
                throw new UnityException("Tried to create a SnapshotShareDialogue without a SnapshotShareBase.");
            }

            // Removing before adding keeps a single subscription when the same dialogue object is
            // passed in again.
            _base.OnDialogueDismissed -= _base_OnDialogueDismissed;
            _base.OnDialogueDismissed += _base_OnDialogueDismissed;

            Debug.Log(_base.SnapshotSaveLocation);

            byte[] rawFileData = File.ReadAllBytes(_base.SnapshotSaveLocation);
            // LoadImage resizes the texture to the decoded file's own dimensions, replacing
            // 800x418, and true marks it non-readable afterwards.
            _photoTexture2D = new Texture2D(800, 418, TextureFormat.RGB24, false);
            _photoTexture2D.LoadImage(rawFileData, true);

            Vector2 dimensions = (_snapshotUIController.UIBehaviour as SnapshotUIBehaviour).GetPixelDimensionsForCameraSize(_base.CameraSize);
            switch(_base.CameraSize)
            {
                // Portrait falls through to Square, so both use the pixel size the UI behaviour
                // reports, truncated to whole numbers.
                case SnapshotCameraSize.Portrait:

                case SnapshotCameraSize.Square:
                 // do the regular thing
                    _photoLayout.preferredWidth = (int)dimensions.x;
                    _photoLayout.preferredHeight = (int)dimensions.y;
                    break;  


                case SnapshotCameraSize.Large:

                    // The longer side is scaled to 400 and the other keeps the aspect ratio; for
                    // an 800x418 image the factor is 0.5, giving 400x209.
                    float itemWidth = _photoTexture2D.width;
                    float itemHeight = _photoTexture2D.height;

                    float scaleFactor = 0;

                    // https://stackoverflow.com/questions/7290288/algorithm-to-fit-rectangle-into-another
                    if(itemWidth > itemHeight)
                    {
                        scaleFactor = 400.0f / itemWidth;
                    }
                    else
                    {
                        scaleFactor = 400.0f / itemHeight;
                    }

                    itemWidth *= scaleFactor;
                    itemHeight *= scaleFactor;

                    _photoLayout.preferredWidth = itemWidth;
                    _photoLayout.preferredHeight = itemHeight;
                    break;
            }

            // The sprite spans the whole loaded texture, pivots at its centre and uses 100 pixels
            // per unit.
            _photoSprite = Sprite.Create(_photoTexture2D, new Rect(0, 0, _photoTexture2D.width, _photoTexture2D.height), new Vector2(0.5f, 0.5f), 100);
            _photoImage.sprite = _photoSprite;

            // With sharing rewarded the badge shows the reward amount; otherwise it is hidden, so
            // a badge left from an earlier showing does not linger.
            if (_shareIncentiveManager.IsSharingIncentiveActive())
            {
                _incentiveBadge.gameObject.SetActive(true);
                _incentiveAmountText.text = _shareIncentiveManager.GetIncentivisedShareReward().ToString();
            }
            else
            {
                _incentiveBadge.gameObject.SetActive(false);
            }
        }

        private void _base_OnDialogueDismissed(bool accepted)
        {
            CleanupTexture();
        }

        #region Button Handlers
        public void HandleFacebookButtonPressed()
        {
            (_snapshotUIController.UIBehaviour as SnapshotUIBehaviour).FacebookShareHandler();
        }

        public void HandleTwitterButtonPressed()
        {
            (_snapshotUIController.UIBehaviour as SnapshotUIBehaviour).TwitterShareHandler();
        }

        public void HandleDeviceButtonPressed()
        {
            // The device save handler receives the same file path the photo was loaded from.
            Debug.Log(_base.SnapshotSaveLocation);

            (_snapshotUIController.UIBehaviour as SnapshotUIBehaviour).DeviceSaveHandler(_base.SnapshotSaveLocation);
        }

        public void HandleMoreButtonPressed()
        {
            (_snapshotUIController.UIBehaviour as SnapshotUIBehaviour).MoreButtonHandler();
        }
        #endregion

        public override void HandleCloseDialogue()
        {
            // The base call asks the controller to close; the texture is then freed here as well
            // as in the dismissal handler.
            base.HandleCloseDialogue();

            CleanupTexture();
        }

        private void CleanupTexture()
        {
            // The image's sprite is cleared before the texture behind it is destroyed.
            _photoImage.sprite = null;
            Object.Destroy(_photoTexture2D);
        }

    }
}
