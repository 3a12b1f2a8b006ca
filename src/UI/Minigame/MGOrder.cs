/*
 * Base for a minigame order card: it keeps the ingredient ids an order needs and shows one image
 * per ingredient inside either a 2x2 or a 2x1 container. When CheckOffNeeds is told an ingredient
 * was delivered, it dims and ticks that ingredient's image. Set2x2 or Set2x1 picks the container
 * and clears the lists, so one of them should run before AddIngredient refills AllIngredients;
 * subclasses add the images and Needs entries. AnimateIn and AnimateOut tween the card into and
 * out of view.
 */
using System.Collections.Generic;
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Minigame
{
  public abstract class MGOrder : MonoBehaviour
  {
    //a list of all the ingredients needed in this order
    public List<int> AllIngredients = new List<int>();

    //the images shown for each of the ingredients
    protected List<Image> _ingredients = new List<Image>();

    //use these to check offneeds
    public bool served = false;
    /// <summary>
    /// Ingredient ids still outstanding; each successful CheckOffNeeds call removes one entry.
    /// </summary>
    public List<int> Needs;

    //the transforms for the 2x2 and 2x1 order cards
    protected Transform _contents2x2, _contents2x1;
    protected Transform _usingTransform;

    protected Image _ingredientSample;
    protected RawImage _customerImage;

    protected ParticleSystem _ingredientFeedback;

    protected ResourceManager _resourceManager;
    
    [Inject]
    private void Initialize(ResourceManager resourceManager)
    {
      _resourceManager = resourceManager;
    }
    
    
    private void Awake()
    {
      _contents2x2 = transform.SearchForNamedChild("Contents2x2");
      _contents2x1 = transform.SearchForNamedChild("Contents2x1");

      // The template ingredient image comes from the 2x2 container and is hidden in Start; clones
      // of it fill either layout.
      _ingredientSample = _contents2x2.SearchForNamedChild<Image>("Ingredient");
      _customerImage = transform.parent.GetComponentInChildren<RawImage>();
      _ingredientFeedback = transform.parent.SearchForNamedChild<ParticleSystem>("Table/IngredientFeedback");
    }

    protected virtual void Start()
    {
      _ingredientSample.gameObject.SetActive(false);
    }

    //get rid of any ingredientNeeds that may have popped up if this requirement has been satisfied
    public void CheckOffNeeds(int need)
    {
      // Ids not in Needs, including ones already checked off, are ignored, so a repeated delivery
      // plays no feedback.
      if (Needs.Contains(need))
      {
        Image[] images = _usingTransform.GetComponentsInChildren<Image>();

        _ingredientFeedback.Play();

        //search through all of our ingredients, and find the one that corresponds to the ingredient required by the order
        for (int i = 0; i < AllIngredients.Count; i++)
        {
          // Every slot holding this id is dimmed to alpha 0.3 and ticked, while the Remove below
          // drops only the first matching entry of Needs.
          if (AllIngredients[i] == need)
          {
            Color col = images[i].color;
            col.a = 0.3f;
            _ingredients[i].color = col;

            _ingredients[i].transform.SearchForNamedChild<Image>("Tick").enabled = true;
          }
        }

        Needs.Remove(need);
      }
    }

    public virtual void AddIngredient(int ingredient)
    {
      AllIngredients.Add(ingredient);
    }

    public void Set2x2()
    {
      // Clearing here restarts the order's lists, so ingredients must be added again afterwards.
      AllIngredients.Clear();
      _ingredients.Clear();
      _contents2x1.gameObject.SetActive(false);
      _contents2x2.gameObject.SetActive(true);
      _usingTransform = _contents2x2;
    }

    public void Set2x1()
    {
      AllIngredients.Clear();
      _ingredients.Clear();
      _contents2x1.gameObject.SetActive(true);
      _contents2x2.gameObject.SetActive(false);
      _usingTransform = _contents2x1;
    }

    #region Animations

    public void AnimateOut()
    {
      Sequence s = DOTween.Sequence();
      // Targets are computed when the sequence is built: the card rises 10 units in 0.15 s, drops
      // to y = -200 in 0.25 s, then the customer image moves to y = 32.
      s.Append(transform.DOLocalMove(new Vector2(transform.localPosition.x, transform.localPosition.y + 10), 0.15f)
        .SetEase(Ease.InQuad));
      s.Append(transform.DOLocalMove(new Vector2(transform.localPosition.x, -200), 0.25f).SetEase(Ease.InQuad));
      s.Append(_customerImage.transform
        .DOLocalMove(new Vector2(_customerImage.transform.localPosition.x, 32), 0.25f)
        .SetEase(Ease.InQuad));
    }

    public void AnimateIn()
    {
      Camera main = Camera.main;

      // Starting tilted 15 degrees, the card slides to x = 0, then settles through -10, 5 and 0
      // degrees, 0.1 s each, giving a wobble.
      transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 15f));
      Sequence s = DOTween.Sequence();
      s.Append(transform.DOLocalMoveX(0f, 0.25f));
      s.Append(transform.DORotate(Vector3.back * 10f, 0.1f).SetEase(Ease.InQuad));
      s.Append(transform.DORotate(Vector3.forward * 5f, 0.1f).SetEase(Ease.InQuad));
      s.Append(transform.DORotate(Vector3.zero, 0.1f).SetEase(Ease.InQuad));
    }

    #endregion
  }
}
