/*
 * Shows pink and orange heart counts with an interaction-time label, and springs them into view
 * with a staggered scale animation. Awake finds the named children, records their starting scales
 * and positions, matches the numbers' sorting layers to their hearts and starts hidden. Showing or
 * hiding goes through SetDisplayWidget to the scale sequence. AlignHearts recentres the pink heart
 * when the orange one is off.
 */
using UnityEngine;
using DG.Tweening;
using Runaway.Extensions;

namespace CatCafe.Animators
{
    public class RewardHeartsRenderer : BehaviourWidget
    {
        public TextMesh BaseHeartsText;
        public TextMesh BonusHeartsText;
        public TextMesh InteractionTimeText;
        public SpriteRenderer PinkHeart;
        public SpriteRenderer OrangeHeart;

        private Vector3 _defaultPinkHeartScale;
        private Vector3 _defaultOrangeHeartScale;
        private Vector3 _defaultInteractionTimeTextScale;
        private Vector3 _defaultPinkHeartLocalPosition;
        private Vector3 _defaultOrangeHeartLocalPosition;

        private void Awake()
        {
            PinkHeart = transform.SearchForNamedChild<SpriteRenderer>("PinkHeart");
            OrangeHeart = transform.SearchForNamedChild<SpriteRenderer>("OrangeHeart");
            BaseHeartsText = PinkHeart.transform.SearchForNamedChild<TextMesh>("BaseHeartQuantity");
            BonusHeartsText = OrangeHeart.transform.SearchForNamedChild<TextMesh>("BonusHeartQuantity");
            InteractionTimeText = transform.SearchForNamedChild<TextMesh>("InteractionTimeText");

            // The defaults are captured before any animation touches them, because the tweens grow
            // back to these scales and AlignHearts restores these positions.
            _defaultPinkHeartScale = PinkHeart.transform.localScale;
            _defaultOrangeHeartScale = OrangeHeart.transform.localScale;
            _defaultInteractionTimeTextScale = InteractionTimeText.transform.localScale;
            _defaultPinkHeartLocalPosition = PinkHeart.transform.localPosition;
            _defaultOrangeHeartLocalPosition = OrangeHeart.transform.localPosition;

            // Each text mesh takes its heart's sorting layer, so the numbers draw in the same
            // layer as the hearts behind them.
            BaseHeartsText.GetComponent<MeshRenderer>().sortingLayerName = PinkHeart.sortingLayerName;
            BonusHeartsText.GetComponent<MeshRenderer>().sortingLayerName = OrangeHeart.sortingLayerName;

            SetWidgetActive(false);
        }

        protected override void SetDisplayWidget(bool active)
        {
            // Nothing runs while this object is inactive in the hierarchy, so toggling it then
            // neither changes visibility nor starts tweens.
            if (gameObject.activeInHierarchy)
            {
                doHeartAppearEffect(active);
            }
        }

        private void doHeartAppearEffect(bool transitionIn)
        {
            PinkHeart.gameObject.SetActive(transitionIn);
            OrangeHeart.gameObject.SetActive(transitionIn);
            InteractionTimeText.gameObject.SetActive(transitionIn);

            if (!transitionIn)
            {
                // reset scales
                PinkHeart.transform.localScale = _defaultPinkHeartScale;
                OrangeHeart.transform.localScale = _defaultOrangeHeartScale;
                InteractionTimeText.transform.localScale = _defaultInteractionTimeTextScale;
            }

            // Each element is flattened to zero height and then grown back to its recorded height.
            PinkHeart.transform.localScale = new Vector3(_defaultPinkHeartScale.x, 0.0f, _defaultPinkHeartScale.z);
            OrangeHeart.transform.localScale = new Vector3(_defaultOrangeHeartScale.x, 0.0f, _defaultOrangeHeartScale.z);
            InteractionTimeText.transform.localScale = new Vector3(_defaultInteractionTimeTextScale.x, 0.0f, _defaultInteractionTimeTextScale.z);

            // Timeline: the pink heart scales from 0 to 0.5 s, then the orange heart and the time
            // label scale together from 0.2 to 0.7 s. OutBack overshoots slightly before settling.
            Sequence seq = DOTween.Sequence();
            seq.Append(
                PinkHeart.transform.DOScaleY(_defaultPinkHeartScale.y, 0.5f).SetEase(Ease.OutBack)
            );
            seq.Insert(0.2f,
                OrangeHeart.transform.DOScaleY(_defaultOrangeHeartScale.y, 0.5f).SetEase(Ease.OutBack)
            );
            seq.Insert(0.2f,
                InteractionTimeText.transform.DOScaleY(_defaultInteractionTimeTextScale.y, 0.5f).SetEase(Ease.OutBack)
            );
        }

        /// <summary>
        /// With both hearts visible, both return to their recorded spots. With only pink visible,
        /// it moves to x 0 under its parent, so a pink heart at (-0.4, 0.1) lands at (0, 0.1).
        /// </summary>
        public void AlignHearts()
        {
            if (OrangeHeart.gameObject.activeSelf)
            {
                PinkHeart.transform.localPosition = _defaultPinkHeartLocalPosition;
                OrangeHeart.transform.localPosition = _defaultOrangeHeartLocalPosition;
            }
            else
            {
                Vector3 newPinkHeartPos = PinkHeart.transform.localPosition;
                newPinkHeartPos.x = 0.0f;
                PinkHeart.transform.localPosition = newPinkHeartPos;
            }
        }

    }
}
