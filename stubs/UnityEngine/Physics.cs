// Stand-in for UnityEngine's physics (Unity is not on these machines): colliders as boxes, rays and spheres against them, Rigidbody motion on the fixed step, and collision and trigger messages from overlapping bounds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Internal;

namespace UnityEngine
{
    /// <summary>A shape that rays, sphere casts and other colliders meet. Every shape here is a box: <see cref="bounds"/>.</summary>
    public class Collider : Component
    {
        /// <summary>A collider is a Component, not a Behaviour, in Unity, but has an enabled switch of its own.</summary>
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>The Rigidbody on this object or on the nearest parent that has one; null for a static collider.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        /// <summary>The world axis-aligned box around the shape.</summary>
        public Bounds bounds { get { return WorldBounds(); } }

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

        /// <summary>The world box around a local box (centre and size in this object's space), through its 8 corners.</summary>
        internal Bounds LocalBoxToWorld(Vector3 localCenter, Vector3 localSize)
        {
            var half = localSize * 0.5f;
            var result = new Bounds(transform.TransformPoint(localCenter), Vector3.zero);
            for (var i = 0; i < 8; i++)
            {
                var corner = localCenter + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                result.Encapsulate(transform.TransformPoint(corner));
            }
            return result;
        }

        /// <summary>
        /// Casts the ray against this collider alone (layers aside). A ray that starts inside does not hit it, as in
        /// Unity; a disabled collider or one on an inactive object is never hit.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!enabled || destroyed || !gameObject.activeInHierarchy) return false;
            return Physics.CastAgainst(this, bounds, ray, maxDistance, 0f, out hitInfo);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Bounds WorldBounds() { return LocalBoxToWorld(center, size); }
    }

    /// <summary>A sphere, taken as the cube around it; the radius scales with the largest axis of the object's scale.</summary>
    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Bounds WorldBounds()
        {
            var scale = transform.lossyScale;
            var r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
            return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
        }
    }

    /// <summary>A capsule, taken as the box around it: height along its direction (0 X, 1 Y, 2 Z), twice the radius across.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override Bounds WorldBounds()
        {
            var across = radius * 2f;
            var along = Mathf.Max(height, across);
            var size = direction == 0 ? new Vector3(along, across, across) : direction == 2 ? new Vector3(across, across, along) : new Vector3(across, along, across);
            return LocalBoxToWorld(center, size);
        }
    }

    /// <summary>What a ray or sphere cast met.</summary>
    public struct RaycastHit
    {
        internal Collider hitCollider;

        public Collider collider { get { return hitCollider; } }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Rigidbody rigidbody { get { return hitCollider != null ? hitCollider.attachedRigidbody : null; } }
        /// <summary>The hit rigidbody's transform, or the collider's when it has none.</summary>
        public Transform transform
        {
            get
            {
                var body = rigidbody;
                return body != null ? body.transform : hitCollider != null ? hitCollider.transform : null;
            }
        }
    }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = FreezePositionX | FreezePositionY | FreezePositionZ,
        FreezeRotation = FreezeRotationX | FreezeRotationY | FreezeRotationZ,
        FreezeAll = FreezePosition | FreezeRotation
    }

    /// <summary>
    /// A body that the fixed step moves: gravity and forces change its velocity, velocity moves it (angular velocity,
    /// in radians a second, turns it), frozen axes stay put. A kinematic body moves only by MovePosition/MoveRotation
    /// or its transform. Nothing pushes bodies apart.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public float maxAngularVelocity = 7f;
        public bool useGravity = true;
        public bool isKinematic;
        public RigidbodyConstraints constraints;

        [NonSerialized] Vector3 pendingAcceleration, pendingVelocityChange;
        [NonSerialized] Vector3? pendingPosition;
        [NonSerialized] Quaternion? pendingRotation;

        /// <summary>Moves the body to the position on the next physics step.</summary>
        public void MovePosition(Vector3 position) { pendingPosition = position; }

        /// <summary>Turns the body to the rotation on the next physics step.</summary>
        public void MoveRotation(Quaternion rot) { pendingRotation = rot; }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        /// <summary>Force and Acceleration act over the next step; Impulse and VelocityChange change velocity at once on it. Force and Impulse are divided by mass.</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            var perMass = mass > 0f ? force / mass : force;
            switch (mode)
            {
                case ForceMode.Force: pendingAcceleration += perMass; break;
                case ForceMode.Acceleration: pendingAcceleration += force; break;
                case ForceMode.Impulse: pendingVelocityChange += perMass; break;
                default: pendingVelocityChange += force; break;
            }
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        }

        /// <summary>
        /// A push away from the explosion, full at its centre and falling off linearly to nothing at the radius (a
        /// radius of 0 pushes with full force at any distance), applied as AddForce with the mode. upwardsModifier
        /// moves the explosion that far down for the direction only.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            var position = transform.position;
            var distance = Vector3.Distance(position, explosionPosition);
            if (explosionRadius > 0f && distance > explosionRadius) return;
            var falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            var direction = (position - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            if (direction == Vector3.zero) direction = Vector3.up;
            AddForce(direction * (explosionForce * falloff), mode);
        }

        internal void Step(float dt)
        {
            if (pendingPosition.HasValue) { transform.position = pendingPosition.Value; pendingPosition = null; }
            if (pendingRotation.HasValue) { transform.rotation = pendingRotation.Value; pendingRotation = null; }
            var acceleration = pendingAcceleration;
            var velocityChange = pendingVelocityChange;
            pendingAcceleration = pendingVelocityChange = Vector3.zero;
            if (isKinematic) return;

            if (useGravity) acceleration += Physics.gravity;
            velocity += acceleration * dt + velocityChange;
            velocity *= Mathf.Max(0f, 1f - drag * dt);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;
            if (velocity != Vector3.zero) transform.position += velocity * dt;

            angularVelocity *= Mathf.Max(0f, 1f - angularDrag * dt);
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) angularVelocity.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) angularVelocity.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) angularVelocity.z = 0f;
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
            var turn = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
            if (turn > 0f) transform.rotation = Quaternion.AngleAxis(turn, angularVelocity) * transform.rotation;
        }
    }

    /// <summary>What OnCollisionEnter/Stay/Exit receive: the other side of the contact.</summary>
    public class Collision
    {
        internal Collider otherCollider;
        internal Vector3 relative;

        /// <summary>The other collider.</summary>
        public Collider collider { get { return otherCollider; } }
        /// <summary>The other collider's rigidbody, if any.</summary>
        public Rigidbody rigidbody { get { return otherCollider != null ? otherCollider.attachedRigidbody : null; } }
        /// <summary>The other rigidbody's transform, or the other collider's when it has none.</summary>
        public Transform transform { get { var body = rigidbody; return body != null ? body.transform : otherCollider != null ? otherCollider.transform : null; } }
        public GameObject gameObject { get { var t = transform; return t != null ? t.gameObject : null; } }
        /// <summary>The other side's velocity less this side's, when the contact began or went on.</summary>
        public Vector3 relativeVelocity { get { return relative; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
        public static Vector3 gravity { get; set; } = defaultGravity;

        // ---- queries ----

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

        /// <summary>The nearest enabled collider (triggers too) on a layer in the mask that the ray enters within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray, 0f, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        /// <summary>
        /// Sweeps a sphere along the ray: the nearest collider whose bounds, grown by the radius, the ray's origin
        /// enters. distance is how far the sphere's centre travelled; point is the nearest point of the collider's box
        /// to the centre there. Colliders the sphere already touches at the start are not hit.
        /// </summary>
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray, radius, out hitInfo, maxDistance, layerMask);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, DefaultRaycastLayers); }

        /// <summary>Enabled colliders (triggers too) on a layer in the mask whose bounds come within radius of the position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return SceneColliders().Where(c => InMask(c, layerMask) && c.bounds.SqrDistance(position) <= radius * radius).ToArray();
        }

        /// <summary>The pair of colliders no longer touch: no collision or trigger messages pass between them.</summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) return;
            var key = Key(collider1, collider2);
            if (ignore)
            {
                ignored[key] = (collider1, collider2);
                contacts.Remove(key);
            }
            else ignored.Remove(key);
        }

        static bool InMask(Collider c, int layerMask) { return ((1 << c.gameObject.layer) & layerMask) != 0; }

        /// <summary>Enabled colliders on active objects in the scene.</summary>
        static List<Collider> SceneColliders()
        {
            return Engine.FindObjectsOfType(typeof(Collider)).Cast<Collider>().Where(c => c.enabled).ToList();
        }

        static bool Cast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            var found = false;
            foreach (var c in SceneColliders())
            {
                if (!InMask(c, layerMask)) continue;
                if (CastAgainst(c, c.bounds, ray, maxDistance, radius, out var hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        /// <summary>The ray (or a sphere of that radius along it) against one box; no hit when it starts inside.</summary>
        internal static bool CastAgainst(Collider c, Bounds box, Ray ray, float maxDistance, float radius, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            var shape = box;
            if (radius > 0f) box.Expand(radius * 2f);
            Vector3 o = ray.origin, d = ray.direction, lo = box.min, hi = box.max;
            if (d == Vector3.zero) return false;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            var entryAxis = -1;
            for (var axis = 0; axis < 3; axis++)
            {
                float oa = Axis(o, axis), da = Axis(d, axis), la = Axis(lo, axis), ha = Axis(hi, axis);
                if (Mathf.Abs(da) < 1E-12f)
                {
                    if (oa < la || oa > ha) return false;
                    continue;
                }
                float t1 = (la - oa) / da, t2 = (ha - oa) / da;
                if (t1 > t2) { var swap = t1; t1 = t2; t2 = swap; }
                if (t1 > tNear) { tNear = t1; entryAxis = axis; }
                if (t2 < tFar) tFar = t2;
            }
            if (tNear > tFar || tNear < 0f || tNear > maxDistance) return false;
            var normal = Vector3.zero;
            if (entryAxis == 0) normal.x = d.x > 0 ? -1f : 1f;
            else if (entryAxis == 1) normal.y = d.y > 0 ? -1f : 1f;
            else normal.z = d.z > 0 ? -1f : 1f;
            hitInfo = new RaycastHit { hitCollider = c, distance = tNear, normal = normal, point = radius > 0f ? shape.ClosestPoint(ray.GetPoint(tNear)) : ray.GetPoint(tNear) };
            return true;
        }

        static float Axis(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }

        // ---- the fixed step ----

        sealed class Contact
        {
            public Collider a, b;
            public bool trigger;
        }

        static readonly Dictionary<(int, int), (Collider, Collider)> ignored = new Dictionary<(int, int), (Collider, Collider)>();
        static Dictionary<(int, int), Contact> contacts = new Dictionary<(int, int), Contact>();

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

#pragma warning disable CA2255 // the stand-in library installs its physics step when it loads
        [System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
        internal static void Install()
        {
            Engine.physicsStep += Step;
            Engine.ResetHook += () =>
            {
                ignored.Clear();
                contacts.Clear();
                gravity = defaultGravity;
            };
        }

        /// <summary>
        /// One fixed step: agents walk, bodies move, then every pair of touching colliders that may meet (not on one
        /// object or one rigidbody, not ignored, a rigidbody on at least one side; for a solid contact, a
        /// non-kinematic one) gets Enter on the first step, Stay on the steps after, Exit on the first step apart.
        /// A pair that parts because a collider was disabled, deactivated or destroyed gets no Exit.
        /// </summary>
        internal static void Step(float dt)
        {
            NavMeshAgent.StepAll(dt);
            foreach (Rigidbody body in Engine.FindObjectsOfType(typeof(Rigidbody))) body.Step(dt);

            var colliders = SceneColliders();
            var boxes = new Bounds?[colliders.Count];
            Bounds Box(int k) { return (boxes[k] ?? (boxes[k] = colliders[k].bounds)).Value; }
            var bodies = colliders.Select(c => c.attachedRigidbody).ToArray();
            var now = new Dictionary<(int, int), Contact>();
            for (var i = 0; i < colliders.Count; i++)
            {
                if (bodies[i] == null) continue;
                for (var j = 0; j < colliders.Count; j++)
                {
                    if (j == i || (bodies[j] != null && j < i)) continue;
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (a.gameObject == b.gameObject || ra == rb) continue;
                    var trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && (ra == null || ra.isKinematic) && (rb == null || rb.isKinematic)) continue;
                    var key = Key(a, b);
                    if (ignored.ContainsKey(key) || !Box(i).Intersects(Box(j))) continue;
                    now[key] = new Contact { a = a, b = b, trigger = trigger };
                }
            }

            var messages = new List<(Contact contact, string phase)>();
            foreach (var pair in now)
            {
                var stays = contacts.TryGetValue(pair.Key, out var before) && before.trigger == pair.Value.trigger;
                messages.Add((pair.Value, stays ? "Stay" : "Enter"));
            }
            foreach (var pair in contacts)
            {
                if (now.ContainsKey(pair.Key) || !Live(pair.Value.a) || !Live(pair.Value.b)) continue;
                messages.Add((pair.Value, "Exit"));
            }
            contacts = now;
            foreach (var gone in ignored.Where(p => !p.Value.Item1 || !p.Value.Item2).Select(p => p.Key).ToList()) ignored.Remove(gone);

            foreach (var (contact, phase) in messages)
            {
                Send(contact.a, contact.b, contact.trigger, phase);
                Send(contact.b, contact.a, contact.trigger, phase);
            }
        }

        static bool Live(Collider c) { return c && c.enabled && c.gameObject.activeInHierarchy; }

        /// <summary>The message for one side: to its object and, when the rigidbody is on another object, to that too.</summary>
        static void Send(Collider self, Collider other, bool trigger, string phase)
        {
            if (!self) return;
            object argument = other;
            if (!trigger)
            {
                var selfBody = self.attachedRigidbody;
                var otherBody = other ? other.attachedRigidbody : null;
                var selfVelocity = selfBody != null ? selfBody.velocity : Vector3.zero;
                var otherVelocity = otherBody != null ? otherBody.velocity : Vector3.zero;
                argument = new Collision { otherCollider = other, relative = otherVelocity - selfVelocity };
            }
            var name = (trigger ? "OnTrigger" : "OnCollision") + phase;
            var receiver = self.gameObject;
            var bodyObject = self.attachedRigidbody != null ? self.attachedRigidbody.gameObject : null;
            if (receiver.activeInHierarchy) receiver.SendMessage(name, argument, SendMessageOptions.DontRequireReceiver);
            if (bodyObject != null && bodyObject != receiver && bodyObject.activeInHierarchy)
                bodyObject.SendMessage(name, argument, SendMessageOptions.DontRequireReceiver);
        }
    }
}
