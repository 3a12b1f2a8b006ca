// Stand-in for UnityEngine 2D physics (Collider2D, BoxCollider2D, CircleCollider2D, Rigidbody2D,
// ContactFilter2D, Physics2D). Overlap queries are computed for real from the world shapes of the
// enabled colliders on active objects (boxes axis-aligned, placed and scaled by their transforms;
// circles scaled by the larger axis), leaving out the Ignore Raycast layer as Unity's default mask
// does. Each fixed step moves a Rigidbody2D as Unity moves a dynamic one: its forces (over its mass) and gravity
// (times its gravity scale) change its velocity, its drag slows it, and its velocity moves it; nothing collides.
// Trigger messages are sent as Unity does: once a frame, a pair with a trigger collider and a Rigidbody2D on one side
// whose shapes begin, keep or stop overlapping gets OnTriggerEnter2D/OnTriggerStay2D/OnTriggerExit2D on both objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        internal Vector2 WorldCentre => transform.position;

        /// <summary>Set on the view; a trigger sends trigger messages instead of colliding.</summary>
        public bool isTrigger { get; set; }

        /// <summary>World axis-aligned box of the shape.</summary>
        public abstract Bounds bounds { get; }

        internal abstract bool OverlapsBox(Vector2 centre, Vector2 halfSize);
        internal abstract bool OverlapsCircle(Vector2 centre, float radius);

        internal bool Overlaps(Collider2D other)
        {
            if (other is CircleCollider2D circle) return OverlapsCircle(circle.WorldCentre, circle.WorldRadius);
            var b = other.bounds;
            return OverlapsBox(b.center, b.extents);
        }

        /// <summary>Fills results with the other colliders overlapping this one; returns how many.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            int count = 0;
            if (!isActiveAndEnabled) return 0;
            foreach (var other in Physics2D.Colliders())
                if (other != this && count < results.Length && Overlaps(other)) results[count++] = other;
            return count;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                var scale = transform.lossyScale;
                var c = WorldCentre;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0f));
            }
        }

        internal override bool OverlapsBox(Vector2 centre, Vector2 halfSize)
        {
            var b = bounds;
            return Mathf.Abs(b.center.x - centre.x) <= b.extents.x + halfSize.x
                && Mathf.Abs(b.center.y - centre.y) <= b.extents.y + halfSize.y;
        }

        internal override bool OverlapsCircle(Vector2 centre, float radius)
        {
            var b = bounds;
            var closest = new Vector2(Mathf.Clamp(centre.x, b.min.x, b.max.x), Mathf.Clamp(centre.y, b.min.y, b.max.y));
            return (closest - centre).sqrMagnitude <= radius * radius;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal float WorldRadius
        {
            get
            {
                var scale = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            }
        }

        public override Bounds bounds
        {
            get
            {
                var c = WorldCentre;
                float d = 2f * WorldRadius;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(d, d, 0f));
            }
        }

        internal override bool OverlapsBox(Vector2 centre, Vector2 halfSize)
        {
            var c = WorldCentre;
            var closest = new Vector2(Mathf.Clamp(c.x, centre.x - halfSize.x, centre.x + halfSize.x), Mathf.Clamp(c.y, centre.y - halfSize.y, centre.y + halfSize.y));
            return (closest - c).sqrMagnitude <= WorldRadius * WorldRadius;
        }

        internal override bool OverlapsCircle(Vector2 centre, float radius)
        {
            float r = WorldRadius + radius;
            return (WorldCentre - centre).sqrMagnitude <= r * r;
        }
    }

    public class Rigidbody2D : Component
    {
        private Vector2 _force;

        public Vector2 velocity { get; set; }
        public float drag { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;

        /// <summary>A force, applied over the next fixed step.</summary>
        public void AddForce(Vector2 force) { _force += force; }

        /// <summary>One fixed step of the body, as Unity's 2D physics integrates it.</summary>
        internal void Step(float step)
        {
            velocity = (velocity + (Physics2D.Gravity * gravityScale + _force / mass) * step) * (1f / (1f + step * drag));
            _force = Vector2.zero;
            transform.position += (Vector3)(velocity * step);
        }
    }

    public struct ContactFilter2D
    {
        /// <summary>A filter that lets every contact through.</summary>
        public ContactFilter2D NoFilter() => new ContactFilter2D();
    }

    public static class Physics2D
    {
        private const int IgnoreRaycastLayer = 2;

        static List<KeyValuePair<Collider2D, Collider2D>> s_Touching = new List<KeyValuePair<Collider2D, Collider2D>>();

        /// <summary>Unity's default gravity.</summary>
        internal static readonly Vector2 Gravity = new Vector2(0f, -9.81f);

        /// <summary>Once a frame, after FixedUpdate: moves the bodies on active objects by one fixed step.</summary>
        internal static void Simulate(float step)
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>()) body.Step(step);
        }

        /// <summary>Once a frame: trigger enter, stay and exit messages for the pairs that overlap (a trigger on one
        /// side, a Rigidbody2D on one side), as Unity's physics step sends them.</summary>
        internal static void SendTriggerMessages()
        {
            var all = Object.FindObjectsOfType<Collider2D>().Where(c => c.isActiveAndEnabled).ToArray();
            var bodies = all.ToDictionary(c => c, c => c.GetComponentInParent<Rigidbody2D>());
            var now = new List<KeyValuePair<Collider2D, Collider2D>>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    if (!(a.isTrigger || b.isTrigger) || (bodies[a] == null && bodies[b] == null)) continue;
                    if (bodies[a] != null && bodies[a] == bodies[b]) continue;
                    if (a.Overlaps(b)) now.Add(new KeyValuePair<Collider2D, Collider2D>(a, b));
                }
            var before = s_Touching;
            s_Touching = now;
            foreach (var pair in now)
                Send(pair, before.Any(p => Same(p, pair)) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            foreach (var pair in before)
                if (!now.Any(p => Same(p, pair)) && pair.Key != null && pair.Value != null) Send(pair, "OnTriggerExit2D");
        }

        internal static void Reset() { s_Touching.Clear(); }

        static bool Same(KeyValuePair<Collider2D, Collider2D> x, KeyValuePair<Collider2D, Collider2D> y) =>
            (ReferenceEquals(x.Key, y.Key) && ReferenceEquals(x.Value, y.Value)) || (ReferenceEquals(x.Key, y.Value) && ReferenceEquals(x.Value, y.Key));

        static void Send(KeyValuePair<Collider2D, Collider2D> pair, string message)
        {
            foreach (var b in pair.Key.GetComponents<MonoBehaviour>()) if (b.isActiveAndEnabled) Engine.Send(b, message, pair.Value);
            foreach (var b in pair.Value.GetComponents<MonoBehaviour>()) if (b.isActiveAndEnabled) Engine.Send(b, message, pair.Key);
        }

        /// <summary>Enabled colliders on active objects that the default layer mask reaches.</summary>
        internal static IEnumerable<Collider2D> Colliders()
        {
            foreach (var collider in Object.FindObjectsOfType<Collider2D>())
                if (collider.isActiveAndEnabled && collider.gameObject.layer != IgnoreRaycastLayer) yield return collider;
        }

        /// <summary>Colliders overlapping the box centred on point (angle 0: axis-aligned, as the game calls it).</summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle)
        {
            var hits = new List<Collider2D>();
            foreach (var collider in Colliders())
                if (collider.OverlapsBox(point, size * 0.5f)) hits.Add(collider);
            return hits.ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            var hits = new List<Collider2D>();
            foreach (var collider in Colliders())
                if (collider.OverlapsCircle(point, radius)) hits.Add(collider);
            return hits.ToArray();
        }
    }
}
