// Stand-in for Unity's NavMeshAgent and NavMeshPath (UnityEngine, where Unity 5 had them): there is no navmesh, so a path is
// the straight line to the destination and the agent walks it on its own level, so the game's scripts run outside Unity.
namespace UnityEngine
{
    public class NavMeshPath
    {
        Vector3[] points = new Vector3[0];

        public Vector3[] corners
        {
            get { return points; }
            internal set { points = value; }
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float radius = 0.5f;
        public float angularSpeed = 120f;
        public float baseOffset;
        public float speed = 3.5f;
        public float stoppingDistance;

        [System.NonSerialized]
        bool walking;
        [System.NonSerialized]
        Vector3 target;
        // Stop holds the agent until Resume, as Unity's does; a new destination does not release it.
        [System.NonSerialized]
        bool stopped;

        public bool hasPath { get { return walking; } }
        public bool pathPending { get { return false; } }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            this.target = target;
            walking = true;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            path.corners = new[] { transform.position, targetPosition };
            return true;
        }

        public void Stop()
        {
            walking = false;
            stopped = true;
        }

        public void Resume()
        {
            stopped = false;
        }

        public void ResetPath()
        {
            walking = false;
        }

        static Vector3 Flat(Vector3 v)
        {
            return new Vector3(v.x, 0f, v.z);
        }

        void OnDisable()
        {
            walking = false;
        }

        // Called by the frame loop: walk toward the destination at speed, turning (about Y) at angularSpeed.
        void Update()
        {
            if (!walking || stopped)
            {
                return;
            }
            float dt = Time.deltaTime;
            float arrive = Mathf.Max(stoppingDistance, 0.01f);
            Vector3 to = Flat(target - transform.position);
            float distance = to.magnitude;
            if (distance > arrive)
            {
                Vector3 way = to / distance;
                float step = Mathf.Min(speed * dt, distance - stoppingDistance);
                transform.position += way * step;

                float yaw = transform.rotation.eulerAngles.y;
                float wanted = Mathf.Atan2(way.x, way.z) * Mathf.Rad2Deg;
                float turn = ((wanted - yaw) % 360f + 540f) % 360f - 180f;
                float most = angularSpeed * dt;
                transform.rotation = Quaternion.Euler(0f, yaw + Mathf.Clamp(turn, -most, most), 0f);
                distance -= step;
            }
            if (distance <= arrive)
            {
                walking = false;
            }
        }
    }
}
