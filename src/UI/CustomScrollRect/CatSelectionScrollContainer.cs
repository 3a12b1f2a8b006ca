/*
 * Fills the cat-picker scroll view for a selected customer. Show runs the base Show and then
 * BuildContents, which builds the cat cards before calling the base BuildContents. One card is
 * made per cat, sorted by ascending level. A card is hidden if its cat is busy with a customer or
 * does not meet the customer's wish, which is checked in this order: the first desired trait for a
 * picky customer, then a specific cat ID, then a minimum level. If no free cat meets the wish, a
 * localized status message is set and no cards are made.
 */
using CatCafe.Behaviours;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using System.Linq;
using UnityEngine;
using Zenject;

namespace CatCafe.UI.CustomScrollRect
{
    public class CatSelectionScrollContainer : ScrollRectContainer
    {
        CatCard.Factory _catCardFactory;
        CatManager _catManager;
        CustomerManager _customerManager;
        LocalizationManager _localizationManager;
        DataManager _dataManager;
        ResourceManager _resourceManager;

        [Inject]
        void InitialiseManagers(CatCard.Factory catCardFactory, CatManager catManager, CustomerManager customerManager, LocalizationManager localizationManager, DataManager dataManager, ResourceManager resourceManager)
        {
            _catCardFactory = catCardFactory;
            _catManager = catManager;
            _customerManager = customerManager;
            _localizationManager = localizationManager;
            _dataManager = dataManager;
            _resourceManager = resourceManager;
        }

        public override void Show(BehaviourBase selectedBehaviour, FurnitureType furnitureType = FurnitureType.Normal)
        {
            base.Show(selectedBehaviour, furnitureType);
            BuildContents(selectedBehaviour);
        }

        public override void BuildContents(BehaviourBase selectedBehaviour, FurnitureType furnitureType = FurnitureType.Normal)
        {
            // The selected behaviour must be a CustomerBehaviour. A different type becomes null
            // here, and reading its ItemInstance would then throw.
            BuildCatListForCustomer(selectedBehaviour as CustomerBehaviour);
            base.BuildContents(selectedBehaviour, furnitureType);
        }

        void BuildCatListForCustomer(CustomerBehaviour customerBehaviour)
        {
            var itemType = ItemType.Cats;
            var catInstanceList = _worldManager.GetAllItemsOfType(itemType);

            // With no cats at all, the method sets a status text and builds no cards.
            if (catInstanceList.Count == 0)
            {
                Debug.LogErrorFormat("No items of type {0}", itemType.ToString());
                SetStatusText(_localizationManager.GetString("NO_CATS_FEEDBACK"));
                return;
            }

            // Sorts in ascending level, so the lowest-level cats appear first.
            catInstanceList.Sort((a, b) => (a as CatInstance).Level.CompareTo((b as CatInstance).Level));
            
            var customer = (customerBehaviour.ItemInstance as CustomerInstance);

            // The match checks count only free cats, while cards are built for every cat. The
            // per-card IsInteractingWithCustomer check hides the cats that are busy.
            var allFreeCats = _catManager.GetAllFreeCats();

            // The picky branch returns at its end, so a picky customer never reaches the
            // specific-cat or level checks.
            if (customer.IsPicky)
            {
                // Only the first desired trait is matched. The feedback text names
                // customer.DesiredTraits[0].
                var pickyTrait = _customerManager.GetDesiredTraitsForCustomer(customer)[0];
                var catsWithDesiredTrait = allFreeCats.Where(i => (i.Data as Data.CatItemData).Traits[0] == pickyTrait).Count();

                if (catsWithDesiredTrait == 0)
                {
                    SetStatusText(string.Format(_localizationManager.GetString("NO_CATS_WITH_TRAIT_FEEDBACK"),
                        _localizationManager.GetString(
                            _resourceManager.GetLocalizationKeyFromCatTrait(customer.DesiredTraits[0])
                        ))
                    );
                    return;
                }

                // Every cat gets a card that is parented under ContentHolder. Cats that don't
                // match are deactivated rather than skipped, so hidden cards also live in the
                // content holder.
                foreach (var catInstance in catInstanceList)
                {
                    var catCard = _catCardFactory.Create(catInstance);
                    catCard.transform.SetParent(ContentHolder, false);
                    var catBehaviour = catInstance.Behaviour as CatBehaviour;
                    var cat = (catInstance as CatInstance);
                    
                    if (catBehaviour != null && catBehaviour.IsInteractingWithCustomer)
                    {
                        catCard.gameObject.SetActive(false);
                        continue;
                    }

                    if ((cat.Data as Data.CatItemData).Traits[0] != pickyTrait)
                    {
                        catCard.gameObject.SetActive(false);
                        continue;
                    }
                }

                return;
            }

            if (customer.DesiresSpecificCat)
            {
                var desiredCat = customer.DesiredCatID;
                var catsWithDesiredID = allFreeCats.Where(i => i.ItemID == desiredCat).Count();

                if (catsWithDesiredID == 0)
                {
                    var desiredCatInstance = _dataManager.CatsDB.GetByID(desiredCat);
                    // The cat's Name is used as the localization key for the message.
                    var cat = desiredCatInstance.Name;
                    SetStatusText(string.Format(
                        _localizationManager.GetString("NO_SPECIFIC_CAT_FEEDBACK"), _localizationManager.GetString(cat)));
                    return;
                }

                foreach (var catInstance in catInstanceList)
                {
                    var catCard = _catCardFactory.Create(catInstance);
                    catCard.transform.SetParent(ContentHolder, false);
                    var catBehaviour = catInstance.Behaviour as CatBehaviour;
                    var cat = (catInstance as CatInstance);

                    if (catBehaviour != null && catBehaviour.IsInteractingWithCustomer)
                    {
                        catCard.gameObject.SetActive(false);
                        continue;
                    }

                    if (cat.ItemID != desiredCat)
                    {
                        catCard.gameObject.SetActive(false);
                        continue;
                    }
                }

                return;
            }

            // Cats at or above the desired level qualify. For example, with DesiredLevel 3, cats
            // at level 3 and 5 pass, and a level-2 cat's card is hidden.
            var catsAtDesiredLevel = allFreeCats.Where(i => i.Level >= customer.DesiredLevel).Count();

            if (catsAtDesiredLevel == 0)
            {
                SetStatusText(string.Format(_localizationManager.GetString("NO_CATS_AT_LEVEL_FEEDBACK"),
                    (customerBehaviour.ItemInstance as CustomerInstance).DesiredLevel));
                return;
            }

            foreach (var catInstance in catInstanceList)
            {
                var catCard = _catCardFactory.Create(catInstance);
                catCard.transform.SetParent(ContentHolder, false);
                var catBehaviour = catInstance.Behaviour as CatBehaviour;
                var cat = (catInstance as CatInstance);

                if (catBehaviour != null && catBehaviour.IsInteractingWithCustomer)
                {
                    catCard.gameObject.SetActive(false);
                    continue;
                }

                if (cat.Level < customer.DesiredLevel)
                {
                    catCard.gameObject.SetActive(false);
                    continue;
                }
            }
        }
        
        public override void FinishedAnimatingIn()
        {
            // The drag hint is offered only while GetTotalInteractionCount returns 0.
            if (_worldManager.GetTotalInteractionCount() == 0)
            {
                _hintsManager.DragHint.TryShow();
            }
        }
    }
}
