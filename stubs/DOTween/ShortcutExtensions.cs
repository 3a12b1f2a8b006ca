// Replacement for DOTween's shortcut extensions (DG.Tweening): the DO... methods the game calls on
// transforms, rect transforms, graphics, images and sprite renderers. Each makes a tween whose target
// is the object it was called on, so DOKill/DOComplete on that object reach it.
// Part of the DOTween replacement; only the shortcuts the game calls.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener Make<T>(object target, System.Func<T> getter, System.Action<T> setter, T end, float duration,
            System.Func<T, T, float, T> lerp, System.Func<T, T> endFromStart = null)
        {
            return TweenManager.Add(new ValueTweener<T>(target, getter, setter, end, duration, lerp, endFromStart));
        }

        static float Lerp(float a, float b, float t) => a + (b - a) * t;

        static Vector3 Lerp3(Vector3 a, Vector3 b, float t) => Vector3.LerpUnclamped(a, b, t);

        static Vector2 Lerp2(Vector2 a, Vector2 b, float t) => Vector2.LerpUnclamped(a, b, t);

        static Color LerpColor(Color a, Color b, float t) =>
            new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));

        static Vector3 Snap(Vector3 v, bool snapping) =>
            snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;

        static float Snap(float v, bool snapping) => snapping ? Mathf.Round(v) : v;

        /// <summary>The end angles nearest the start, per axis, so the turn takes the short way round.</summary>
        static Vector3 ShortestEnd(Vector3 start, Vector3 end)
        {
            return new Vector3(start.x + Mathf.DeltaAngle(start.x, end.x), start.y + Mathf.DeltaAngle(start.y, end.y),
                start.z + Mathf.DeltaAngle(start.z, end.z));
        }

        // ---- Transform ----

        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(t, () => t.position, v => t.position = Snap(v, snapping), endValue, duration, Lerp3);
        }

        public static Tweener DOMoveX(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return Make(t, () => t.position.x, x => { var p = t.position; p.x = Snap(x, snapping); t.position = p; },
                endValue, duration, Lerp);
        }

        public static Tweener DOMoveY(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return Make(t, () => t.position.y, y => { var p = t.position; p.y = Snap(y, snapping); t.position = p; },
                endValue, duration, Lerp);
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(t, () => t.localPosition, v => t.localPosition = Snap(v, snapping), endValue, duration, Lerp3);
        }

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return Make(t, () => t.localPosition.x,
                x => { var p = t.localPosition; p.x = Snap(x, snapping); t.localPosition = p; }, endValue, duration, Lerp);
        }

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration, bool snapping = false)
        {
            return Make(t, () => t.localPosition.y,
                y => { var p = t.localPosition; p.y = Snap(y, snapping); t.localPosition = p; }, endValue, duration, Lerp);
        }

        /// <summary>Moves by an offset, adding only its own change each frame, so several can run together.</summary>
        public static Tweener DOBlendableMoveBy(this Transform t, Vector3 byValue, float duration)
        {
            Vector3 applied = Vector3.zero;
            return Make(t, () => applied = Vector3.zero, v => { t.position += v - applied; applied = v; }, byValue,
                duration, Lerp3);
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return Make(t, () => t.localScale, v => t.localScale = v, endValue, duration, Lerp3);
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration)
        {
            return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleX(this Transform t, float endValue, float duration)
        {
            return Make(t, () => t.localScale.x, x => { var s = t.localScale; s.x = x; t.localScale = s; }, endValue,
                duration, Lerp);
        }

        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
        {
            return Make(t, () => t.localScale.y, y => { var s = t.localScale; s.y = y; t.localScale = s; }, endValue,
                duration, Lerp);
        }

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Make(t, () => t.eulerAngles, v => t.eulerAngles = v, endValue, duration, Lerp3,
                start => ShortestEnd(start, endValue));
        }

        public static Tweener DOLocalRotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Make(t, () => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration, Lerp3,
                start => ShortestEnd(start, endValue));
        }

        /// <summary>Swings the local rotation by <paramref name="punch"/> and back, <paramref name="vibrato"/>
        /// half-swings that die down; the swings back past the start are scaled by <paramref name="elasticity"/>.</summary>
        public static Tweener DOPunchRotation(this Transform t, Vector3 punch, float duration, int vibrato = 10,
            float elasticity = 1f)
        {
            return Make(t, () => t.localEulerAngles, v => t.localEulerAngles = v, Vector3.zero, duration,
                (start, _, p) =>
                {
                    float f = (1 - p) * Mathf.Sin(p * vibrato * Mathf.PI);
                    if (f < 0) f *= elasticity;
                    return p >= 1 ? start : start + punch * f;
                });
        }

        /// <summary>Shakes the local position by up to <paramref name="strength"/> on x and y, dying down, and
        /// ends where it began.</summary>
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1f)
        {
            // A new random offset is drawn on every frame, so how often it shakes follows the
            // frame rate; DOTween's DOShakePosition instead takes a vibrato count, 10 by default,
            // that sets how many shakes there are.
            return Make(t, () => t.localPosition, v => t.localPosition = v, Vector3.zero, duration,
                (start, _, p) => p >= 1
                    ? start
                    : start + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) * (strength * (1 - p)));
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.ForTarget(target, t => t.Kill(complete));
        }

        public static int DOComplete(this Component target)
        {
            return TweenManager.ForTarget(target, t => t.Complete());
        }

        // ---- RectTransform ----

        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(t, () => t.anchoredPosition, v => t.anchoredPosition = snapping ? (Vector2)Snap(v, true) : v,
                endValue, duration, Lerp2);
        }

        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration, bool snapping = false)
        {
            return Make(t, () => t.anchoredPosition.x,
                x => { var p = t.anchoredPosition; p.x = Snap(x, snapping); t.anchoredPosition = p; }, endValue, duration,
                Lerp);
        }

        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration, bool snapping = false)
        {
            return Make(t, () => t.anchoredPosition.y,
                y => { var p = t.anchoredPosition; p.y = Snap(y, snapping); t.anchoredPosition = p; }, endValue, duration,
                Lerp);
        }

        public static Tweener DOSizeDelta(this RectTransform t, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(t, () => t.sizeDelta, v => t.sizeDelta = snapping ? (Vector2)Snap(v, true) : v, endValue,
                duration, Lerp2);
        }

        // ---- Graphic (Image, Text, RawImage), Image, SpriteRenderer ----

        public static Tweener DOFade(this Graphic g, float endValue, float duration)
        {
            return Make(g, () => g.color.a, a => { var c = g.color; c.a = a; g.color = c; }, endValue, duration, Lerp);
        }

        public static Tweener DOColor(this Graphic g, Color endValue, float duration)
        {
            return Make(g, () => g.color, c => g.color = c, endValue, duration, LerpColor);
        }

        public static Tweener DOFillAmount(this Image image, float endValue, float duration)
        {
            return Make(image, () => image.fillAmount, v => image.fillAmount = v, Mathf.Clamp01(endValue), duration,
                Lerp);
        }

        public static Tweener DOFade(this SpriteRenderer r, float endValue, float duration)
        {
            return Make(r, () => r.color.a, a => { var c = r.color; c.a = a; r.color = c; }, endValue, duration, Lerp);
        }
    }
}
