/*
 * Pin toggle for one cat. Tapping flips the cat's IsPinned flag, which shows as full opacity when
 * pinned and half opacity when not. FadeIn and FadeOut tween to those levels or to hidden. The
 * button starts invisible, and SetCatInstance must be called before the first tap.
 */
using CatCafe.Instances;
using CatCafe.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace CatCafe.Behaviours {
  public class CatPinButton : InteractableBehaviour {
    public SpriteRenderer   SpriteRenderer;

    private CatInstance     _catInstance;
    private bool            _pinned;

    [Inject]
    private CatManager      _catManager;

    void Awake()
    {
      SpriteRenderer = GetComponent<SpriteRenderer>();
    }

    protected override void Start()
    {
      base.Start();
      // Fades out instantly, so the button is hidden until FadeIn.
      SpriteRenderer.DOFade(0, 0);
    }

    public void SetCatInstance(CatInstance catInstance)
    {
      _catInstance = catInstance;
    }

    public override void OnTapStart(PointerEventData data)
    {
      var newColour = SpriteRenderer.color;
      float alpha = 0.5f;
      if(_pinned) {
        _pinned = false;
      } else {
        // A new pin succeeds only while fewer than two cats are pinned. With two already pinned,
        // the tap leaves this cat unpinned at half opacity.
        if(_catManager.GetNumberOfPinnedCats() < 2) {
          alpha = 1;
          _pinned = true;
        }
      }
      _catInstance.IsPinned = _pinned;
      newColour.a = alpha;
      SpriteRenderer.color = newColour;
    }

    public void FadeIn()
    {
      var alpha = _pinned ? 1f : 0.5f;
      SpriteRenderer.DOFade(alpha, 0.5f);
    }

    public void FadeOut()
    {
      SpriteRenderer.DOFade(0, 0.5f);
    }
  }
}
