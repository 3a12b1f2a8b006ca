/*
 * Order card for the coffee minigame: each ingredient added is recorded in Needs and shown as a
 * copy of a sample icon. A served flag raised by the dragged drink is turned into serving the
 * customer and closing the minigame.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CatCafe.Instances;
using CatCafe.Managers;

namespace CatCafe.UI.Minigame
{
    public class CoffeeMGOrder : MGOrder
    {
        protected MinigameMakeCoffee _minigameMakeCoffee = null;

        #region Lifecycle

        protected override void Start()
        {
            base.Start();

            //Get managers
            _minigameMakeCoffee = GetComponentInParent<MinigameMakeCoffee>();
        }

        /// <summary>
        /// Adds an ingredient to the order.
        /// </summary>
        /// <param name="ingredient">The ingredient to add.</param>
        public override void AddIngredient(int ingredient)
        {
            base.AddIngredient(ingredient);

            if (_usingTransform == null)
            {
                _usingTransform = _contents2x2;
            }

            Image toInstantiate = Instantiate(_ingredientSample.gameObject).GetComponent<Image>();
            // Passing false for worldPositionStays keeps the copy's local layout values inside the
            // contents area instead of its world position.
            toInstantiate.transform.SetParent(_usingTransform, false);
            // The ingredient number indexes straight into the minigame's sprite list.
            toInstantiate.sprite = _minigameMakeCoffee.IngredientSprites[ingredient];
            toInstantiate.gameObject.SetActive(true);

            _ingredients.Add(toInstantiate);
            Needs.Add(ingredient);
        }
        #endregion

        //MARK: Update

        private void LateUpdate()
        {
            // served works as a one-frame signal: Drink sets it on release, this serves the
            // customer and exits, and the reset below clears it every frame.
            if (served.Equals(true))
            {
                _minigameMakeCoffee.ServeCustomer();
                _minigameMakeCoffee.ExitMinigame();
            }

            served = false;
        }
    }
}
