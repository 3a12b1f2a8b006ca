/*
 * Holds the price tag text. Awake finds Canvas/PriceText under this object, and SetLabelText
 * writes into it.
 */
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
namespace CatCafe.Animators {
  public class PriceTagRenderer : MonoBehaviour {
    private Text _priceText;

    void Awake()
    {
      _priceText = transform.SearchForNamedChild<Text>("Canvas/PriceText");
    }

    public void SetLabelText(string text)
    {
      _priceText.text = text;
    }
  }
}
