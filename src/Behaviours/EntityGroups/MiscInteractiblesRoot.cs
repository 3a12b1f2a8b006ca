/*
 * Empty MonoBehaviour that adds no behaviour and only tags its GameObject.
 */
using UnityEngine;

namespace CatCafe.Behaviours.EntityGroups
{
    public class MiscInteractiblesRoot : MonoBehaviour
    {
    }
}
