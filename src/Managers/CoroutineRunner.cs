/*
 * An empty MonoBehaviour; it adds no members of its own.
 */
using UnityEngine;

namespace CatCafe.Managers
{
    public class CoroutineRunner : MonoBehaviour
    {
    }
}
