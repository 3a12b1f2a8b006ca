/*
 * A Unity component whose tap handler asks the injected GameManager to save before logout; Zenject
 * must call Initialise first.
 */
using CatCafe.Managers;
using UnityEngine;
using Zenject;

public class LogoutButton : MonoBehaviour
{
    private GameManager _gameManager;

    [Inject]
    private void Initialise(GameManager gameManager)
    {
        _gameManager = gameManager;
    }

    public void OnTapLogout()
    {
        Debug.Log("AttemptToSaveGame");
        _gameManager.SaveFromLogout();
    }
}
