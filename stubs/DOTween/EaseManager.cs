// Replacement for DOTween's ease functions (DG.Tweening): the standard ease curves the game uses,
// evaluated on a normalised time 0..1. Part of the DOTween replacement.
using System;

namespace DG.Tweening
{
    internal static class EaseManager
    {
        const double HalfPi = Math.PI / 2;

        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            double x = t;
            double s = overshoot;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return (float)(1 - Math.Cos(x * HalfPi));
                case Ease.OutSine: return (float)Math.Sin(x * HalfPi);
                case Ease.InOutSine: return (float)(-0.5 * (Math.Cos(Math.PI * x) - 1));
                case Ease.InQuad: return (float)(x * x);
                case Ease.OutQuad: return (float)(-x * (x - 2));
                case Ease.InOutQuad: return (float)(x < 0.5 ? 2 * x * x : -1 + (4 - 2 * x) * x);
                case Ease.InCubic: return (float)(x * x * x);
                case Ease.OutCubic: return (float)(Math.Pow(x - 1, 3) + 1);
                case Ease.InQuart: return (float)Math.Pow(x, 4);
                case Ease.OutQuart: return (float)(1 - Math.Pow(x - 1, 4));
                case Ease.InQuint: return (float)Math.Pow(x, 5);
                case Ease.OutQuint: return (float)(Math.Pow(x - 1, 5) + 1);
                case Ease.InExpo: return x <= 0 ? 0f : (float)Math.Pow(2, 10 * (x - 1));
                case Ease.OutExpo: return x >= 1 ? 1f : (float)(1 - Math.Pow(2, -10 * x));
                case Ease.InCirc: return (float)(1 - Math.Sqrt(1 - x * x));
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (x - 1) * (x - 1));
                case Ease.InBack: return (float)(x * x * ((s + 1) * x - s));
                case Ease.OutBack: x -= 1; return (float)(x * x * ((s + 1) * x + s) + 1);
                case Ease.InOutBack:
                    s *= 1.525;
                    x *= 2;
                    if (x < 1) return (float)(0.5 * (x * x * ((s + 1) * x - s)));
                    x -= 2;
                    return (float)(0.5 * (x * x * ((s + 1) * x + s) + 2));
                case Ease.OutElastic:
                {
                    if (x <= 0) return 0f;
                    if (x >= 1) return 1f;
                    // The period is fixed here at 0.3 and only the amplitude comes from the
                    // overshoot, whereas DOTween also lets SetEase(ease, amplitude, period) set
                    // the period.
                    const double period = 0.3;
                    double amplitude = s, s0;
                    if (amplitude < 1) { amplitude = 1; s0 = period / 4; }
                    else s0 = period / (2 * Math.PI) * Math.Asin(1 / amplitude);
                    return (float)(amplitude * Math.Pow(2, -10 * x) * Math.Sin((x - s0) * (2 * Math.PI) / period) + 1);
                }
                case Ease.OutBounce:
                    if (x < 1 / 2.75) return (float)(7.5625 * x * x);
                    if (x < 2 / 2.75) { x -= 1.5 / 2.75; return (float)(7.5625 * x * x + 0.75); }
                    if (x < 2.5 / 2.75) { x -= 2.25 / 2.75; return (float)(7.5625 * x * x + 0.9375); }
                    x -= 2.625 / 2.75;
                    return (float)(7.5625 * x * x + 0.984375);
                default: throw new ArgumentOutOfRangeException(nameof(ease));
            }
        }
    }
}
