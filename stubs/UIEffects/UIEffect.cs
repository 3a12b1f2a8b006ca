// Stand-in for Coffee.UIEffects: a plain UI effect component. The game imports the namespace but sets
// nothing on it, so the stand-in holds nothing.
using UnityEngine;

namespace Coffee.UIEffects
{
    public class UIEffect : MonoBehaviour
    {
    }
}
