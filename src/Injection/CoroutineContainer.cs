/*
 * Empty MonoBehaviour; GlobalInstaller creates one on its own new GameObject.
 */
using UnityEngine;

namespace CatCafe.Injection
{
	public class CoroutineContainer : MonoBehaviour
	{
	}
}
