/*
 * Base MonoBehaviour for a menu bar button that plays a chalk-erase animation with a cat paw to
 * swap the button icon. Awake finds the display children by name, Zenject injection registers the
 * button for game startup, and subclasses override the empty GameStarted and
 * SetButtonHighlightStatus hooks. The animation coroutine needs Awake to have run first, because
 * it uses the paw, image and particle references that Awake finds.
 */
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;

public class MenuBarButtonDisplayBase : MonoBehaviour, CatCafe.Interfaces.IGameStartable {
    public CatCafe.UIControllers.UIMenuController UIMenuController;
    public CatCafe.UIControllers.UISceneController UISceneController;

    private CatCafe.Managers.ResourceManager _resourceManager;

    private Transform _menuButtonDisplayContents;
    protected GameObject _catPaw;
    protected UnityEngine.UI.Image _buttonImage;
    protected ParticleSystem _ps;

    /// <summary>
    /// Registers with the startable manager so GameStarted can be invoked once the game starts.
    /// </summary>
    [Zenject.Inject]
    protected void Initialise (CatCafe.Managers.ResourceManager resourceManager, CatCafe.Managers.StartableManager startableManager) {
        _resourceManager = resourceManager;
        startableManager.RegisterForStartup(this);
    }

    public virtual void GameStarted () {
    }

    /// <summary>
    /// The contents node is searched for in the whole child tree, and the image, paw and particle
    /// system are then looked up beneath it by name.
    /// </summary>
    public void Awake () {
        _menuButtonDisplayContents = gameObject.transform.SearchForNamedChild("MenuButtonDisplayContents", true);
        _buttonImage = _menuButtonDisplayContents.SearchForNamedChild<UnityEngine.UI.Image>("ButtonImage");
        _catPaw = _menuButtonDisplayContents.SearchForNamedChild("CatPaw").gameObject;
        _ps = _menuButtonDisplayContents.SearchForNamedChild<ParticleSystem>("ParticleSystem");
    }

    public virtual void SetButtonHighlightStatus (bool highlighted) {
    }

    /// <summary>
    /// Paw drops to y -110, particles start, and the paw shakes between +15 and -15 degrees; each
    /// tween lasts 0.15 s, so the icon swap happens after 0.6 s of waited tweens, while the paw
    /// still covers the button.
    /// </summary>
    protected System.Collections.IEnumerator DoEraseChalkAnimation (UnityEngine.Sprite icon) {
        yield return _catPaw.transform.DOLocalMove(new Vector3(0, -110, 0), 0.15f).WaitForCompletion();
        _ps.Play();

        var shakeRotation = new Vector3(0, 0, 15);

        yield return _catPaw.transform.DORotate(shakeRotation, 0.15f).WaitForCompletion();
        yield return _catPaw.transform.DORotate(-shakeRotation, 0.15f).WaitForCompletion();
        yield return _catPaw.transform.DORotate(shakeRotation, 0.15f).WaitForCompletion();

        _buttonImage.sprite = icon;
        // Forces the new icon to 60 by 60 units, whatever the sprite's own size.
        _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 60);
        _buttonImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);

        // The highlight follows whether the linked menu is showing; with no menu linked, the
        // button is shown unhighlighted.
        if (UIMenuController != null) {
            SetButtonHighlightStatus(UIMenuController.IsShowing);
        }
        else {
            SetButtonHighlightStatus(false);
		}

        yield return _catPaw.transform.DORotate(-shakeRotation, 0.15f).WaitForCompletion();
        yield return _catPaw.transform.DORotate(Vector3.zero, 0.15f).WaitForCompletion();

        // Moves the paw back up to its resting height of y -175.
        yield return _catPaw.transform.DOLocalMove(new Vector3(0, -175, 0), 0.15f);
    }
}
