/*
 * Shows the kitten box opened or closed by loading the matching sprite from Resources onto the
 * child SpriteRenderer.
 */
using CatCafe.AI;
using CatCafe.Instances;
using UnityEngine;
namespace CatCafe.Animators {
  public class KittenBoxAnimator : RendererBase {

    public void PlayOpenBoxAnimation()
    {
      SetResourcePath("Sprites/KittenBox/Kitten_Box_Open");
    }

    public void PlayCloseBoxAnimation()
    {
      SetResourcePath("Sprites/KittenBox/Kitten_Box_Closed");
    }
  }
}
