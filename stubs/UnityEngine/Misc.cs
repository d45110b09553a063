// Stands in for UnityEngine.AI (NavMeshAgent moves straight to its destination; NavMesh queries answer from the plain ground),
// UnityEngine.Profiling (no-op samples) and UnityEngine.Assertions (Assert raises AssertionException like Unity's).
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public enum NavMeshObstacleShape { Capsule, Box }
    public struct NavMeshHit { public Vector3 position { get; set; } public Vector3 normal { get; set; } public float distance { get; set; } public int mask { get; set; } public bool hit { get; set; } }
    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        public Vector3[] corners => m_Corners;
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public void ClearCorners() { m_Corners = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
        public int GetCornersNonAlloc(Vector3[] results) { int n = Math.Min(results.Length, m_Corners.Length); Array.Copy(m_Corners, results, n); return n; }
    }
    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>
        /// Always succeeds with a complete two-corner straight path from source to target and
        /// ignores areaMask, whereas Unity searches the baked mesh and can report a partial or
        /// invalid path or return false.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.m_Corners = new[] { sourcePosition, targetPosition }; path.status = NavMeshPathStatus.PathComplete; return true;
        }
        /// <summary>
        /// Reports the source point itself as a hit whatever maxDistance is; Unity returns the
        /// nearest mesh point within maxDistance and false when there is none.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        { hit = new NavMeshHit { position = sourcePosition, hit = true, distance = 0, normal = Vector3.up }; return true; }
        /// <summary>
        /// Never finds a blocking edge, so it always returns false with hit at the target; Unity
        /// returns true when the ray leaves the mesh.
        /// </summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        { hit = new NavMeshHit { position = targetPosition, distance = Vector3.Distance(sourcePosition, targetPosition) }; return false; }
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask) { hit = new NavMeshHit { position = sourcePosition }; return false; }
        /// <summary>
        /// Every name maps to area 0 here; Unity returns -1 for a name it does not know.
        /// </summary>
        public static int GetAreaFromName(string areaName) => 0;
        public static float avoidancePredictionTime { get; set; } = 2f;
    }
    /// <summary>Moves its transform straight towards the destination at speed (no mesh, no avoidance).</summary>
    public sealed class NavMeshAgent : Behaviour
    {
        Vector3 m_Destination; bool m_HasPath; Vector3 m_Velocity;
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float baseOffset { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool autoRepath { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;
        public bool isStopped { get; set; }
        public int areaMask { get; set; } = -1;
        public int agentTypeID { get; set; }
        public int avoidancePriority { get; set; } = 50;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; }
        public bool isOnNavMesh => isActiveAndEnabled;
        public bool isOnOffMeshLink => false;
        public bool pathPending => false;
        public bool hasPath => m_HasPath;
        public NavMeshPathStatus pathStatus => m_HasPath ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
        public Vector3 destination { get => m_Destination; set => SetDestination(value); }
        public Vector3 nextPosition { get => transform.position; set => transform.position = value; }
        public Vector3 steeringTarget => m_Destination;
        public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }
        public Vector3 desiredVelocity => m_HasPath ? (m_Destination - transform.position).normalized * speed : Vector3.zero;
        public float remainingDistance => m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0f;
        public NavMeshPath path { get { var p = new NavMeshPath(); if (m_HasPath) NavMesh.CalculatePath(transform.position, m_Destination, areaMask, p); return p; } set { if (value != null && value.corners.Length > 0) SetDestination(value.corners[value.corners.Length - 1]); } }
        public bool SetDestination(Vector3 target) { m_Destination = target; m_HasPath = true; return true; }
        public bool SetPath(NavMeshPath p) { path = p; return true; }
        public void ResetPath() { m_HasPath = false; m_Velocity = Vector3.zero; }
        public bool Warp(Vector3 newPosition) { transform.position = newPosition; m_HasPath = false; return true; }
        public void Move(Vector3 offset) { transform.position += offset; }
        public void Stop() { isStopped = true; }
        public void Resume() { isStopped = false; }
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath p) => NavMesh.CalculatePath(transform.position, targetPosition, areaMask, p);
        public bool SamplePathPosition(int areaMask, float maxDistance, out NavMeshHit hit) { hit = new NavMeshHit { position = transform.position }; return false; }
        public bool Raycast(Vector3 targetPosition, out NavMeshHit hit) => NavMesh.Raycast(transform.position, targetPosition, out hit, areaMask);
        internal override bool StandInTicks => true;
        internal override void StandInTick()
        {
            if (!m_HasPath || isStopped) { m_Velocity = Vector3.zero; return; }
            var pos = transform.position; var to = m_Destination - pos; to.y = 0; float dist = to.magnitude;
            if (dist <= Math.Max(stoppingDistance, 1e-3f)) { m_Velocity = Vector3.zero; return; }
            float step = Math.Min(dist - stoppingDistance, speed * Time.deltaTime);
            // Velocity jumps straight to full speed and the step ignores acceleration and
            // autoBraking, unlike Unity's agent, which speeds up and brakes along its path.
            m_Velocity = to / dist * speed;
            if (updatePosition) transform.position = pos + to / dist * step;
            if (updateRotation && dist > 1e-4f) transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(to), angularSpeed * Time.deltaTime);
        }
    }
    public sealed class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Box;
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool carving { get; set; }
        public Vector3 velocity { get; set; }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
        /// <summary>
        /// All three memory figures read the managed heap through GC.GetTotalMemory, not Unity's
        /// native allocator counts.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => GC.GetTotalMemory(false);
    }
    public class CustomSampler { public static CustomSampler Create(string name) => new CustomSampler(); public void Begin() { } public void End() { } }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { } }
    public static class Assert
    {
        public static bool raiseExceptions = true;
        static void Fail(string message, string user) { if (raiseExceptions) throw new AssertionException(message, user); Debug.LogAssertion(message + (user != null ? "\n" + user : "")); }
        public static void IsTrue(bool condition) { if (!condition) Fail("Value was False", null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { if (condition) Fail("Value was True", null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value) { if (!IsNullLike(value)) Fail("Value was not Null", null); }
        public static void IsNull(object value, string message) { if (!IsNullLike(value)) Fail("Value was not Null", message); }
        public static void IsNotNull(object value) { if (IsNullLike(value)) Fail("Value was Null", null); }
        public static void IsNotNull(object value, string message) { if (IsNullLike(value)) Fail("Value was Null", message); }
        static bool IsNullLike(object v) => v == null || (v is Object o && o == null);
        public static void AreEqual<T>(T expected, T actual) { if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message) { if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual) { if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, null); }
        public static void AreNotEqual<T>(T expected, T actual, string message) { if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message); }
        public static void AreApproximatelyEqual(float expected, float actual) { if (!Mathf.Approximately(expected, actual)) Fail("Values are not close enough.", null); }
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) { if (Math.Abs(expected - actual) > tolerance) Fail("Values are not close enough.", null); }
    }
}
