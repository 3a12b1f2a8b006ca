/*
 * Holds a throwable treat on a UI platform and plays its exit. DestroyPlatform moves the pivot and
 * anchored position to fixed exit values, shrinks the object to zero over one second, and destroys
 * the GameObject when the tween completes.
 */
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using DG.Tweening;
using CatCafe.Data;
using CatCafe.Managers;

namespace CatCafe.UI.Minigame
{
    public class ThrowableTreatPlatform : MonoBehaviour
    {
        public ThrowableCatTreat ThrowableTreat;
        public Image PlatformBG;
        private Vector2 _preExitAnimationPivot = new Vector2(0.5f, 0.10474f);
        private Vector2 _preExitAnimationPosition = new Vector2(0f, -433f);

        public class Factory : Factory<ThrowableTreatPlatform>
        {
            public ThrowableTreatPlatform Create()
            {
                ThrowableTreatPlatform instance = base.Create();

                return instance;
            }
        }

        #region - - - - - - - Public Methods - - - - - - -

        public void DestroyPlatform()
        {
            var rt = gameObject.GetComponent<RectTransform>();
            // The pivot is set before the position, so the new anchored position is measured from
            // the new pivot and the shrink happens around that point.
            rt.pivot = _preExitAnimationPivot;
            rt.anchoredPosition = _preExitAnimationPosition;

            var seq = DOTween.Sequence();
            // InOutBack overshoots briefly before shrinking to zero, and the destroy waits for the
            // whole tween.
            seq.Append(transform.DOScale(0f, 1f).SetEase(Ease.InOutBack));

            seq.OnComplete(() => {
                GameObject.Destroy(gameObject);
            });
        }
        #endregion
    }
}
