/*
 * Salad version of the order card: each added ingredient gets a cloned sprite image and a Needs
 * entry, and setting served makes the salad minigame serve and exit.
 */
using CatCafe.Managers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.Minigame
{
  public class SaladMGOrder : MGOrder
  {
    protected MinigameMakeSalad _minigameMakeSalad;

    protected override void Start()
    {
      base.Start();

      _minigameMakeSalad = GetComponentInParent<MinigameMakeSalad>();
    }

    public override void AddIngredient(int ingredient)
    {
      base.AddIngredient(ingredient);

      if (_usingTransform == null)
      {
        // Falls back to the 2x2 container when no layout was chosen.
        _usingTransform = _contents2x2;
      }

      Image newIngredient = Instantiate(_ingredientSample.gameObject).GetComponent<Image>();
      newIngredient.transform.SetParent(_usingTransform, false);
      newIngredient.sprite = _minigameMakeSalad.IngredientSprites[ingredient];
      newIngredient.gameObject.SetActive(true);
      _ingredients.Add(newIngredient);

      Needs.Add(ingredient);
    }

    private void LateUpdate()
    {
      if (served)
      {
        _minigameMakeSalad.ServeCustomer();
        _minigameMakeSalad.ExitMinigame();
      }

      // Cleared every frame, so each set of served triggers one serve and exit.
      served = false;
    }
  }
}
