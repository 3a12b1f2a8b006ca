/*
 * Order card for the sundae minigame: each added ingredient is recorded in Needs and shown as a
 * copy of a sample icon. A served flag raised by the dropped glass is turned into serving the
 * customer and closing the minigame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using CatCafe.Instances;
using CatCafe.Managers;

namespace CatCafe.UI.Minigame
{
    public class SundaeMGOrder : MGOrder
    {
        protected MinigameMakeSundae _minigameMakeSundae = null;

        #region Lifecycle

        protected override void Start()
        {
            base.Start();

            //Get managers
            _minigameMakeSundae = GetComponentInParent<MinigameMakeSundae>();
        }

        /// <summary>
        /// Adds an ingredient to the sundae.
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
            // Passing false for worldPositionStays keeps the copy's local layout inside the
            // contents area; its sprite comes from the minigame's list, indexed by ingredient
            // number.
            toInstantiate.transform.SetParent(_usingTransform, false);
            toInstantiate.sprite = _minigameMakeSundae.IngredientSprites[ingredient];
            toInstantiate.gameObject.SetActive(true);

            _ingredients.Add(toInstantiate);
            Needs.Add(ingredient);
        }
        #endregion

        //MARK: Update

        void LateUpdate()
        {
            // served works as a one-frame signal: IcecreamGlass sets it on release, this serves
            // and exits, and the reset below clears it every frame.
            if (served.Equals(true))
            {
                _minigameMakeSundae.ServeCustomer();
                _minigameMakeSundae.ExitMinigame();
            }

            served = false;
        }
    }
}
