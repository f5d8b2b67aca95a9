// Stand-in for the Unity engine, written for this project: a navigation agent that walks straight
// to its destination, with no navigation mesh.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float acceleration = 8f;
        public float angularSpeed = 120f;
        public bool isStopped;
        [System.NonSerialized] Vector3? target;

        public Vector3 destination
        {
            get { return target ?? transform.position; }
            set { target = value; }
        }

        public float remainingDistance { get { return Vector3.Distance(transform.position, destination); } }

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            target = null;
            return true;
        }

        /// <summary>Walks toward the destination at speed, turning toward where it goes at angularSpeed, unless stopped.</summary>
        internal void Simulate(float dt)
        {
            if (isStopped || target == null) return;
            Vector3 offset = target.Value - transform.position;
            float step = speed * dt;
            if (offset.magnitude <= step)
            {
                transform.position = target.Value;
                return;
            }
            transform.position += offset.normalized * step;
            Vector3 flat = new Vector3(offset.x, 0, offset.z);
            if (flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
        }
    }
}
