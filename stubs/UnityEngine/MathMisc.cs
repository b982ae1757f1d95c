// Stand-in for Unity's Color, Rect, Mathf, Ray, LayerMask and Random (UnityEngine): plain math so the game's scripts run outside Unity.
namespace UnityEngine
{
    // RGBA colour with float channels in [0, 1].
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }
        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }

        // Linear interpolation of every channel; t is clamped to [0, 1].
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(
                a.r + (b.r - a.r) * t,
                a.g + (b.g - a.g) * t,
                a.b + (b.b - a.b) * t,
                a.a + (b.a - a.a) * t);
        }

        // Approximate comparison, as Unity does (treating the colour as a 4D vector).
        public static bool operator ==(Color lhs, Color rhs)
        {
            float dr = lhs.r - rhs.r, dg = lhs.g - rhs.g, db = lhs.b - rhs.b, da = lhs.a - rhs.a;
            return dr * dr + dg * dg + db * db + da * da < 9.99999944e-11f;
        }

        public static bool operator !=(Color lhs, Color rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            if (!(other is Color))
            {
                return false;
            }
            Color c = (Color)other;
            return r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
        }

        /// <summary>
        /// System.HashCode.Combine is seeded randomly per process, so this hash changes from run to
        /// run. Unity's Color hash is built from the channel hashes alone and stays the same.
        /// </summary>
        public override int GetHashCode()
        {
            return System.HashCode.Combine(r, g, b, a);
        }

        public override string ToString()
        {
            return "RGBA(" + MathFormat.F3(r) + ", " + MathFormat.F3(g) + ", " + MathFormat.F3(b) + ", " + MathFormat.F3(a) + ")";
        }
    }

    // Axis-aligned rectangle from (x, y) with width and height.
    public struct Rect
    {
        private float m_x;
        private float m_y;
        private float m_width;
        private float m_height;

        public Rect(float x, float y, float width, float height)
        {
            m_x = x;
            m_y = y;
            m_width = width;
            m_height = height;
        }

        public float x { get { return m_x; } set { m_x = value; } }
        public float y { get { return m_y; } set { m_y = value; } }
        public float width { get { return m_width; } set { m_width = value; } }
        public float height { get { return m_height; } set { m_height = value; } }

        public override string ToString()
        {
            return "(x:" + MathFormat.F1(x) + ", y:" + MathFormat.F1(y) + ", width:" + MathFormat.F1(width) + ", height:" + MathFormat.F1(height) + ")";
        }
    }

    // A half-line from origin along a unit direction.
    public struct Ray
    {
        private Vector3 m_origin;
        private Vector3 m_direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_origin = origin;
            m_direction = direction.normalized;
        }

        public Vector3 origin { get { return m_origin; } set { m_origin = value; } }
        public Vector3 direction { get { return m_direction; } set { m_direction = value.normalized; } }

        public override string ToString()
        {
            return "Origin: " + m_origin + ", Dir: " + m_direction;
        }
    }

    // A set of layers as a bit mask (bit n = layer n). Converts to and from int.
    public struct LayerMask
    {
        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }
    }

    // Float math helpers, in Unity's names.
    public static class Mathf
    {
        public const float PI = (float)System.Math.PI;
        public const float Infinity = float.PositiveInfinity;
        public const float NegativeInfinity = float.NegativeInfinity;
        public const float Deg2Rad = (float)(System.Math.PI / 180.0);
        public const float Rad2Deg = (float)(180.0 / System.Math.PI);
        /// <summary>
        /// This stub fixes Epsilon at float.Epsilon. Unity instead picks either this value or the
        /// smallest normal float, depending on whether the platform flushes denormals to zero.
        /// </summary>
        public static readonly float Epsilon = float.Epsilon;

        public static float Abs(float f)
        {
            return System.Math.Abs(f);
        }

        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            if (value > max)
            {
                return max;
            }
            return value;
        }

        public static float Clamp01(float value)
        {
            if (value < 0f)
            {
                return 0f;
            }
            if (value > 1f)
            {
                return 1f;
            }
            return value;
        }

        // Linear interpolation; t is clamped to [0, 1].
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (System.Math.Abs(target - current) <= maxDelta)
            {
                return target;
            }
            return current + (target >= current ? maxDelta : -maxDelta);
        }

        public static float Sqrt(float f)
        {
            return (float)System.Math.Sqrt(f);
        }

        public static float Sin(float f)
        {
            return (float)System.Math.Sin(f);
        }

        public static float Cos(float f)
        {
            return (float)System.Math.Cos(f);
        }

        public static float Atan2(float y, float x)
        {
            return (float)System.Math.Atan2(y, x);
        }
    }

    // Unity's global random numbers, backed by System.Random; setting `seed` restarts the sequence.
    public static class Random
    {
        private static int currentSeed = System.Environment.TickCount;
        /// <summary>
        /// System.Random runs a different algorithm from Unity's generator, so a given seed yields
        /// a different sequence of numbers here than in Unity.
        /// </summary>
        private static System.Random generator = new System.Random(currentSeed);

        public static int seed
        {
            get { return currentSeed; }
            set
            {
                currentSeed = value;
                generator = new System.Random(value);
            }
        }

        // A float in [0, 1], both ends included.
        public static float value
        {
            get { return (float)(generator.Next(0, 16777217) / 16777216.0); }
        }

        // An int in [min, max); min when max <= min.
        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return generator.Next(min, max);
        }

        // A float between a and b (inclusive), whichever of them is larger.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }
    }
}
