/*
 * Controls a shadow sprite found among the children, setting its size, visibility and opacity.
 * Opacity keeps the colour white, so only alpha changes.
 */
using CatCafe.Behaviours.EntityGroups;
using CatCafe.Enums;
using UnityEngine;
using UnityEngine.EventSystems;
namespace CatCafe.Animators {
  public class ShadowRenderer : MonoBehaviour {

    private SpriteRenderer _renderer;

    void Awake ()
    {
      _renderer = GetComponentInChildren<SpriteRenderer>();
    }

    public void SetSize(Vector2 size)
    {
      _renderer.size = size;
    }

    public void SetOpacity(float opacity)
    {
      _renderer.color = new Color(1, 1, 1, opacity);
    }

    public void SetShadowVisible(bool visible)
    {
      _renderer.enabled = visible;
    }
  }
}
