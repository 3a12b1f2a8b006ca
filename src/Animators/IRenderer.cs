using CatCafe.Enums;
using UnityEngine;

namespace CatCafe.Animators
{
    /// <summary>
    /// What an AI drives on the renderer or animator of its behaviour.
    /// </summary>
    public interface IRenderer
    {
        AnimationMode GetCurrentMode();

        void SetMode(AnimationMode mode);

        void SetAnimation(string animation);

        void SetAnimationSpeedModifier(float modifier);

        void SetFaceLeft(bool faceLeft);

        Vector2 GetRendererSize();

        void SetAnimatorOffset(Vector2 offset);

        void SetSortingLayer(string sortingLayer);

        void SetRendererTint(Color color);

        void ResetRendererTint();
    }
}
