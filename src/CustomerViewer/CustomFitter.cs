/*
 * Resizes the viewer's UI every frame from the current screen size. The parent panel gets the full
 * screen width and 60% of the screen height, the grid cells are derived from this object's own
 * rect, and the objects named "Clashes" and "MiscButtons" are placed below the panel. References
 * are looked up once in Awake, so both named objects must exist by then.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.CustomerViewer
{
    public class CustomFitter : MonoBehaviour
    {
        private GridLayoutGroup _gridLayoutGroup;
        private RectTransform _rectTransform;
        private RectTransform _rootPanel;
        private RectTransform _clashTransform;
        private RectTransform _miscTransform;

        public float PaddingLeft, PaddingRight, PaddingTop, PaddingBottom;

        private void Awake()
        {
            _gridLayoutGroup = GetComponent<GridLayoutGroup>();
            _rectTransform = GetComponent<RectTransform>();
            _rootPanel = transform.parent.GetComponent<RectTransform>();
            _clashTransform = GameObject.Find("Clashes").GetComponent<RectTransform>();
            _miscTransform = GameObject.Find("MiscButtons").GetComponent<RectTransform>();
        }

        private void Update()
        {
            _rootPanel.sizeDelta = new Vector2(Screen.width, Screen.height * 0.6f);
            // The local named height holds the rect's width, and width holds its height. For
            // example, a 600 by 800 rect with padding 10 on every side gives cells of 600/2-20 =
            // 280 by 800/8-20 = 80.
            float height = _rectTransform.rect.width;
            float width = _rectTransform.rect.height;

            float cellWidth = (height / 2f) - PaddingLeft - PaddingRight;
            float cellHeight = (width / 8f) - PaddingTop - PaddingBottom;

            _gridLayoutGroup.cellSize = new Vector2(cellWidth, cellHeight);
            _clashTransform.anchoredPosition = new Vector2(10f, -Screen.height * 0.62f);

            _miscTransform.sizeDelta = new Vector2(_miscTransform.rect.width, Screen.height * 0.3f);
            _miscTransform.anchoredPosition = new Vector2(10f, -Screen.height * 0.62f);
        }
    }
}
