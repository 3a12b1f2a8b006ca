/*
 * An IRenderer for the world boundary in which each member throws NotImplementedException when
 * called. Code that holds this object as an IRenderer must not invoke any of its members, and
 * placement of the boundary is handled by WorldBoundaryBehaviour instead.
 */
using System;
using CatCafe.Enums;
using UnityEngine;

namespace CatCafe.Animators {
  public class WorldBoundaryRenderer : MonoBehaviour, IRenderer {
    public AnimationMode GetCurrentMode()
    {
      throw new NotImplementedException();
    }

    public Vector2 GetRendererSize()
    {
      throw new NotImplementedException();
    }

    public void PlayAnimationOneShot(string animation)
    {
      throw new NotImplementedException();
    }

    public void QueueAnimation(string animation)
    {
      throw new NotImplementedException();
    }

    public void ResetRendererTint()
    {
      throw new NotImplementedException();
    }

    public void SetAnimation(string animation)
    {
      throw new NotImplementedException();
    }

    public void SetAnimationSpeedModifier(float modifier)
    {
      throw new NotImplementedException();
    }

    public void SetAnimatorOffset(Vector2 offset)
    {
      throw new NotImplementedException();
    }

    public void SetFaceLeft(bool faceLeft)
    {
      throw new NotImplementedException();
    }

    public void SetMode(AnimationMode mode)
    {
      throw new NotImplementedException();
    }

    public void SetRendererTint(Color color)
    {
      throw new NotImplementedException();
    }

    public void SetResourcePath(string path)
    {
      throw new NotImplementedException();
    }

    public void SetSortingLayer(string sortingLayer)
    {
      throw new NotImplementedException();
    }
  }
}
