/*
 * A UI panel that reads comma-separated component IDs from its input field. Clicking Apply passes
 * them to the viewer manager.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine;
using Spine.Unity;
using Spine.Unity.Modules.AttachmentTools;
using Talbefen.Extensions;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Animators;
using CatCafe.Managers;
using CatCafe.Instances;
using CatCafe.Behaviours;

namespace CatCafe.CustomerViewer
{
    public class ProvidedParts : MonoBehaviour
    {
        public CustomerViewerManager ViewerManager;

        private InputField _inputField;
        private Button _applyButton;

        private void Awake()
        {
            // Finds the input field and Apply button by child name.
            _inputField = transform.SearchForNamedChild<InputField>("InputField", false);
            _applyButton = transform.SearchForNamedChild<Button>("Apply", false);
        }

        /// <summary>
        /// Passes the raw text unparsed to UpdateComponents.
        /// </summary>
        public void HandleApplyButtonClicked()
        {
            var commaSeparatedComponentIDs = _inputField.text;
            ViewerManager.UpdateComponents(commaSeparatedComponentIDs);
        }
    }
}
