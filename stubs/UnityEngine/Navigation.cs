// Stand-in for UnityEngine's NavMeshAgent (Unity 5, namespace UnityEngine) and Terrain (Unity is not on these machines): an agent walks straight to its destination on the fixed step; the terrain is flat.
using System;
using UnityEngine.Internal;

namespace UnityEngine
{
    /// <summary>
    /// Walks its object straight toward the destination at its speed, one fixed step at a time (there is no mesh to
    /// path around), until within stoppingDistance of it, turning to face the way it goes at angularSpeed.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        /// <summary>Degrees a second.</summary>
        public float angularSpeed = 120f;
        /// <summary>Kept, not used: the agent goes at full speed at once.</summary>
        public float acceleration = 8f;
        public float stoppingDistance;
        /// <summary>How far above its place on the ground the object stands.</summary>
        public float baseOffset;
        public bool updatePosition = true;
        public bool updateRotation = true;

        [NonSerialized] Vector3 target;
        [NonSerialized] bool pathValue, stoppedValue, placed;
        [NonSerialized] Vector3 groundPosition, velocityValue;

        /// <summary>Where the agent stands on the ground: the object's position less baseOffset, or its own when updatePosition is off.</summary>
        public Vector3 nextPosition
        {
            get { return Ground(); }
            set { groundPosition = value; placed = true; if (updatePosition) transform.position = value + Vector3.up * baseOffset; }
        }

        Vector3 Ground()
        {
            if (updatePosition || !placed)
            {
                groundPosition = transform.position - Vector3.up * baseOffset;
                placed = true;
            }
            return groundPosition;
        }

        /// <summary>Setting it starts a path there; while there is none it reads as the agent's own position.</summary>
        public Vector3 destination
        {
            get { return pathValue ? target : Ground(); }
            set { SetDestination(value); }
        }

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            pathValue = true;
            return true;
        }

        public bool hasPath { get { return pathValue; } }

        /// <summary>Straight-line distance left to the destination; 0 with no path.</summary>
        public float remainingDistance { get { return pathValue ? Vector3.Distance(Ground(), target) : 0f; } }

        /// <summary>Stop() holds the agent where it is until Resume(); a new destination does not resume it.</summary>
        public bool isStopped { get { return stoppedValue; } set { stoppedValue = value; if (value) velocityValue = Vector3.zero; } }
        public void Stop() { isStopped = true; }
        public void Resume() { isStopped = false; }

        bool Moving(out Vector3 toTarget)
        {
            toTarget = pathValue ? target - Ground() : Vector3.zero;
            return pathValue && !stoppedValue && isActiveAndEnabled && toTarget.magnitude > Mathf.Max(stoppingDistance, 1E-04f);
        }

        /// <summary>The way and speed the agent wants to go: toward the destination at speed while it walks, else zero.</summary>
        public Vector3 desiredVelocity { get { return Moving(out var toTarget) ? toTarget.normalized * speed : Vector3.zero; } }

        /// <summary>How fast it went on the last step.</summary>
        public Vector3 velocity { get { return velocityValue; } set { velocityValue = value; } }

        /// <summary>Puts the agent at the position at once and drops its path.</summary>
        public bool Warp(Vector3 newPosition)
        {
            pathValue = false;
            velocityValue = Vector3.zero;
            nextPosition = newPosition;
            return true;
        }

        void Step(float dt)
        {
            if (!Moving(out var toTarget))
            {
                velocityValue = Vector3.zero;
                if (pathValue && toTarget.magnitude <= 1E-04f) pathValue = false;
                return;
            }
            var distance = toTarget.magnitude;
            var move = Mathf.Min(speed * dt, distance);
            var step = toTarget / distance * move;
            velocityValue = dt > 0f ? step / dt : Vector3.zero;
            var ground = Ground() + step;
            if (move >= distance) { ground = target; pathValue = false; }
            nextPosition = ground;

            var facing = new Vector3(step.x, 0f, step.z);
            if (updateRotation && facing.sqrMagnitude > 1E-10f)
            {
                var want = Quaternion.LookRotation(facing);
                var angle = Quaternion.Angle(transform.rotation, want);
                var turn = angularSpeed * dt;
                transform.rotation = angle <= turn ? want : Quaternion.Slerp(transform.rotation, want, turn / angle);
            }
        }

        /// <summary>Advances every enabled agent on an active object by one fixed step.</summary>
        internal static void StepAll(float dt)
        {
            foreach (NavMeshAgent agent in Engine.FindObjectsOfType(typeof(NavMeshAgent)))
                if (agent.enabled) agent.Step(dt);
        }
    }

    /// <summary>A flat terrain whose ground is at its object's height.</summary>
    public class Terrain : Behaviour
    {
        /// <summary>The ground's height under the position: the terrain object's world y (flat).</summary>
        public float SampleHeight(Vector3 worldPosition) { return transform.position.y; }
    }
}
