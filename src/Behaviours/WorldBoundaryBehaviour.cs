/*
 * Moves the world boundary to the edge of the unlocked area and keeps its lock label current. It
 * registers with StartableManager in Start. GameStarted then places it from TotalUnlockedArea, and
 * each OnUpdateWorldArea event from ExpansionManager places it again from the new rect.
 * UpdateLockIcon hides the lock when GetNextUnlockLevel returns -1, and otherwise fills the
 * localized LEVEL_LOCK_TEXT format with that level.
 */
using CatCafe.CameraControl;
using CatCafe.Interfaces;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using Zenject;

namespace CatCafe.Behaviours {
  public class WorldBoundaryBehaviour : MonoBehaviour, IGameStartable {
    [Inject]
    private ExpansionManager                _expansionManager;
    [Inject]
    private StartableManager                   _startableManager;
    [Inject]
    private LocalizationManager             _localisationManager;

    private CameraController                _cameraController;
    private ExpansionLockBehaviour    _elb;

    private void Awake()
    {
      // Needs a main camera that carries a CameraController when Awake runs.
      _cameraController = Camera.main.GetComponent<CameraController>();
      _elb = transform.SearchForNamedChild<ExpansionLockBehaviour>("LockBehaviour");
    }

    void Start()
    {
      _startableManager.RegisterForStartup(this);
      _expansionManager.OnUpdateWorldArea += HandleUpdateWorldArea;
    }

    public void GameStarted()
    {
      SetVisibleArea(_expansionManager.TotalUnlockedArea);
      UpdateLockIcon();
    }

    void HandleUpdateWorldArea (Rect area)
    {
      SetVisibleArea(area);
      UpdateLockIcon();
    }

    private void UpdateLockIcon()
    {
      var nextLevel = _expansionManager.GetNextUnlockLevel();
      if(nextLevel == -1) {
        // Nothing in this class shows the lock again once it is hidden here.
        _elb.SetVisible(false);
        return;
      }
      var lockText =  _localisationManager.GetString("LEVEL_LOCK_TEXT");
      // The localized string is used as a format string with the level as its first argument.
      var newText = string.Format(lockText, nextLevel);
      _elb.UpdateLabel(newText);
    }

    public void SetVisibleArea(Rect area)
    {
      var end = area.max;
      var size = _cameraController.GetCameraSize();

      var margin = _expansionManager.CameraMargin;

      // With several expansions unlocked, the boundary sits a margin past the area's right edge. Y
      // is always 0.
      if(_expansionManager.GetNumberOfUnlockedExpansions() > 1) {
        transform.position = new Vector2(end.x + margin, 0);
      } else {
        // With one expansion, x is the area centre plus the camera width value plus half the
        // margin. For example, a centre of 0, size.x of 5 and a margin of 2 give 6.
        transform.position = new Vector2(area.center.x + size.x/1f + margin/2f, 0);
      }
    }
  }
}
