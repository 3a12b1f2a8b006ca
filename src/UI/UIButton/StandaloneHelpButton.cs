using Helpshift;
using UnityEngine;


namespace CatCafe.UI.UIButton
{
	public class StandaloneHelpButton : MonoBehaviour
	{
	    private const string _faqUrl = "https://support.studio.example/a/obdevik-catcafe";
	    
	    private HelpshiftSdk _help;

	    /// <summary>
	    /// Always opens the FAQ in the browser; _help is not used.
	    /// </summary>
	    public void OpenFAQ()
	    {
	        Debug.LogWarning("Cannot open Helpshift native FAQ on Android yet, opening in browser instead");
	        Application.OpenURL(_faqUrl);
	    }

		public void SetHidden(bool hidden)
		{
			// The parameter is inverted for SetActive, so true hides the button.
			gameObject.SetActive(!hidden);
		}
	}
}
