/*
 * Drives the customer viewer scene by keeping the list of part instances the preview customer
 * wears and handing it to a ViewerMixAndMatch that re-skins the Spine figure. The list is rebuilt
 * either from the PartController set or from a JSON string. Each rebuild resets the mix-and-match,
 * refills _currentComponents, points the mix-and-match at that same list, calls Apply and then
 * UpdateClashList. UpdateClashList writes clashing parts as text rows under ClashContents.
 * Controllers call OnPartValueChanged and UpdateComponents, and string input pushes indices back
 * into the controllers.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using CatCafe.Managers;
using Spine.Unity;
using System.Linq;
using CatCafe.Data;
using CatCafe.Instances;
using Runaway.Extensions;

namespace CatCafe.CustomerViewer
{
    public class CustomerViewerManager : MonoBehaviour
    {
        public Transform ControllerContents;
        public Transform ClashContents;
        public SimpleCustomerAnimator ViewCustomer;

        public CustomerPartData CustomerPartData;

        /// <summary>
        /// Built in Awake with a new ResourceManager. Its Components field is pointed at
        /// _currentComponents, so clearing or refilling that list changes what the next Apply
        /// reads.
        /// </summary>
        private ViewerMixAndMatch _mixAndMatch;
        private List<CustomerComponentInstance> _currentComponents;
        private List<PartController> _partControllers;
        /// <summary>
        /// Every clash array of every worn part, rebuilt from scratch on each UpdateClashList call.
        /// </summary>
        private List<string[]> _clashList;
        /// <summary>
        /// Clash arrays grouped by the Alias of the part that declares them. Parts with the same
        /// alias share one list.
        /// </summary>
        private Dictionary<string, List<string[]>> _partNamesToClashes;

        /// <summary>
        /// Inactive template row; every clash row is an instantiated copy of it.
        /// </summary>
        private Text _clashText;

        private void Awake()
        {
            _mixAndMatch = new ViewerMixAndMatch(ViewCustomer, CustomerPartData, new ResourceManager());
            _currentComponents = new List<CustomerComponentInstance>();
            // Controllers are collected once here, so ones added under ControllerContents later
            // are not queried.
            _partControllers = ControllerContents.GetComponentsInChildren<PartController>().ToList();
            _clashList = new List<string[]>();
            _partNamesToClashes = new Dictionary<string, List<string[]>>();

            _clashText = ClashContents.SearchForNamedChild<Text>("Clash");
        }

        void Start()
        {
            // The animator is set up before the idle animation is set and before the first Apply
            // runs.
            ViewCustomer.SetupSimpleAnimator();
            _mixAndMatch.Components = _currentComponents;
            ViewCustomer.SetAnimation("Idle");
            _clashText.gameObject.SetActive(false);

            InitializeComponents();
        }

        // For UI update calls
        public void OnPartValueChanged(PartController controller)
        {
            // What component type did this one have before?
            PartItemData type = CustomerPartData.CustomerPartsDB.Items.Where(i => i.Type == controller.SlavePartType).ToList()[controller.PartIndex];
            // The component being replaced is found by its part's Type. If several share that
            // type, the loop keeps the last match, and only that one is removed.
            CustomerComponentInstance oldInstance = null;
            foreach (CustomerComponentInstance component in _currentComponents)
            {
                if (CustomerPartData.CustomerPartsDB.Items.Where(i => i.ID == component.PartID).FirstOrDefault().Type == controller.SlavePartType)
                {
                    oldInstance = component;
                }
            }

            // Data Stuff
            if (oldInstance != null) _currentComponents.Remove(oldInstance);
            // UpdateComponents then clears the list and rebuilds it from every controller's
            // PartIndex.
            _currentComponents.Add(new CustomerComponentInstance(type.ID));

            // Actual Updating
            UpdateComponents();
        }

        public void OnPartSetDisplay(string partType, bool display)
        {
        }

        /// <summary>
        /// Seeds the list from controllers whose type is not in InitiallyDisabledPartTypes, using
        /// each one's current PartIndex. Unlike UpdateComponents, it neither resets the
        /// mix-and-match nor clears the list first.
        /// </summary>
        public void InitializeComponents()
        {
            foreach (PartController controller in _partControllers)
            {
                if (!PartController.InitiallyDisabledPartTypes.Contains(controller.SlavePartType))
                {
                    PartItemData type = CustomerPartData.CustomerPartsDB.Items.Where(i => i.Type == controller.SlavePartType).ToList()[controller.PartIndex];
                    _currentComponents.Add(new CustomerComponentInstance(type.ID));
                }
            }

            _mixAndMatch.Components = _currentComponents;
            _mixAndMatch.Apply();

            UpdateClashList();
        }

        /// <summary>
        /// Query controllers for selected part values. Used when changing outfit parts externally to controllers.
        /// </summary>
        public void UpdateComponents()
        {
            // Reset Animator
            _mixAndMatch.Reset();
            _currentComponents.Clear();

            // Add Current Components
            foreach (PartController controller in _partControllers)
            {
                // PartIndex -1 marks a hidden part, so hidden controllers add nothing to the
                // outfit.
                if (controller.PartIndex != -1)
                {
                    PartItemData type = CustomerPartData.CustomerPartsDB.Items.Where(i => i.Type == controller.SlavePartType).ToList()[controller.PartIndex];
                    _currentComponents.Add(new CustomerComponentInstance(type.ID));
                }
            }

            // Update Mixes
            _mixAndMatch.Components = _currentComponents;
            _mixAndMatch.Apply();

            UpdateClashList();
        }

        /// <summary>
        /// Set up components
        /// </summary>
        /// <param name="componentString">component array/list</param>
        public void UpdateComponents(string componentString)
        {
            // Input starting with '[' or '/' is wrapped as an object with an Items field before
            // being passed to JsonHelper.FromJson; for example, [{...}] becomes {"Items":[{...}]}.
            if (componentString[0] == '/' || componentString[0] == '[')
            {
                string preString = "{\"Items\":";
                string postString = "}";
                componentString = string.Format("{0}{1}{2}",
                    preString,
                    componentString,
                    postString);
            }
            Debug.Log(string.Format("Displaying parts: {0}", componentString));

            IList<CustomerComponentInstance> collectedComponents = JsonHelper.FromJson<CustomerComponentInstance>(componentString);

            // An empty result leaves the current outfit, the controllers and the clash rows
            // untouched.
            if (collectedComponents.Any())
            {
                // Reset Animator
                _mixAndMatch.Reset();
                _currentComponents.Clear();

                // Cache which types are still in the set
                List<string> types = new List<string>();

                // Query all controllers for new values
                foreach (CustomerComponentInstance component in collectedComponents)
                {
                    // Each incoming part is looked up by ID. Its position among database items of
                    // the same type becomes the controller's index, which matches how PartIndex is
                    // resolved in the other methods.
                    PartItemData part = CustomerPartData.CustomerPartsDB.Items.FirstOrDefault(i => i.ID == component.PartID);
                    string partType = part.Type;
                    types.Add(partType);

                    List<PartItemData> parts = CustomerPartData.CustomerPartsDB.Items.Where(i => i.Type == partType).ToList();
                    PartController controller = _partControllers.FirstOrDefault(i => i.SlavePartType == partType);
                    // Components whose type has no controller are left out of the outfit, but
                    // their type is still recorded in types.
                    if (controller != null && parts != null)
                    {
                        controller.SetStoredAndCurrentIndex(parts.IndexOf(part));
                        controller.UpdatePartDescription();
                        _currentComponents.Add(component);
                    }
                }

                // Update Mixes
                _mixAndMatch.Components = _currentComponents;
                _mixAndMatch.Apply();

                UpdateClashList();

                // Disable any contollers that are not part of the input
                foreach (PartController controller in _partControllers)
                {
                    // Passing false stops SetPartActive from calling UpdateComponents(), which
                    // would rebuild the outfit from controller indices instead of the parsed list.
                    // Controllers whose type was absent from the input are hidden, so their
                    // PartIndex becomes -1.
                    controller.SetPartActive(types.Contains(controller.SlavePartType), false);
                }
            }
        }

        /// <summary>
        /// Rebuilds the clash data and warning rows for the current outfit. A clash array fires
        /// against a part when every tag in it appears in that part's TagList: {A, B} fires for a
        /// part tagged A, B and C, but not for one tagged only A. An empty array matches every
        /// part. Each hit adds a row "&lt;part alias&gt; clashed with &lt;declaring alias&gt;", and
        /// a part's own arrays are checked against it as well.
        /// </summary>
        private void UpdateClashList()
        {
            // clear lists
            _clashList = new List<string[]>();
            _partNamesToClashes = new Dictionary<string, List<string[]>>();

            // Destroy clash texts
            foreach (Text text in ClashContents.GetComponentsInChildren<Text>())
            {
                // The template row named Clash is kept; every earlier clash row is destroyed.
                if (text.gameObject.name != "Clash")
                {
                    Destroy(text.gameObject);
                }
            }

            // Find all clashes for active parts
            foreach (CustomerComponentInstance component in _currentComponents)
            {
                PartItemData partType = CustomerPartData.CustomerPartsDB.Items.Where(i => i.ID == component.PartID).FirstOrDefault();

                // Add to master list in case of clash
                foreach (string[] s in partType.ClashArrays)
                {
                    _clashList.Add(s);

                    // Add to individual clashes
                    if (_partNamesToClashes.ContainsKey(partType.Alias))
                    {
                        _partNamesToClashes[partType.Alias].Add(s);
                    }
                    else
                    {
                        _partNamesToClashes[partType.Alias] = new List<string[]>();
                        _partNamesToClashes[partType.Alias].Add(s);
                    }
                }
            }


            // Check for clashes, display in warning scroller
            foreach (CustomerComponentInstance component in _currentComponents)
            {
                PartItemData ourPart = CustomerPartData.CustomerPartsDB.Items.Where(i =>
                {
                    return i.ID == component.PartID;
                }).FirstOrDefault();

                foreach (KeyValuePair<string, List<string[]>> pair in _partNamesToClashes)
                {
                    foreach (string[] clash in pair.Value)
                    {
                        int reported = 0;
                        foreach (string individualClash in clash)
                        {
                            if (ourPart.TagList.Contains(individualClash))
                            {
                                reported++;
                            }
                        }

                        if (reported == clash.Length)
                        {
                            Text newText = Instantiate(_clashText);
                            newText.transform.SetParent(ClashContents);
                            // SetParent keeps the world scale by adjusting the local scale, so the
                            // local scale is reset to one to match the parent's scaling.
                            newText.transform.localScale = new Vector3(1, 1, 1);
                            newText.text = string.Format("{0} clashed with {1}", ourPart.Alias, pair.Key);
                            newText.gameObject.SetActive(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Animation names that DoRandomCustomerAnimation picks from and plays once.
        /// </summary>
        static readonly List<string> _animationPool = new List<string>
        {
            "Floor_Sit",
            "Level_Up",
            "Pair_Success",
            "Pair_Success_7",
            "Pair_Success_8",
            "Stand_Hold",
            "Stand_Pick_Up",
            "Tap_Wait",
            "Walk"
        };

        public void DoRandomCustomerAnimation()
        {
            ViewCustomer.PlayAnimationOneShot(_animationPool.RandomItem());
            // Idle is queued after the one-shot clip so the customer goes back to idling.
            ViewCustomer.QueueAnimation("Idle");
        }

        /// <summary>
        /// Logs the outfit as JSON. When cupID is not in the list, instances for both cupID and
        /// spoonID are appended to _currentComponents itself, so they remain in the outfit after
        /// logging.
        /// </summary>
        public void LogCustomerDNA()
        {
            string cupID = "197";
            string spoonID = "196";

            bool containsCup = _currentComponents.Any(i =>
            {
                return i.PartID == cupID;
            });

            if (!containsCup)
            {
                _currentComponents.Add(new CustomerComponentInstance(cupID));
                _currentComponents.Add(new CustomerComponentInstance(spoonID));
            }

            string componentString = JsonHelper.ToJson(_currentComponents.ToArray());

            Debug.Log("Current parts:");
            Debug.Log(componentString);
        }

        public void ExitCustomerViewer()
        {
            SceneManager.LoadScene("MainScene");
        }
    }
}
