/*
 * Starts the first-session coroutine when the game starts, but only while the inventory is still
 * marked first-time. The component registers itself for startup during injection and hosts the
 * coroutine.
 */
using UnityEngine;
using CatCafe.Interfaces;
using CatCafe.Managers;

public class StartOfGameContainer : MonoBehaviour, IGameStartable
{
    StartOfGameManager _startOfGameManager;
    WorldManager _worldManager;

	[Zenject.Inject]
	public void Initialise(
		StartOfGameManager startOfGameManager,
        WorldManager worldManager,
        StartableManager startableManager
   )
	{
        _startOfGameManager = startOfGameManager;
        _worldManager = worldManager;
        startableManager.RegisterForStartup(this);
	}

    public void GameStarted()
    {
        if (_worldManager.GetInventory().firstTimePlaying)
        {
            StartCoroutine(_startOfGameManager.FirstTimeStartingGame());
        }
    }
}
