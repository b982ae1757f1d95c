// Stand-in for Unity's colliders, Rigidbody, joints and Collision (UnityEngine): plain shapes and bodies that Physics tests and moves, so the game's scripts run outside Unity.
namespace UnityEngine
{
    public class Collider : Component
    {
        static int lastId;

        [System.NonSerialized]
        internal int id = ++lastId;

        bool isEnabled = true;
        public bool isTrigger;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        // The Rigidbody on this object or its nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        internal Vector3 WorldPoint(Vector3 local)
        {
            return transform.position + transform.rotation * local;
        }

        internal virtual Shape WorldShape()
        {
            return null;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Shape WorldShape()
        {
            Vector3 c = WorldPoint(center);
            return Shape.Swept(c, c, radius);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Shape WorldShape()
        {
            return Shape.Box(WorldPoint(center), transform.rotation, size);
        }
    }

    // Upright along the object's Y axis, as Unity's default capsule direction.
    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        internal override Shape WorldShape()
        {
            Vector3 c = WorldPoint(center);
            float reach = height * 0.5f - radius;
            Vector3 up = transform.rotation * Vector3.up * (reach > 0f ? reach : 0f);
            return Shape.Swept(c - up, c + up, radius);
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool detectCollisions = true;
        public Vector3 velocity;

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        // As Unity's default force mode on a body of mass 1: the velocity changes by force * fixedDeltaTime,
        // away from the centre, fading to nothing at the radius (a radius of 0 gives the full force everywhere).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            if (isKinematic)
            {
                return;
            }
            Vector3 away = transform.position - explosionPosition;
            float distance = away.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            float fade = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 direction = distance > 1e-5f ? away / distance : Vector3.up;
            velocity += direction * (explosionForce * fade * Time.fixedDeltaTime);
        }
    }

    // Joints hold their connection only; nothing is solved.
    public class Joint : Component
    {
        public Rigidbody connectedBody;
    }

    public class CharacterJoint : Joint
    {
    }

    public class Collision
    {
        readonly Collider other;

        internal Collision(Collider other)
        {
            this.other = other;
        }

        public Collider collider { get { return other; } }
        public Rigidbody rigidbody { get { return other != null ? other.attachedRigidbody : null; } }
    }
}
