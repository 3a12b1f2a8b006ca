using UnityEngine;
using UnityEngine.UI;

namespace CatCafe.UI.Minigame
{
    /// <summary>
    /// Physical cat behaviour in the Throw Treat Minigame
    /// </summary>
    public class ThrowTreatMGCat : MonoBehaviour
    {

    }
}
