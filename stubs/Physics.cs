// Stand-in for the Unity engine, which these machines lack: rigidbodies and sphere colliders with a
// plain physics step (no gravity, no walls), with only the members that the project's files call.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionY = 4
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    /// <summary>
    /// Its radius is half the x scale of its object.
    /// </summary>
    public class SphereCollider : Collider
    {
    }

    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;
    }

    internal static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static Rigidbody Moving(Collider collider)
        {
            var body = collider.GetComponent<Rigidbody>();
            return body != null && !body.isKinematic ? body : null;
        }

        /// <summary>
        /// Moves the non-kinematic bodies, then bounces apart, elastically by mass, the pairs of
        /// enabled sphere colliders that start to overlap and sends them OnCollisionEnter; a pair with
        /// a trigger gets OnTriggerEnter instead and no bounce.
        /// </summary>
        internal static void Step()
        {
            var colliders = new List<SphereCollider>();
            foreach (var obj in Host.objects.ToArray())
            {
                if (!obj.activeInHierarchy)
                    continue;
                var body = obj.GetComponent<Rigidbody>();
                if (body != null && !body.isKinematic)
                    obj.transform.position += body.velocity * Time.deltaTime;
                var sphere = obj.GetComponent<SphereCollider>();
                if (sphere != null && sphere.enabled)
                    colliders.Add(sphere);
            }

            var nowTouching = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody bodyA = Moving(a), bodyB = Moving(b);
                    if (!a.enabled || !b.enabled || a == null || b == null || (bodyA == null && bodyB == null))
                        continue;
                    var between = b.transform.position - a.transform.position;
                    var reach = (a.transform.localScale.x + b.transform.localScale.x) * 0.5f;
                    if (Vector3.Dot(between, between) >= reach * reach)
                        continue;
                    nowTouching.Add((a, b));
                    if (touching.Contains((a, b)))
                        continue;

                    if (a.isTrigger || b.isTrigger)
                    {
                        Host.SendToObject(a.gameObject, "OnTriggerEnter", b);
                        Host.SendToObject(b.gameObject, "OnTriggerEnter", a);
                        continue;
                    }

                    var velocityA = bodyA != null ? bodyA.velocity : Vector3.zero;
                    var velocityB = bodyB != null ? bodyB.velocity : Vector3.zero;
                    var relative = velocityA - velocityB;
                    var normal = between.normalized;
                    var approach = Vector3.Dot(relative, normal);
                    if (approach > 0f)
                    {
                        // A body without a moving rigidbody has no give, as if its mass were infinite.
                        float shareA = bodyB == null ? 2f : bodyA == null ? 0f : 2f * bodyB.mass / (bodyA.mass + bodyB.mass);
                        Bounce(bodyA, -normal * (shareA * approach));
                        Bounce(bodyB, normal * ((2f - shareA) * approach));
                    }
                    Host.SendToObject(a.gameObject, "OnCollisionEnter", new Collision { collider = b, relativeVelocity = relative });
                    Host.SendToObject(b.gameObject, "OnCollisionEnter", new Collision { collider = a, relativeVelocity = -relative });
                }
            }
            touching = nowTouching;
        }

        static void Bounce(Rigidbody body, Vector3 change)
        {
            if (body == null)
                return;
            if (body.constraints == RigidbodyConstraints.FreezePositionY)
                change.y = 0f;
            body.velocity += change;
        }
    }
}
