/*
 * Shows help for one goal: SetGoalType records which goal, and CreateHelpModal queues that goal's
 * help dialogue with no dismiss handler, then raises the tutorial controller's help-opened
 * delegate.
 */
using UnityEngine;
using CatCafe.Enums;
using Zenject;
using CatCafe.Managers;
using CatCafe.UIControllers;

public class GoalHelpButton : MonoBehaviour {

    private ModalDialogueManager _modalManager;
    private TutorialUIController _tutorialController;
    /// <summary>
    /// Keeps the enum's default value until SetGoalType is called.
    /// </summary>
    private GoalType _type;

    [Inject]
    void Initialise(ModalDialogueManager modalManager, TutorialUIController tutorialController)
    {
        _modalManager = modalManager;
        _tutorialController = tutorialController;
    }

    public void CreateHelpModal()
    {
        _modalManager.CreateGoalHelpModalDialogue(_type, null);
        _tutorialController.OnTutorialHelpOpened.Invoke();
    }

    public void SetGoalType(GoalType goalType)
    {
        _type = goalType;   
    }
}
