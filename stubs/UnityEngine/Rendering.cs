// Stand-in for Unity's cameras, renderers, materials, shaders, textures, GUITexture/GUILayer and sprites (UnityEngine):
// a real perspective projection and visibility test, everything drawn held as data, so the game's scripts run outside Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float depth;
        public float farClipPlane = 1000f;
        public float nearClipPlane = 0.3f;
        public float fieldOfView = 60f;
        public bool hdr;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public bool orthographic;
        public bool useOcclusionCulling = true;

        // Unity's default orthographic half-height (not public here: src/ never sets it).
        internal float orthographicSize = 5f;

        float fixedAspect;
        bool aspectSet;

        // The screen's width / height unless set.
        public float aspect
        {
            get { return aspectSet ? fixedAspect : (Screen.height > 0 ? (float)Screen.width / Screen.height : 1f); }
            set { fixedAspect = value; aspectSet = true; }
        }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                {
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        float TanHalf()
        {
            return System.MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        // Screen pixels (origin bottom left) to a ray from the near plane through that point.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float nx = 2f * position.x / Screen.width - 1f, ny = 2f * position.y / Screen.height - 1f;
            Quaternion rotation = transform.rotation;
            Vector3 eye = transform.position;
            if (orthographic)
            {
                Vector3 start = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
                return new Ray(eye + rotation * start, rotation * Vector3.forward);
            }
            float ty = TanHalf();
            Vector3 look = new Vector3(nx * ty * aspect, ny * ty, 1f);
            return new Ray(eye + rotation * (look * nearClipPlane), rotation * look);
        }

        // World point to screen pixels (origin bottom left); z is the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float sx, sy;
            if (orthographic)
            {
                sx = p.x / (orthographicSize * aspect);
                sy = p.y / orthographicSize;
            }
            else
            {
                float z = System.MathF.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
                float ty = TanHalf();
                sx = p.x / (z * ty * aspect);
                sy = p.y / (z * ty);
            }
            return new Vector3((sx + 1f) * 0.5f * Screen.width, (sy + 1f) * 0.5f * Screen.height, p.z);
        }

        // In front, within the far plane and inside the field of view.
        internal bool Sees(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position);
            return s.z > 0f && s.z <= farClipPlane && s.x >= 0f && s.x <= Screen.width && s.y >= 0f && s.y <= Screen.height;
        }
    }

    public class Renderer : Component
    {
        static HashSet<Renderer> shown = new HashSet<Renderer>(ReferenceEqualityComparer.Instance);

        bool isEnabled = true;
        Material[] slots = new Material[0];

        [System.NonSerialized]
        bool visible;
        // True once this renderer uses materials of its own (made by the first read of material(s), or given to it).
        [System.NonSerialized]
        bool ownMaterials;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public bool isVisible { get { return visible; } }

        public Material sharedMaterial
        {
            get { return slots.Length > 0 ? slots[0] : null; }
            set
            {
                SetFirst(value);
                ownMaterials = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])slots.Clone(); }
            set
            {
                slots = value != null ? (Material[])value.Clone() : new Material[0];
                ownMaterials = false;
            }
        }

        public Material material
        {
            get
            {
                MakeOwn();
                return sharedMaterial;
            }
            set
            {
                SetFirst(value);
                ownMaterials = true;
            }
        }

        public Material[] materials
        {
            get
            {
                MakeOwn();
                return (Material[])slots.Clone();
            }
            set
            {
                slots = value != null ? (Material[])value.Clone() : new Material[0];
                ownMaterials = true;
            }
        }

        void SetFirst(Material value)
        {
            if (slots.Length == 0)
            {
                slots = new Material[1];
            }
            slots[0] = value;
        }

        // As Unity: reading material(s) first gives this renderer its own copies of the shared ones.
        void MakeOwn()
        {
            if (ownMaterials)
            {
                return;
            }
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i] != null)
                {
                    Material copy = new Material(slots[i]);
                    copy.name = slots[i].name + " (Instance)";
                    slots[i] = copy;
                }
            }
            ownMaterials = true;
        }

        // The render step: a renderer is visible while its position is seen by an enabled camera;
        // changes send OnBecameVisible / OnBecameInvisible to its object.
        internal static void RenderStep()
        {
            var cameras = new List<Camera>();
            foreach (Camera c in Object.FindObjectsOfType<Camera>())
            {
                if (c != null && c.enabled && c.gameObject.activeInHierarchy)
                {
                    cameras.Add(c);
                }
            }
            var now = new HashSet<Renderer>(ReferenceEqualityComparer.Instance);
            foreach (Renderer r in Object.FindObjectsOfType<Renderer>())
            {
                if (r == null || !r.enabled || !r.gameObject.activeInHierarchy)
                {
                    continue;
                }
                // Only the transform's position is tested against each camera here, unlike Unity,
                // which tests the renderer's bounds. So a large object whose pivot lies off screen
                // stays invisible here even when part of it would be drawn.
                Vector3 p = r.transform.position;
                foreach (Camera c in cameras)
                {
                    if (c.Sees(p))
                    {
                        now.Add(r);
                        break;
                    }
                }
            }
            HashSet<Renderer> before = shown;
            shown = now;
            foreach (Renderer r in before)
            {
                if (!now.Contains(r))
                {
                    r.visible = false;
                    if (r != null)
                    {
                        r.gameObject.SendMessage("OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            foreach (Renderer r in now)
            {
                if (!r.visible)
                {
                    r.visible = true;
                    r.gameObject.SendMessage("OnBecameVisible", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = { Vector3.zero, Vector3.forward };

        public int positionCount
        {
            get { return points.Length; }
            set { System.Array.Resize(ref points, value > 0 ? value : 0); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            points[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return points[index];
        }
    }

    // A shader is art: held by name only.
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();

        /// <summary>
        /// An unknown name still gives a new shader here, which is stored and given back on later
        /// calls, unlike Unity, where Shader.Find returns null for a shader it does not have.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!known.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                known[name] = shader;
            }
            return shader;
        }
    }

    // Colours and floats by property name; "color" is the "_Color" property.
    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public Color GetColor(string name)
        {
            Color value;
            return colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            return floats.TryGetValue(name, out value) ? value : 0f;
        }
    }

    public class Texture : Object
    {
        /// <summary>
        /// The size is held in internal fields and set only by the Texture2D constructor, unlike
        /// Unity, where width and height are public properties of every texture.
        /// </summary>
        internal int width;
        internal int height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class GUITexture : Behaviour
    {
        public Texture texture;
        public Rect pixelInset;
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }

    public class GUILayer : Behaviour
    {
    }

    public class Sprite : Object
    {
    }
}
