/*
 * Order card for the smoothie minigame, built on MGOrder. AddIngredient puts an icon from the
 * minigame's IngredientSprites on the card and records the need. LateUpdate turns a served flag,
 * set by the Blender, into serving the customer and leaving the minigame.
 */
using Helpshift;
using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.Minigame
{
    public class SmoothieMGOrder : MGOrder
    {
        protected MinigameMakeSmoothie _minigameMakeSmoothie;

        protected override void Start()
        {
            base.Start();

            _minigameMakeSmoothie = GetComponentInParent<MinigameMakeSmoothie>();
        }

        public override void AddIngredient(int ingredient)
        {
            base.AddIngredient(ingredient);
            // When no container is set, icons go under _contents2x2.
            if (_usingTransform == null)
            {
                _usingTransform = _contents2x2;
            }

            // The sample image is cloned, so ingredient indexes must be valid for
            // IngredientSprites.
            var newobj = Instantiate(_ingredientSample.gameObject).GetComponent<Image>();

            newobj.transform.SetParent(_usingTransform, false);
            newobj.sprite = _minigameMakeSmoothie.IngredientSprites[ingredient];
            newobj.gameObject.SetActive(true);

            _ingredients.Add(newobj);

            Needs.Add(ingredient);
        }

        void LateUpdate()
        {
            if (served)
            {
                _minigameMakeSmoothie.ServeCustomer();
                _minigameMakeSmoothie.ExitMinigame(true);
            }

            // Cleared every frame, so served lasts only until the end of the frame in which it was
            // set.
            served = false;
        }
    }
}
