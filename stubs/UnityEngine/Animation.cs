// Stand-in for Unity's Animator, animator controllers and clips (UnityEngine): parameters, the current state and the
// clips' lengths are held as data (nothing is animated), so the game's scripts run outside Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        // Seconds; the host gives it (a clip here is a blank placeholder with a name and a length).
        public float length;
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>(System.StringComparer.OrdinalIgnoreCase);

        public AnimatorOverrideController()
        {
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[string name]
        {
            get
            {
                AnimationClip clip;
                return clips.TryGetValue(name, out clip) ? clip : null;
            }
            set { clips[name] = value; }
        }

        // The clip for a state: the one whose key or clip name matches the state name, ignoring case (and '-', '_', ' ').
        internal AnimationClip ClipFor(string state)
        {
            foreach (var pair in clips)
            {
                if (pair.Value != null && (SameName(pair.Key, state) || SameName(pair.Value.name, state)))
                {
                    return pair.Value;
                }
            }
            var inner = runtimeAnimatorController as AnimatorOverrideController;
            return inner != null && inner != this ? inner.ClipFor(state) : null;
        }

        static string Plain(string s)
        {
            var letters = new System.Text.StringBuilder();
            foreach (char ch in s ?? "")
            {
                if (char.IsLetterOrDigit(ch))
                {
                    letters.Append(char.ToLowerInvariant(ch));
                }
            }
            return letters.ToString();
        }

        static bool SameName(string a, string b)
        {
            return Plain(a) == Plain(b);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string state;
        readonly float seconds;

        internal AnimatorStateInfo(string state, float seconds)
        {
            this.state = state;
            this.seconds = seconds;
        }

        public float length { get { return seconds; } }

        public bool IsName(string name)
        {
            return name == state || name == "Base Layer." + state;
        }
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        public bool applyRootMotion;
        public RuntimeAnimatorController runtimeAnimatorController;

        [System.NonSerialized]
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [System.NonSerialized]
        Dictionary<string, int> ints = new Dictionary<string, int>();
        [System.NonSerialized]
        string state = "";

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return bools.TryGetValue(name, out value) && value;
        }

        public void SetInteger(string name, int value)
        {
            ints[name] = value;
        }

        public int GetInteger(string name)
        {
            int value;
            return ints.TryGetValue(name, out value) ? value : 0;
        }

        public void Play(string stateName)
        {
            state = stateName;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            state = stateName;
        }

        // length: the current state's clip from the override controller, or 1 second when there is none.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var overrides = runtimeAnimatorController as AnimatorOverrideController;
            AnimationClip clip = overrides != null ? overrides.ClipFor(state) : null;
            return new AnimatorStateInfo(state, clip != null ? clip.length : 1f);
        }

        // A humanoid bone is the descendant named as the HumanBodyBones member ("Head", "LeftHand", ...).
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            return FindDescendant(transform, humanBoneId.ToString());
        }

        static Transform FindDescendant(Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                Transform found = child.gameObject.name == name ? child : FindDescendant(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
