/*
 * Shows the level-lock label for an expansion. Awake finds a child Canvas and the LevelText under
 * it. SetLabel writes the text, and SetVisible switches the whole canvas on or off.
 * ExpansionLockBehaviour forwards both calls here. Each of the other IRenderer members throws
 * NotImplementedException, so callers holding this as an IRenderer must not use them.
 */
using System;
using CatCafe.Enums;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
namespace CatCafe.Animators {
  public class ExpansionLockRenderer : MonoBehaviour, IRenderer {
    private Canvas _canvas;
    private Text _text;

    void Awake()
    {
      // The canvas is found first because LevelText is searched beneath the canvas, not beneath
      // this transform.
      _canvas = transform.SearchForNamedChild<Canvas>("Canvas");
      _text = _canvas.transform.SearchForNamedChild<Text>("LevelText");
    }

    public void SetLabel(string text)
    {
      _text.text = text;
    }

    public void SetVisible(bool visible)
    {
      // Deactivating the canvas object hides the label along with everything else under that
      // canvas.
      _canvas.gameObject.SetActive(visible);
    }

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
