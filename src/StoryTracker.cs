/*
 * Shows a row of story dots: the first child Image is cloned as a template and hidden, SetLength
 * adds that many active copies, and SetActiveStory highlights one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StoryTracker : MonoBehaviour
{
    public List<Image> Dots = new List<Image>();
    public Color HighlightedColour;
    public Color DefaultColour;

    private Image Dot;
    private void Awake()
    {
        Dot = GetComponentInChildren<Image>();
        Dot.gameObject.SetActive(false);
    }
    public void SetLength(int length)
    {
        for (int i = 0; i < length; i++)
        {
            var _dot = Instantiate(Dot, transform);
            Dots.Add(_dot);
            _dot.gameObject.SetActive(true);
        }
    }
    public void SetActiveStory(int storyIndex)
    {
        foreach (Image dot in Dots)
        {
            dot.color = DefaultColour;
        }
        // An index past the end leaves every dot in the default colour.
        if (storyIndex >= Dots.Count) return;
        Dots[storyIndex].color = HighlightedColour;
    }
}
