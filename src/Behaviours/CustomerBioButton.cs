/*
 * Opens a customer's biography dialogue when tapped. Once the dialogue is dismissed, it restores
 * the customer's selection if they are still waiting to be served. SetCustomerInstance stores the
 * customer and fills the name, age, region, occupation and paragraph fields that OpenBioDialogue
 * passes on. A tappable flag blocks reopening while a dialogue is up, and the dismiss callback
 * turns it back on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using CatCafe.AI;
using CatCafe.Enums;
using CatCafe.Managers;
using DG.Tweening;
using Zenject;
using Runaway.Extensions;
using CatCafe.Instances;
using CatCafe.Animators;

namespace CatCafe.Behaviours
{
    public class CustomerBioButton : InteractableBehaviour
    {
        /// <summary>
        /// Cleared when a dialogue opens and set again only in OnDismissed, so repeated taps cannot
        /// stack dialogues.
        /// </summary>
        bool _buttonIsTappable = true;

        private ModalDialogueManager _modalDialogueManager;
        private DataManager _dataManager;
        private ResourceManager _resourceManager;
        private CustomerManager _customerManager;
        private CustomerInstance _customerInstance;
        private RandomCustomerInstance _randomCustomerInstance;
        private TextMesh _nameText;
        private ItemSelectionScrollViewManager _scrollViewManager;
        private VIPManager _vipManager;

        private string _name;
        private string _region;
        private string _age;
        private string _occupation;
        private string[] _descriptions;

        [Inject]
        void Initialize(ModalDialogueManager modalDialogueManager, DataManager dataManager, ResourceManager resourceManager,
            CustomerManager customerManager, ItemSelectionScrollViewManager scrollViewManager, VIPManager vipManager)
        {
            _modalDialogueManager = modalDialogueManager;
            _dataManager = dataManager;
            _resourceManager = resourceManager;
            _customerManager = customerManager;
            _scrollViewManager = scrollViewManager;
            _nameText = GetComponentInParent<TextMesh>();
            _vipManager = vipManager;
        }


        /// <summary>
        /// Stores the customer even when no random instance exists yet, but in that case leaves the
        /// text fields as they were, which is null on first use.
        /// </summary>
        public void SetCustomerInstance(CustomerInstance customerInstance)
        {
            _customerInstance = customerInstance;

            if (!customerInstance.HasRandomInstanceGenerated)
                return;

            _randomCustomerInstance = customerInstance.RandomCustomerInstance;
            SetFields();
        }

        public override void OnTapStart(PointerEventData data)
        {
            if (_buttonIsTappable)
                OpenBioDialogue();
        }

        public void OpenBioDialogue()
        {
            // Open bio modal

            // close all targets
            _scrollViewManager.DeselectAllCustomers();

            // VIP customers who should appear as VIP get the dialogue that also takes the
            // description paragraphs, and everyone else gets the plain bio.
            if (_customerManager.VIPCustomerShouldAppearAsVIP(_customerInstance))
            {
                _modalDialogueManager.CreateVIPCustomerBioDialogue(_customerInstance, _name, _region, _age, _occupation, _descriptions, ModalDialogueType.VIPCustomerBio, OnDismissed, 0.35f);
            }
            else
            {
                _modalDialogueManager.CreateCustomerBioDialogue(_customerInstance, _name, _region, _age, _occupation, ModalDialogueType.CustomerBio, OnDismissed, 0.35f);
            }
            _buttonIsTappable = false;
            
        }

        /// <summary>
        /// Runs whether the dialogue was accepted or not. The casts throw if the customer's
        /// behaviour is not a CustomerBehaviour or its AI is not a CustomerAI.
        /// </summary>
        private void OnDismissed(bool accepted)
        {
            // turn customer back on

            CustomerBehaviour customerBehaviour = (CustomerBehaviour)_customerInstance.Behaviour;
            CustomerAI customerAI = (CustomerAI)customerBehaviour.AI;

            // Only a customer still waiting for service is reselected, with its thought bubble
            // focused and its name tag shown. Otherwise the deselection made when the dialogue
            // opened stays in place.
            if (customerAI.CurrentAction == CustomerAction.WaitForService)
            {
                _scrollViewManager.OpenCloseAllWindowsContainer();
                _scrollViewManager.SetTargetCustomer(customerBehaviour);
                customerAI.BehaviourThoughtBubble.SetFocus(true);
                customerBehaviour.NameTag.SetWidgetActive(true);
            }

            _buttonIsTappable = true;
        }

        /// <summary>
        /// VIP customers take paragraphs and age from the VIP manager and get an empty region.
        /// Other customers take region and age from the random instance and get no paragraphs. In
        /// both cases, name and occupation come from the customer manager.
        /// </summary>
        private void SetFields()
        {
            if (_customerInstance.IsVIPInstance)
            {
                _descriptions = _vipManager.GetParagraphsForVIPCustomer(_customerInstance.ItemID);
                _region = "";
                _age = _vipManager.GetAgeForVIPCustomer(_customerInstance.ItemID).ToString();
            }
            else
            {
                _descriptions = new string[0];
                _region = _randomCustomerInstance.Region.ToString();
                _age = _randomCustomerInstance.Age.ToString();
            }

            _name = _customerManager.GetCustomerName(_customerInstance);
            _occupation = _customerManager.GetCustomerOccupation(_customerInstance);
        }

    }
}
