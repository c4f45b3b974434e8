// Stand-in for the Unity engine's 2D physics: plain axis-aligned boxes with no rotation, gravity,
// push-out, collision and trigger messages and BoxCollider2D.Cast. A plain replacement so that the
// game's scripts build and run outside Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        internal Rigidbody2D Body => GetComponentInParent<Rigidbody2D>();

        internal virtual Vector2 HalfSize => Vector2.zero;

        internal Vector2 Center => transform.position;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Vector2 HalfSize
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return new Vector2(size.x * Mathf.Abs(scale.x), size.y * Mathf.Abs(scale.y)) / 2f;
            }
        }

        /// <summary>The other solid colliders of the filter's layers that the box touches when moved up
        /// to distance along direction.</summary>
        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
        {
            if (!enabled || !gameObject.activeInHierarchy)
                return 0;
            Vector2 move = direction.normalized * distance;
            Vector2 center = Center + move / 2f;
            Vector2 half = HalfSize + new Vector2(Mathf.Abs(move.x), Mathf.Abs(move.y)) / 2f;
            int count = 0;
            foreach (var other in Physics2D.Colliders())
            {
                if (count == results.Length)
                    break;
                if (other.gameObject == gameObject || (other.isTrigger && !contactFilter.useTriggers)
                    || (contactFilter.useLayerMask && (contactFilter.layerMask.value & (1 << other.gameObject.layer)) == 0))
                    continue;
                Vector2 overlap = Physics2D.Overlap(center, half, other.Center, other.HalfSize);
                if (overlap.x > Physics2D.Skin && overlap.y > Physics2D.Skin)
                    results[count++] = new RaycastHit2D { collider = other };
            }
            return count;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 normal;
    }

    public class Collision2D
    {
        /// <summary>The other collider.</summary>
        public Collider2D collider;

        /// <summary>Normals point from the other collider to the receiver.</summary>
        public ContactPoint2D[] contacts;
    }

    public static class Physics2D
    {
        internal const float Skin = 1e-4f;
        const float Touch = 0.01f;
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(Collider2D, Collider2D)> inside = new HashSet<(Collider2D, Collider2D)>();

        internal static void Clear()
        {
            touching.Clear();
            inside.Clear();
        }

        internal static List<Collider2D> Colliders()
        {
            var found = new List<Collider2D>();
            foreach (var obj in Engine.objects)
                if (obj.activeInHierarchy)
                    foreach (var component in obj.components)
                        if (component is Collider2D collider && collider.enabled)
                            found.Add(collider);
            return found;
        }

        /// <summary>How far two boxes overlap on each axis; negative where they are apart.</summary>
        internal static Vector2 Overlap(Vector2 centerA, Vector2 halfA, Vector2 centerB, Vector2 halfB)
        {
            return new Vector2(halfA.x + halfB.x - Mathf.Abs(centerA.x - centerB.x), halfA.y + halfB.y - Mathf.Abs(centerA.y - centerB.y));
        }

        static bool IsDynamic(Rigidbody2D body) => body != null && body.bodyType == RigidbodyType2D.Dynamic;

        internal static void Simulate(float deltaTime)
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (body.bodyType == RigidbodyType2D.Dynamic)
                    body.velocity.y -= 9.81f * body.gravityScale * deltaTime;
                if (body.bodyType != RigidbodyType2D.Static)
                    body.transform.position += (Vector3)(body.velocity * deltaTime);
            }

            var colliders = Colliders();
            var solids = colliders.FindAll(collider => !collider.isTrigger);
            foreach (var collider in solids)
            {
                var body = collider.Body;
                if (IsDynamic(body))
                    foreach (var other in solids)
                        if (other.Body != body)
                            PushOut(collider, other, body);
            }

            var nowTouching = new HashSet<(Collider2D, Collider2D)>();
            var nowInside = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; ++i)
            {
                for (int j = i + 1; j < colliders.Count; ++j)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (!a.enabled || !b.enabled)
                        continue;
                    Rigidbody2D bodyA = a.Body, bodyB = b.Body;
                    if (bodyA == bodyB && bodyA != null)
                        continue;
                    Vector2 overlap = Overlap(a.Center, a.HalfSize, b.Center, b.HalfSize);
                    if (a.isTrigger || b.isTrigger)
                    {
                        if ((bodyA == null && bodyB == null) || overlap.x <= Skin || overlap.y <= Skin)
                            continue;
                        nowInside.Add((a, b));
                        if (!inside.Contains((a, b)))
                        {
                            Engine.SendToObject(a.gameObject, "OnTriggerEnter2D", b);
                            Engine.SendToObject(b.gameObject, "OnTriggerEnter2D", a);
                        }
                    }
                    else if ((IsDynamic(bodyA) || IsDynamic(bodyB)) && overlap.x > -Touch && overlap.y > -Touch && Mathf.Max(overlap.x, overlap.y) > Touch)
                    {
                        nowTouching.Add((a, b));
                        string message = touching.Contains((a, b)) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
                        Vector2 normal = overlap.x < overlap.y
                            ? new Vector2(Mathf.Sign(a.Center.x - b.Center.x), 0)
                            : new Vector2(0, Mathf.Sign(a.Center.y - b.Center.y));
                        Engine.SendToObject(a.gameObject, message, new Collision2D { collider = b, contacts = new[] { new ContactPoint2D { normal = normal } } });
                        Engine.SendToObject(b.gameObject, message, new Collision2D { collider = a, contacts = new[] { new ContactPoint2D { normal = -normal } } });
                    }
                }
            }
            // No OnCollisionExit2D or OnTriggerExit2D is sent when a pair drops out of these sets,
            // and triggers get no OnTriggerStay2D; Unity sends all three.
            touching = nowTouching;
            inside = nowInside;
        }

        /// <summary>Moves a dynamic body out of a solid collider along the axis of least overlap and
        /// zeroes its velocity into it.</summary>
        static void PushOut(Collider2D collider, Collider2D other, Rigidbody2D body)
        {
            if (!collider.enabled || !other.enabled)
                return;
            Vector2 overlap = Overlap(collider.Center, collider.HalfSize, other.Center, other.HalfSize);
            if (overlap.x <= Skin || overlap.y <= Skin)
                return;
            Transform moved = body.transform;
            // The body is moved by the whole overlap with no regard to mass, unlike Unity's
            // solver, which shares the correction between two dynamic bodies.
            if (overlap.x < overlap.y)
            {
                float side = Mathf.Sign(collider.Center.x - other.Center.x);
                moved.position += new Vector3(side * overlap.x, 0, 0);
                if (body.velocity.x * side < 0)
                    body.velocity.x = 0;
            }
            else
            {
                float side = Mathf.Sign(collider.Center.y - other.Center.y);
                moved.position += new Vector3(0, side * overlap.y, 0);
                if (body.velocity.y * side < 0)
                    body.velocity.y = 0;
            }
        }
    }
}
