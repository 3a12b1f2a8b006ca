/*
 * Animates a UI image's fill from a start value toward a target, and shows a second "green" image
 * once the target reaches or passes full. A caller runs AnimateProgressBarOverTime as a coroutine
 * and can poll ProgressBarHasFinished. It can also call SkipAnimation to finish the fill tween at
 * once and set a final value.
 */
using System.Collections;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.Effects
{
    public class AnimatedProgressBar : MonoBehaviour
    {
        public Image StaticBar;
        public Image GreenBar;
        public bool ProgressBarHasFinished;

        /// <summary>
        /// Both bars are found by child name, so the prefab must have children named "StaticBar"
        /// and "GreenBar" holding Image components.
        /// </summary>
        private void Awake()
        {
            StaticBar = transform.SearchForNamedChild<Image>("StaticBar");
            GreenBar = transform.SearchForNamedChild<Image>("GreenBar");
        }

        /// <summary>
        /// The fill tween always lasts one second. A target of exactly 1 runs both branches: it
        /// fills to full, then shows the green bar. Above 1 it skips the tween and shows the green
        /// bar at once. Below 1 the green bar stays hidden.
        /// </summary>
        public IEnumerator AnimateProgressBarOverTime(float initialPercentage, float targetPercentage, float animationTime)
        {
            // Hiding the green bar and clearing the flag first lets each run start from a known
            // state, even after an earlier run that ended full.
            GreenBar.gameObject.SetActive(false);
            ProgressBarHasFinished = false;
            StaticBar.fillAmount = initialPercentage;

            if (targetPercentage <= 1)
            {
                StaticBar.fillAmount = initialPercentage;
                yield return StaticBar.DOFillAmount(targetPercentage, 1f).WaitForCompletion();
                ProgressBarHasFinished = true;
            }

            if (targetPercentage >= 1)
            {
                GreenBar.gameObject.SetActive(true);
                ProgressBarHasFinished = true;
            }
        }

        /// <summary>
        /// DOComplete jumps the running fill tween to its end value, and the direct assignment
        /// after it then overrides that with the value the caller asked for.
        /// </summary>
        public void SkipAnimation(float finalPercentage)
        {
            StaticBar.DOComplete();
            StopCoroutine(AnimateProgressBarOverTime(0, 0, 0));
            StaticBar.fillAmount = finalPercentage;
            StaticBar.color = StaticBar.color;
        }
    }
}
