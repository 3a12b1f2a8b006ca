/*
 * A waffle order card. AddIngredient clones the sample image into the contents container, which
 * defaults to _contents2x2. It picks the sprite from the parent MinigameMakeWaffles by ingredient
 * index and records the ingredient in both _ingredients and Needs. LateUpdate turns a set served
 * flag into one serve and exit of the minigame.
 */
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.Minigame
{
    public class WaffleMGOrder : MGOrder
    {
        protected MinigameMakeWaffles _minigameMakeWaffles;

        protected override void Start()
        {
            base.Start();

            // The MinigameMakeWaffles must be a parent of this card, because its sprites and
            // serving calls are used below.
            _minigameMakeWaffles = GetComponentInParent<MinigameMakeWaffles>();
        }

        public override void AddIngredient(int ingredient)
        {
            base.AddIngredient(ingredient);

            if (_usingTransform == null)
            {
                _usingTransform = _contents2x2;
            }

            GameObject g = Instantiate(_ingredientSample.gameObject);
            Image img = g.GetComponent<Image>();
            // Passing false keeps the clone's local layout values when it is put under the
            // container.
            img.transform.SetParent(_usingTransform, false);

            // The ingredient must be a valid index into IngredientSprites.
            img.sprite = _minigameMakeWaffles.IngredientSprites[ingredient];
            img.gameObject.SetActive(true);
            _ingredients.Add(img);
            Needs.Add(ingredient);
        }

        void LateUpdate()
        {
            if (served)
            {
                _minigameMakeWaffles.ServeCustomer();
                _minigameMakeWaffles.ExitMinigame(true);
            }
            // The flag is cleared every frame, so each time served is set it leads to exactly one
            // ServeCustomer and ExitMinigame call.
            served = false;
        }
    }
}
