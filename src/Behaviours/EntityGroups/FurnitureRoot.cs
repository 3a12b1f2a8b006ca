/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace CatCafe.Behaviours.EntityGroups
{
	public class FurnitureRoot : MonoBehaviour
	{
	}
}
