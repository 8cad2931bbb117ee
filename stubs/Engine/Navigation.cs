// Stand-in for the Unity engine: navigation, plain (the whole world walkable; agents go straight to their destination)
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete,
        PathInvalid
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
        public bool hit;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // Every point is on the mesh: the nearest mesh point is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, distance = 0f, hit = true };
            return true;
        }

        /// <summary>
        /// The area mask is ignored and the path is always complete, while Unity's can return false
        /// or give a partial or invalid path.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
    }

    public sealed class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float acceleration = 8f;
        public float stoppingDistance;
        public int areaMask = NavMesh.AllAreas;

        [NonSerialized] private bool stopped;
        [NonSerialized] private bool hasPathValue;
        [NonSerialized] private Vector3 destinationValue;
        [NonSerialized] private Vector3 velocityValue;

        private static readonly List<NavMeshAgent> moving = new List<NavMeshAgent>();

        static NavMeshAgent()
        {
            Engine.OnFrameEnd += Tick;
            Engine.OnReset += moving.Clear;
        }

        /// <summary>
        /// Here being active and enabled is enough, while Unity also needs the agent to sit on a
        /// NavMesh.
        /// </summary>
        public bool isOnNavMesh
        {
            get { return isActiveAndEnabled; }
        }

        /// <summary>
        /// Write-only in this stub, while Unity's isStopped can also be read.
        /// </summary>
        public bool isStopped
        {
            set { stopped = value; }
        }

        public Vector3 velocity
        {
            get { return velocityValue; }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            destinationValue = target;
            hasPathValue = true;
            if (!moving.Contains(this))
            {
                moving.Add(this);
            }
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            return NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);
        }

        public void ResetPath()
        {
            hasPathValue = false;
            velocityValue = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        // Each frame an agent with a path moves straight toward its destination at `speed`.
        private static void Tick()
        {
            foreach (NavMeshAgent agent in moving.ToArray())
            {
                if (!agent || !agent.hasPathValue)
                {
                    moving.Remove(agent);
                    continue;
                }
                agent.Move(Time.deltaTime);
            }
        }

        /// <summary>
        /// Full speed is reached at once and the facing turns instantly, so acceleration and
        /// angularSpeed, which Unity uses, have no effect here.
        /// </summary>
        private void Move(float dt)
        {
            if (!isActiveAndEnabled || stopped || dt <= 0f)
            {
                velocityValue = Vector3.zero;
                return;
            }
            Vector3 from = transform.position;
            Vector3 to = destinationValue;
            float left = Vector3.Distance(from, to) - stoppingDistance;
            if (left <= 0.001f)
            {
                velocityValue = Vector3.zero;
                return;
            }
            Vector3 next = Vector3.MoveTowards(from, to, Mathf.Min(speed * dt, left));
            velocityValue = (next - from) / dt;
            transform.position = next;
            Vector3 flat = new Vector3(to.x - from.x, 0f, to.z - from.z);
            if (flat.sqrMagnitude > 1e-6f)
            {
                transform.rotation = Quaternion.LookRotation(flat);
            }
        }
    }
}
