// Stand-in for Heavy-Duty Inspector (HeavyDutyInspector): the field attributes and Scene reference the game's scripts use; the inspector that draws them is Unity's editor and is not rebuilt.
using UnityEngine;

namespace HeavyDutyInspector
{
    // Hides the field in the inspector unless conditionMember has one of the values (or the bool value).
    public class HideConditionalAttribute : PropertyAttribute
    {
        internal readonly string conditionMember;
        internal readonly int[] enumValues;
        internal readonly bool boolValue;
        internal readonly bool isBool;

        public HideConditionalAttribute(string conditionMember, params int[] values)
        {
            this.conditionMember = conditionMember;
            enumValues = values ?? new int[0];
        }

        public HideConditionalAttribute(string conditionMember, bool value)
        {
            this.conditionMember = conditionMember;
            boolValue = value;
            isBool = true;
            enumValues = new int[0];
        }
    }

    public class CommentAttribute : PropertyAttribute
    {
        internal readonly string comment;

        public CommentAttribute(string comment)
        {
            this.comment = comment;
        }
    }

    // An inspector button that calls methodName on the object.
    public class ButtonAttribute : PropertyAttribute
    {
        internal readonly string buttonText;
        internal readonly string methodName;
        internal readonly bool hideVariable;

        public ButtonAttribute(string buttonText, string methodName)
        {
            this.buttonText = buttonText;
            this.methodName = methodName;
        }

        public ButtonAttribute(string buttonText, string methodName, bool hideVariable)
        {
            this.buttonText = buttonText;
            this.methodName = methodName;
            this.hideVariable = hideVariable;
        }
    }

    // The inspector calls callbackMethodName on the object when the field changes.
    public class ChangeCheckCallbackAttribute : PropertyAttribute
    {
        internal readonly string callbackMethodName;

        public ChangeCheckCallbackAttribute(string callbackMethodName)
        {
            this.callbackMethodName = callbackMethodName;
        }
    }

    // A scene picked in the inspector; converts to the scene's name.
    [System.Serializable]
    public class Scene
    {
        public string name;

        public Scene()
        {
        }

        public Scene(string name)
        {
            this.name = name;
        }

        public static implicit operator string(Scene scene)
        {
            return scene == null ? null : scene.name;
        }
    }
}
