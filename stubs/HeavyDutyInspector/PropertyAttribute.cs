// Stand-in for Unity's PropertyAttribute (UnityEngine): base of the inspector-drawing field attributes; nothing draws them here.
namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : System.Attribute
    {
    }
}
