// Stand-in for Unity's Physics and RaycastHit (UnityEngine): plain ray, overlap and contact tests against spheres, boxes and upright capsules so the game's scripts run outside Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider hitCollider;
        internal Vector3 hitPoint;
        internal Vector3 hitNormal;
        internal float hitDistance;

        public Collider collider { get { return hitCollider; } }
        public Rigidbody rigidbody { get { return hitCollider != null ? hitCollider.attachedRigidbody : null; } }

        // As in Unity: the rigidbody's transform when the collider has one, else the collider's own.
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                return body != null ? body.transform : (hitCollider != null ? hitCollider.transform : null);
            }
        }

        public Vector3 point { get { return hitPoint; } }
        public Vector3 normal { get { return hitNormal; } }
        public float distance { get { return hitDistance; } }
    }

    public static class Physics
    {
        // Unity's default query mask: every layer but 2 ("Ignore Raycast").
        internal const int DefaultRaycastLayers = ~(1 << 2);

        // Contacts of the last step, keyed by the pair of collider ids.
        static Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();

        sealed class Contact
        {
            internal Collider a;
            internal Collider b;
            internal bool trigger;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            return Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        internal static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = Cast(origin, direction, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            return Cast(origin, direction, maxDistance, DefaultRaycastLayers, false).ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return Cast(ray.origin, ray.direction, float.PositiveInfinity, DefaultRaycastLayers, false).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var result = new List<Collider>();
            foreach (Collider c in Live())
            {
                Shape s = c.WorldShape();
                if (s != null && s.Distance(position) <= radius)
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        // Enabled colliders on active objects of the scene.
        internal static List<Collider> Live()
        {
            var list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c != null && c.enabled && c.gameObject.activeInHierarchy)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        // Every hit along the ray, nearest first (RaycastAll, as in Unity, keeps no order: here the scene's);
        // shapes the ray starts inside are never hit.
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, bool nearestFirst = true)
        {
            var hits = new List<RaycastHit>();
            float length = direction.magnitude;
            if (length < 1e-6f)
            {
                return hits;
            }
            Vector3 dir = direction / length;
            foreach (Collider c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                Shape s = c.WorldShape();
                float t;
                Vector3 n;
                if (s != null && s.Ray(origin, dir, out t, out n) && t <= maxDistance)
                {
                    hits.Add(new RaycastHit { hitCollider = c, hitPoint = origin + dir * t, hitNormal = n, hitDistance = t });
                }
            }
            if (nearestFirst)
            {
                hits.Sort((x, y) => x.hitDistance.CompareTo(y.hitDistance));
            }
            return hits;
        }

        // One fixed step: bodies move by their velocity, then contacts are compared with the last step.
        internal static void Simulate(float dt)
        {
            var moves = new List<KeyValuePair<Rigidbody, Vector3>>();
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body != null && !body.isKinematic && body.gameObject.activeInHierarchy && body.velocity.sqrMagnitude > 0f)
                {
                    moves.Add(new KeyValuePair<Rigidbody, Vector3>(body, body.transform.position + body.velocity * dt));
                }
            }
            // Parents first, so each body ends at its own world target even inside a moving hierarchy.
            moves.Sort((x, y) => Depth(x.Key.transform).CompareTo(Depth(y.Key.transform)));
            foreach (var move in moves)
            {
                move.Key.transform.position = move.Value;
            }

            List<Collider> live = Live();
            var shapes = new Shape[live.Count];
            var bodies = new Rigidbody[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                shapes[i] = live[i].WorldShape();
                bodies[i] = live[i].attachedRigidbody;
            }

            var now = new Dictionary<long, Contact>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (a.gameObject == b.gameObject || (ra != null && ra == rb) || shapes[i] == null || shapes[j] == null)
                    {
                        continue;
                    }
                    if ((ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions))
                    {
                        continue;
                    }
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool moving = (ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic);
                    if ((trigger || moving) && Shape.Overlap(shapes[i], shapes[j]))
                    {
                        now[Key(a, b)] = new Contact { a = a, b = b, trigger = trigger };
                    }
                }
            }

            Dictionary<long, Contact> before = contacts;
            contacts = now;
            foreach (var pair in before)
            {
                Contact c;
                if (pair.Value.trigger && !(now.TryGetValue(pair.Key, out c) && c.trigger))
                {
                    Send(pair.Value.a, "OnTriggerExit", pair.Value.b);
                    Send(pair.Value.b, "OnTriggerExit", pair.Value.a);
                }
            }
            foreach (var pair in now)
            {
                Contact old;
                Contact c = pair.Value;
                bool had = before.TryGetValue(pair.Key, out old) && old.trigger == c.trigger;
                if (c.trigger)
                {
                    string message = had ? "OnTriggerStay" : "OnTriggerEnter";
                    Send(c.a, message, c.b);
                    Send(c.b, message, c.a);
                }
                else if (!had)
                {
                    // No bounce: a moving body stops where it meets something solid.
                    Halt(c.a.attachedRigidbody);
                    Halt(c.b.attachedRigidbody);
                    Send(c.a, "OnCollisionEnter", new Collision(c.b));
                    Send(c.b, "OnCollisionEnter", new Collision(c.a));
                }
            }
        }

        static void Halt(Rigidbody body)
        {
            if (body != null && !body.isKinematic)
            {
                body.velocity = Vector3.zero;
            }
        }

        // The collider's object gets the message, and the attached rigidbody's object when that is another one.
        static void Send(Collider self, string message, object argument)
        {
            if (self == null)
            {
                return;
            }
            GameObject go = self.gameObject;
            go.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != go)
            {
                body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            }
        }

        static long Key(Collider a, Collider b)
        {
            int lo = a.id < b.id ? a.id : b.id, hi = a.id < b.id ? b.id : a.id;
            return ((long)lo << 32) | (uint)hi;
        }

        static int Depth(Transform t)
        {
            int depth = 0;
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                depth++;
            }
            return depth;
        }
    }

    // A collider's shape in world space: a swept sphere (segment a-b with radius r; a == b for a sphere) or an oriented box.
    internal sealed class Shape
    {
        internal bool box;
        internal Vector3 a, b;
        internal float r;
        internal Vector3 center;
        internal Vector3[] axis;
        internal float[] half;
        internal float bound;

        internal static Shape Swept(Vector3 a, Vector3 b, float r)
        {
            return new Shape { a = a, b = b, r = r, center = (a + b) * 0.5f, bound = (b - a).magnitude * 0.5f + r };
        }

        internal static Shape Box(Vector3 center, Quaternion rotation, Vector3 size)
        {
            var s = new Shape { box = true, center = center };
            s.axis = new[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
            s.half = new[] { Abs(size.x) * 0.5f, Abs(size.y) * 0.5f, Abs(size.z) * 0.5f };
            s.bound = new Vector3(s.half[0], s.half[1], s.half[2]).magnitude;
            return s;
        }

        static float Abs(float v)
        {
            return v < 0f ? -v : v;
        }

        static Vector3 OnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < 1e-12f)
            {
                return a;
            }
            float t = Vector3.Dot(p - a, ab) / len2;
            return a + ab * (t < 0f ? 0f : (t > 1f ? 1f : t));
        }

        internal Vector3 Closest(Vector3 p)
        {
            if (!box)
            {
                Vector3 s = OnSegment(p, a, b);
                Vector3 d = p - s;
                float len = d.magnitude;
                return len <= r ? p : s + d * (r / len);
            }
            Vector3 q = center;
            for (int i = 0; i < 3; i++)
            {
                float t = Vector3.Dot(p - center, axis[i]);
                q += axis[i] * (t < -half[i] ? -half[i] : (t > half[i] ? half[i] : t));
            }
            return q;
        }

        // Distance from a point to the shape's surface, 0 inside.
        internal float Distance(Vector3 p)
        {
            return (p - Closest(p)).magnitude;
        }

        internal bool Contains(Vector3 p)
        {
            if (!box)
            {
                return (p - OnSegment(p, a, b)).sqrMagnitude < r * r;
            }
            for (int i = 0; i < 3; i++)
            {
                if (Abs(Vector3.Dot(p - center, axis[i])) >= half[i])
                {
                    return false;
                }
            }
            return true;
        }

        // First entry of a ray (unit direction) into the shape; none when it starts inside.
        internal bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            if (Contains(o))
            {
                return false;
            }
            if (box)
            {
                return RayBox(o, d, out t, out normal);
            }
            float s;
            if (RaySphere(o, d, a, r, out s) && s < t)
            {
                t = s;
            }
            if (RaySphere(o, d, b, r, out s) && s < t)
            {
                t = s;
            }
            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len > 1e-6f)
            {
                // The side of the cylinder between the end spheres.
                Vector3 u = ab / len;
                Vector3 w = o - a;
                Vector3 dp = d - u * Vector3.Dot(d, u);
                Vector3 wp = w - u * Vector3.Dot(w, u);
                float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(wp, dp), qc = Vector3.Dot(wp, wp) - r * r;
                float disc = qb * qb - qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    s = (-qb - System.MathF.Sqrt(disc)) / qa;
                    float along = Vector3.Dot(w + d * s, u);
                    if (s >= 0f && s < t && along >= 0f && along <= len)
                    {
                        t = s;
                    }
                }
            }
            if (float.IsPositiveInfinity(t))
            {
                return false;
            }
            Vector3 p = o + d * t;
            normal = (p - OnSegment(p, a, b)).normalized;
            return true;
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r;
            float disc = b * b - cc;
            t = disc >= 0f ? -b - System.MathF.Sqrt(disc) : -1f;
            return t >= 0f;
        }

        bool RayBox(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            normal = Vector3.zero;
            t = 0f;
            for (int i = 0; i < 3; i++)
            {
                float lo = Vector3.Dot(o - center, axis[i]), ld = Vector3.Dot(d, axis[i]);
                if (Abs(ld) < 1e-9f)
                {
                    if (Abs(lo) > half[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-half[i] - lo) / ld, t2 = (half[i] - lo) / ld;
                float enter = t1 < t2 ? t1 : t2, exit = t1 < t2 ? t2 : t1;
                if (enter > tmin)
                {
                    tmin = enter;
                    normal = ld > 0f ? -axis[i] : axis[i];
                }
                if (exit < tmax)
                {
                    tmax = exit;
                }
                if (tmin > tmax)
                {
                    return false;
                }
            }
            t = tmin;
            return tmin >= 0f;
        }

        internal static bool Overlap(Shape p, Shape q)
        {
            if ((p.center - q.center).magnitude > p.bound + q.bound)
            {
                return false;
            }
            if (p.box && q.box)
            {
                return BoxBox(p, q);
            }
            if (p.box)
            {
                return Overlap(q, p);
            }
            // p is a swept sphere: the nearest its segment comes to q.
            return MinAlong(p.a, p.b, x => q.Distance(x)) <= p.r;
        }

        // Minimum of a convex function of a point moving along a segment (golden-section search).
        static float MinAlong(Vector3 a, Vector3 b, System.Func<Vector3, float> f)
        {
            if ((b - a).sqrMagnitude < 1e-12f)
            {
                return f(a);
            }
            const float g = 0.618034f;
            float lo = 0f, hi = 1f;
            float x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo);
            float f1 = f(a + (b - a) * x1), f2 = f(a + (b - a) * x2);
            for (int i = 0; i < 40; i++)
            {
                if (f1 < f2)
                {
                    hi = x2;
                    x2 = x1;
                    f2 = f1;
                    x1 = hi - g * (hi - lo);
                    f1 = f(a + (b - a) * x1);
                }
                else
                {
                    lo = x1;
                    x1 = x2;
                    f1 = f2;
                    x2 = lo + g * (hi - lo);
                    f2 = f(a + (b - a) * x2);
                }
            }
            float best = f1 < f2 ? f1 : f2;
            float ends = f(a) < f(b) ? f(a) : f(b);
            return best < ends ? best : ends;
        }

        // Separating-axis test of two oriented boxes (face axes and edge cross products).
        static bool BoxBox(Shape p, Shape q)
        {
            Vector3 between = q.center - p.center;
            var axes = new List<Vector3>(15);
            for (int i = 0; i < 3; i++)
            {
                axes.Add(p.axis[i]);
                axes.Add(q.axis[i]);
                for (int j = 0; j < 3; j++)
                {
                    axes.Add(Vector3.Cross(p.axis[i], q.axis[j]));
                }
            }
            foreach (Vector3 l in axes)
            {
                if (l.sqrMagnitude < 1e-10f)
                {
                    continue;
                }
                if (Abs(Vector3.Dot(between, l)) > p.Extent(l) + q.Extent(l))
                {
                    return false;
                }
            }
            return true;
        }

        float Extent(Vector3 l)
        {
            return Abs(Vector3.Dot(axis[0], l)) * half[0] + Abs(Vector3.Dot(axis[1], l)) * half[1] + Abs(Vector3.Dot(axis[2], l)) * half[2];
        }
    }
}
