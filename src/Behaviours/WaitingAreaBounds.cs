/*
 * Subclass of WorldBounds that adds nothing, giving the waiting area a distinct type.
 */
using UnityEngine;

namespace CatCafe.Behaviours
{
    public class WaitingAreaBounds : WorldBounds
    {
    }
}
