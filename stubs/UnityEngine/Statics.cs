// Stand-in for Unity's static services, enums and attributes (UnityEngine): Time, Input, Application, PlayerPrefs, Debug, Screen, fed by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeExact;
        internal static int frameCount;
        internal static float unscaledDeltaTime;
        private static float scale = 1f;

        public static float deltaTime { get; internal set; }

        public static float fixedDeltaTime { get; internal set; } = 0.02f;

        public static float time
        {
            get { return (float)timeExact; }
        }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Reset()
        {
            timeExact = 0;
            frameCount = 0;
            unscaledDeltaTime = 0f;
            deltaTime = 0f;
            fixedDeltaTime = 0.02f;
            scale = 1f;
        }
    }

    // Answers from what the host gives (Host.mousePosition, MouseDown/MouseUp, SetKey, touches).
    public static class Input
    {
        internal static readonly bool[] down = new bool[3];
        internal static readonly bool[] up = new bool[3];
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static Vector3 mousePosition
        {
            get { return Host.mousePosition; }
        }

        public static Touch[] touches
        {
            get { return Host.touches ?? new Touch[0]; }
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button >= 0 && button < down.Length && down[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button >= 0 && button < up.Length && up[button];
        }

        public static bool GetKey(KeyCode key)
        {
            return keys.Contains(key);
        }

        // The presses and releases are seen during one frame only.
        internal static void EndFrame()
        {
            System.Array.Clear(down, 0, down.Length);
            System.Array.Clear(up, 0, up.Length);
        }

        internal static void Reset()
        {
            EndFrame();
            keys.Clear();
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
    }

    public static class Application
    {
        internal static string levelName = "";
        internal static string pendingLevel;

        // The scene is loaded at the end of the frame (Host.RegisterScene gives the scenes).
        public static void LoadLevel(string name)
        {
            pendingLevel = name;
        }

        public static string loadedLevelName
        {
            get { return levelName; }
        }

        public static bool isPlaying
        {
            // This is fixed at true here, unlike Unity, where it is false in the editor outside
            // play mode.
            get { return true; }
        }
    }

    // Int values by key, read lazily from Host.PlayerPrefsFile ("key=value" lines) and written there on Save.
    public static class PlayerPrefs
    {
        private static Dictionary<string, int> values;

        private static Dictionary<string, int> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, int>();
                    string path = Host.PlayerPrefsFile;
                    if (System.IO.File.Exists(path))
                    {
                        foreach (string line in System.IO.File.ReadAllLines(path))
                        {
                            int eq = line.LastIndexOf('=');
                            int v;
                            if (eq > 0 && int.TryParse(line.Substring(eq + 1), out v))
                            {
                                values[line.Substring(0, eq)] = v;
                            }
                        }
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int v;
            return Values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        /// <summary>
        /// Only this call writes the file here, unlike Unity, which also writes the prefs to disk
        /// when the application quits.
        /// </summary>
        public static void Save()
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, int> e in Values)
            {
                lines.Add(e.Key + "=" + e.Value);
            }
            System.IO.File.WriteAllLines(Host.PlayerPrefsFile, lines);
        }

        // Forgets the values in memory; the next use reads the file again.
        internal static void Reset()
        {
            values = null;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(Format(message));
        }

        public static void LogWarning(object message)
        {
            System.Console.WriteLine("Warning: " + Format(message));
        }

        public static void LogWarning(object message, Object context)
        {
            // The context object is ignored here, unlike Unity, which links the message to that
            // object in the editor console.
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            System.Console.WriteLine("Error: " + Format(message));
        }

        /// <summary>
        /// The body is empty, so nothing is drawn, unlike Unity, which shows the line in the Scene
        /// view for the given duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        /// <summary>
        /// Empty here as well, unlike Unity, which draws the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }

        private static string Format(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }

    public static class Screen
    {
        internal static int screenWidth = 1280;
        internal static int screenHeight = 720;

        public static int width
        {
            get { return screenWidth; }
        }

        public static int height
        {
            get { return screenHeight; }
        }
    }

    public enum KeyCode
    {
        None = 0,
        A = 97
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum Space
    {
        World = 0,
        Self = 1
    }

    // The humanoid bones the scripts ask an Animator for (a bone is the descendant named as the member).
    public enum HumanBodyBones
    {
        Hips = 0,
        LeftUpperLeg = 1,
        RightUpperLeg = 2,
        LeftLowerLeg = 3,
        RightLowerLeg = 4,
        LeftFoot = 5,
        RightFoot = 6,
        Spine = 7,
        Chest = 8,
        Neck = 9,
        Head = 10,
        LeftUpperArm = 13,
        RightUpperArm = 14,
        LeftLowerArm = 15,
        RightLowerArm = 16,
        LeftHand = 17,
        RightHand = 18,
        LeftToes = 19,
        RightToes = 20
    }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : System.Attribute
    {
        internal readonly System.Type required;

        public RequireComponent(System.Type requiredComponent)
        {
            required = requiredComponent;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class HideInInspector : System.Attribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class SerializeField : System.Attribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        internal readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute
    {
        internal readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }
}
