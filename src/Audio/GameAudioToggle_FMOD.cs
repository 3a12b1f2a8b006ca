/*
 * An empty MonoBehaviour component that declares no fields or methods.
 */
using UnityEngine;

namespace CatCafe.Audio {
  public class GameAudioToggle_FMOD : MonoBehaviour {
  }
}
