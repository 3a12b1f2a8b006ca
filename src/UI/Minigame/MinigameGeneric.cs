/*
 * A simple result panel with one text label and one button. When Zenject injects it, it collects
 * every child Text keyed by its GameObject name and takes the first child Button. Start wires that
 * button to close the minigame through MinigameManager. The nested Factory builds the panel,
 * stores the message and writes it into the "MinigameText" label.
 */
using Zenject;
using CatCafe.Managers;
using UnityEngine.UI;
using System.Collections.Generic;
using CatCafe.Instances;
using UnityEngine;

namespace CatCafe.UI.Minigame 
{
    public class MinigameGeneric : MonoBehaviour
    {
        private MinigameManager _minigameManager;

        public bool UpgradeEnabled;
        public bool ButtonEnabled = true;

        private Dictionary<string, Text> _labels;
        private Button _okayButton;

        private string _gameText;

        [Inject]
        public void Initialise(MinigameManager minigameManager)
        {
            _minigameManager = minigameManager;
            _labels = new Dictionary<string, Text>();
            // Takes the first Button found among the children, so the panel is expected to hold a
            // single button.
            _okayButton = GetComponentInChildren<Button>();

            foreach (var label in GetComponentsInChildren<Text>())
            {
                // Keys are GameObject names. Two Text children with the same name make
                // Dictionary.Add throw an ArgumentException.
                _labels.Add(label.name, label);
            }
        }

        void Start()
        {
            // Initialise must have run first, because _okayButton is only set there.
            _okayButton.onClick.AddListener(TaskOnClick);
        }

        void TaskOnClick()
        {
            // Passes true to DestroyMinigame whenever the panel's button is clicked.
            _minigameManager.DestroyMinigame(true);
        }

        public void UpdateStrings()
        {
            SetLabelByKey("MinigameText", _gameText);
        }

        public void SetLabelByKey(string key, string text)
        {
            // The dictionary indexer throws KeyNotFoundException if no child Text carries this
            // name. The same applies to the colour setter below.
            _labels[key].text = text;
        }

        public void SetLabelColorByKey(string key, Color color)
        {
            _labels[key].color = color;
        }

        public class Factory : Factory<MinigameGeneric>
        {
            [Inject]
            public void Initialise()
            {

            }

            public MinigameGeneric Create(string gameText, CustomerInstance instance)
            {
                // Relies on the base Zenject factory having run Initialise, so _labels is filled
                // before UpdateStrings reads it.
                var minigameGeneric = base.Create();

                minigameGeneric._gameText = gameText;
                minigameGeneric.UpdateStrings();

                return minigameGeneric;
            }
        }
    }
}
