/*
 * Drives a loading display made of a fill image and a "current / total" counter, both found by
 * child name in Awake. Start resets the counter and hides both. The bar appears on the first
 * SetFillPercent call, and the text only when EnableText(true) is called.
 */
using System;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI
{
    public class LoadingBar : MonoBehaviour
    {
        private Image _loadingBarImage;
        private Text _loadingText;

        private void Awake()
        {
            _loadingBarImage = gameObject.transform.SearchForNamedChild<Image>("FillBar");
            _loadingText = gameObject.transform.SearchForNamedChild<Text>("FileStatus");
        }

        private void Start()
        {
            _loadingText.text = string.Format("0 / 0");
            _loadingBarImage.gameObject.SetActive(false);
            _loadingText.gameObject.SetActive(false);
        }

        public void EnableText(bool active)
        {
            _loadingText.gameObject.SetActive(active);
        }

        public void SetText(int currentIndex, int maxFileNumber)
        {
            _loadingText.text = String.Format("{0} / {1}", currentIndex, maxFileNumber);
        }

        public void SetFillPercent(float percent)
        {
            _loadingBarImage.gameObject.SetActive(true);
            // Image.fillAmount is clamped to 0..1, so pass a fraction: 0.5 fills half the bar.
            _loadingBarImage.fillAmount = percent;
        }
    }
}
