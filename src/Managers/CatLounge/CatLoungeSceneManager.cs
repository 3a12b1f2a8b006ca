/*
 * Leaves the cat lounge by loading the scene named MainScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CatCafe.Managers.CatLounge
{
    public class CatLoungeSceneManager : MonoBehaviour
    {
        public void LeaveCatLounge()
        {
            SceneManager.LoadScene("MainScene");
        }
    }
}
