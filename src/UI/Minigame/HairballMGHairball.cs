using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.Minigame
{
    public class HairballMGHairball : MonoBehaviour
    {
        MinigameCleanHairball _minigameCleanHairball;
        BoxCollider2D _collider;
        Image image;

        Vector3 mousePos;
        Vector3 lastPos;

        Camera _mainCamera;

        void Start()
        {
            _collider = this.GetComponent<BoxCollider2D>();
            image = this.GetComponent<Image>();
            _minigameCleanHairball = this.GetComponentInParent<MinigameCleanHairball>();

            _mainCamera = Camera.main;
        }

        void Update()
        {
            if (Input.GetMouseButton(0))
            {
                mousePos = _mainCamera.ScreenToWorldPoint(Input.mousePosition);
                // Uses the hairball's depth so the bounds test compares points on the same plane.
                mousePos.z = transform.position.z;

                // A new press starts measuring from where it lands.
                if (Input.GetMouseButtonDown(0))
                    lastPos = mousePos;

                // Only movement inside the hairball counts; a held but still pointer adds nothing.
                if (_collider.bounds.Contains(mousePos) && mousePos != lastPos)
                {
                    //Calculate the amount added to clean amount based on mouse movement
                    _minigameCleanHairball.AddCleanPoints(((Vector2)lastPos - (Vector2)mousePos).magnitude * 5);
                    // Fades as cleaning progresses; a clean ratio of 0.25 gives alpha 0.75.
                    float newAlpha = 1 - _minigameCleanHairball.getCleanRatio();
                    Color newColor = new Color(image.color.r, image.color.g, image.color.b, newAlpha);
                    image.color = newColor;
                }
            }
            // Updated every frame; a new press is measured from its own starting position.
            lastPos = mousePos;
        }
    }
}
