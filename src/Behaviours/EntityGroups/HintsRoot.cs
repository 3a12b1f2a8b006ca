/*
 * Empty marker component whose transform is used as the parent for hints.
 */
using UnityEngine;

namespace CatCafe.Behaviours.EntityGroups
{
    public class HintsRoot:MonoBehaviour
    {
    }
}
