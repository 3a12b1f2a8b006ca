/*
 * A renderer built on a sprite. Awake takes the first child SpriteRenderer. Update re-sorts that
 * renderer every frame from the sprite's bottom edge, so sprites lower on screen draw in front.
 * Sprites are swapped by loading them from Resources, and tint, size, sorting layer and offset act
 * directly on that renderer. GetCurrentMode reports Idle.
 */
using System;
using CatCafe.Enums;
using UnityEngine;

namespace CatCafe.Animators {
  public class RendererBase : MonoBehaviour, IRenderer {
    protected SpriteRenderer _renderer;

    void Awake()
    {
      _renderer = GetComponentInChildren<SpriteRenderer>();
    }

    void Start()
    {
    }

    protected void Update()
    {
      if(_renderer != null) {
        // Sorts by the sprite's bottom edge. For example, at (1, 2) with a half-height of 0.5 the
        // point is (1, 1.5), giving -1500 - 100 = -1600.
        var position = new Vector2(transform.position.x, transform.position.y - _renderer.bounds.extents.y);
        _renderer.sortingOrder = -(int)(position.y*1000f) - (int)(position.x*100f);
      }
    }

    public AnimationMode GetCurrentMode()
    {
      return AnimationMode.Idle;
    }

    public void PlayAnimationOneShot(string animation)
    {
    }

    public void QueueAnimation(string animation)
    {
    }

    public void SetAnimation(string animation)
    {
    }

    public void SetFaceLeft(bool faceLeft)
    {
    }

    public void SetMode(AnimationMode mode)
    {
    }

    public void TransitionToMode(string mode)
    {
    }

    public void SetResourcePath(string path)
    {
      // Resources.Load returns null for a missing path, which leaves the renderer with no sprite.
      _renderer.sprite = Resources.Load<Sprite>(path);
    }

    public Vector2 GetRendererSize()
    {
      // This is the world-space size of the sprite bounds.
      return _renderer.bounds.size;
    }

    public virtual void SetRendererTint(Color color)
    {
      _renderer.color = color;
    }

    public virtual void ResetRendererTint()
    {
      // White is the neutral tint because sprite colour multiplies the texture.
      _renderer.color = Color.white;
    }

    public void SetSortingLayer(string sortingLayer)
    {
      _renderer.sortingLayerName = sortingLayer;
    }

    public void SetAnimationSpeedModifier(float modifier)
    {
      throw new NotImplementedException();
    }

    public void SetAnimatorOffset(Vector2 offset)
    {
      // Sets local position, so the offset is relative to the parent.
      transform.localPosition = offset;
    }

    public void UnsetRendererSprite()
    {
      if(_renderer != null) {
        _renderer.sprite = null;
      }
    }
  }
}
