// Stand-in for UnityEngine's ParticleSystem (Unity 5: emissionRate, startSpeed, ...), its collision events and ParticlePhysicsExtensions (Unity is not on these machines): play state and settings only, no particles.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps its settings and whether it plays; it makes no particles. Play, Stop, Pause and Clear act on the child
    /// systems too unless told not to. One with playOnAwake that no call has touched plays while its object is active.
    /// </summary>
    public class ParticleSystem : Component
    {
        public float emissionRate = 10f;
        public float startSpeed = 5f;
        public Color startColor = Color.white;
        public float startSize = 1f;
        public float startLifetime = 5f;
        public float duration = 5f;
        public bool loop = true;
        public bool playOnAwake = true;
        /// <summary>Playback position in seconds: what was set; the stand-in does not advance it.</summary>
        public float time;

        enum State { Untouched, Playing, Paused, Stopped }

        [NonSerialized] State state;
        [NonSerialized] internal readonly List<KeyValuePair<GameObject, ParticleCollisionEvent>> collisionEvents = new List<KeyValuePair<GameObject, ParticleCollisionEvent>>();

        public bool isPlaying
        {
            get { return state == State.Playing || (state == State.Untouched && playOnAwake && gameObject.activeInHierarchy); }
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { Apply(withChildren, p => p.state = State.Playing); }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { Apply(withChildren, p => p.state = State.Stopped); }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { Apply(withChildren, p => p.state = State.Paused); }

        /// <summary>Removes the particles there are (none); the play state stays.</summary>
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { }

        void Apply(bool withChildren, Action<ParticleSystem> action)
        {
            action(this);
            if (withChildren) foreach (Transform child in transform) ApplyBelow(child, action);
        }

        static void ApplyBelow(Transform t, Action<ParticleSystem> action)
        {
            foreach (var p in t.gameObject.GetComponents<ParticleSystem>()) action(p);
            foreach (Transform child in t) ApplyBelow(child, action);
        }

        /// <summary>Copies this step's collision events with that object into the array; returns how many it copied.</summary>
        public int GetCollisionEvents(GameObject go, ParticleCollisionEvent[] collisionEvents)
        {
            var count = 0;
            foreach (var e in this.collisionEvents)
            {
                if (count >= collisionEvents.Length) break;
                if (e.Key == go) collisionEvents[count++] = e.Value;
            }
            return count;
        }
    }

    /// <summary>Where a particle met a collider.</summary>
    public struct ParticleCollisionEvent
    {
        internal Collider m_Collider;
        internal Vector3 m_Intersection, m_Normal, m_Velocity;

        public Collider collider { get { return m_Collider; } }
        public Vector3 intersection { get { return m_Intersection; } }
        public Vector3 normal { get { return m_Normal; } }
        public Vector3 velocity { get { return m_Velocity; } }
    }

    public static class ParticlePhysicsExtensions
    {
        /// <summary>An array length that holds every collision event the system has this step.</summary>
        public static int GetSafeCollisionEventSize(this ParticleSystem ps) { return ps.collisionEvents.Count; }
    }
}

namespace UnityEngine.Internal
{
    public static partial class Engine
    {
        /// <summary>A collision event as a particle hitting that collider would give.</summary>
        public static ParticleCollisionEvent MakeParticleCollisionEvent(Collider collider, Vector3 intersection, Vector3 normal, Vector3 velocity)
        {
            return new ParticleCollisionEvent { m_Collider = collider, m_Intersection = intersection, m_Normal = normal, m_Velocity = velocity };
        }

        /// <summary>
        /// Plays the part of particles hitting the target (the stand-in makes none): the events are held while
        /// OnParticleCollision(target) goes to the system's object and OnParticleCollision(the system's object) to the
        /// target, then dropped.
        /// </summary>
        public static void SendParticleCollision(ParticleSystem system, GameObject target, params ParticleCollisionEvent[] events)
        {
            foreach (var e in events) system.collisionEvents.Add(new KeyValuePair<GameObject, ParticleCollisionEvent>(target, e));
            try
            {
                if (system.gameObject.activeInHierarchy) system.gameObject.SendMessage("OnParticleCollision", target, SendMessageOptions.DontRequireReceiver);
                if (target.activeInHierarchy) target.SendMessage("OnParticleCollision", system.gameObject, SendMessageOptions.DontRequireReceiver);
            }
            finally { system.collisionEvents.Clear(); }
        }
    }
}
