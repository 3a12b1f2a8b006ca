// Stand-in for TextMesh Pro (namespace TMPro): a plain text component. The game imports the namespace
// but sets nothing on it, so the stand-in holds nothing.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
    }
}
