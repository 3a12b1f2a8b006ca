// Stand-in for UnityEngine.U2D.SpriteAtlas: the art is not here, so an atlas is a blank placeholder
// that answers every name with a blank sprite of that name (a new copy each call, as Unity clones).
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public Sprite GetSprite(string name)
        {
            var sprite = Sprite.Create(null, new Rect(), Vector2.zero);
            sprite.name = name;
            return sprite;
        }
    }
}
