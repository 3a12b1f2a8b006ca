/*
 * A UI drop zone whose recycle icon slides in and out with DOTween and grows while the pointer is
 * over it. The box collider is sized to the rect so pointer enter and exit events match the area.
 * IsPointInRecycleArea counts a point only while the pointer is over and the show animation has
 * finished.
 */
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CatCafe.UI
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class RecycleArea : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Local position of the hidden icon, 120 units left of its rest position.
        /// </summary>
        Vector2 _hiddenOffset = new Vector2(-120f, 0f);
        float _animationSpeed = 0.3f;
        float _scaleSpeed = 0.1f;

        float _highlightScale = 1.2f;

        Image _recycleImage;
        BoxCollider2D _boxCollider;
        bool _isPointerOver = false;
        bool _isHidden;

        void Awake()
        {
            _recycleImage = transform.SearchForNamedChild<Image>("RecycleIcon");
            _boxCollider = GetComponent <BoxCollider2D>();

            var areaRect = ((RectTransform)transform).rect;
            // The collider is sized once here; later rect changes are not followed.
            _boxCollider.size = new Vector2(areaRect.width, areaRect.height);

            // Starts hidden with no animation.
            Hide(true);
        }

        public bool IsPointInRecycleArea()
        {
            // _isHidden becomes true at the start of Hide but false only when Show's 0.3 s slide
            // ends. Drops are therefore refused during both slide-in and slide-out.
            return _isPointerOver && !_isHidden;
        }

        public void Hide(bool instant = false)
        {
            if (instant)
            {
                _recycleImage.gameObject.SetActive(false);
            }
            else
            {
                // DOKill stops tweens targeting the transform; SetTarget ties each sequence to it,
                // so a later Show or Hide can stop this one.
                _recycleImage.transform.DOKill();

                var seq = DOTween.Sequence();
                seq.SetTarget(_recycleImage.transform);
                seq.Append(_recycleImage.transform.DOLocalMove(_hiddenOffset, _animationSpeed).SetEase(Ease.InOutSine));
                seq.OnComplete(() =>
                {
                    _recycleImage.gameObject.SetActive(false);
                });
            }

            _isHidden = true;
        }

        public void Show()
        {
            _recycleImage.gameObject.SetActive(true);
            // The icon resets to the hidden offset and normal scale before sliding to local zero
            // over 0.3 s.
            _recycleImage.transform.localPosition = _hiddenOffset;
            _recycleImage.transform.localScale = Vector3.one;
            _recycleImage.transform.DOKill();

            var seq = DOTween.Sequence();
            seq.SetTarget(_recycleImage.transform);
            seq.Append(_recycleImage.transform.DOLocalMove(Vector3.zero, _animationSpeed).SetEase(Ease.InOutSine));
            seq.OnComplete(() =>
            {
                _isHidden = false;
            });
        }

        public void Highlight()
        {
            // Grows to 1.2 times size over 0.1 s; RemoveHighlight returns it to 1.
            _recycleImage.transform.DOScale(_highlightScale, _scaleSpeed);
        }

        public void RemoveHighlight()
        {
            _recycleImage.transform.DOScale(1f, _scaleSpeed);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // The guards stop repeated enter or exit events from restarting the scale tween.
            if (!_isPointerOver)
            {
                Highlight();
            }

            _isPointerOver = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_isPointerOver)
            {
                RemoveHighlight();
            }

            _isPointerOver = false;
        }
    }
}
