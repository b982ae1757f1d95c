// Stand-in for Behavior Designer (BehaviorDesigner.Runtime): shared variables that tasks and their BehaviorTree read and write by name.
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    // A named value a tree shares with its tasks. IsShared: it names a tree variable.
    public abstract class SharedVariable
    {
        public string Name { get; set; }

        public bool IsShared
        {
            get { return !string.IsNullOrEmpty(Name); }
        }

        internal abstract object GetValue();
        internal abstract void SetValue(object value);
    }

    public class SharedBool : SharedVariable
    {
        public bool Value { get; set; }

        internal override object GetValue()
        {
            return Value;
        }

        internal override void SetValue(object value)
        {
            Value = value == null ? default(bool) : (bool)value;
        }

        public static implicit operator SharedBool(bool value)
        {
            return new SharedBool { Value = value };
        }
    }

    public class SharedInt : SharedVariable
    {
        public int Value { get; set; }

        internal override object GetValue()
        {
            return Value;
        }

        internal override void SetValue(object value)
        {
            Value = value == null ? default(int) : (int)value;
        }
    }

    public class SharedFloat : SharedVariable
    {
        public float Value { get; set; }

        internal override object GetValue()
        {
            return Value;
        }

        internal override void SetValue(object value)
        {
            Value = value == null ? default(float) : (float)value;
        }

        public static implicit operator SharedFloat(float value)
        {
            return new SharedFloat { Value = value };
        }
    }

    public class SharedString : SharedVariable
    {
        public string Value { get; set; }

        internal override object GetValue()
        {
            return Value;
        }

        internal override void SetValue(object value)
        {
            Value = value == null ? default(string) : (string)value;
        }

        public static implicit operator SharedString(string value)
        {
            return new SharedString { Value = value };
        }
    }

    public class SharedGameObject : SharedVariable
    {
        public GameObject Value { get; set; }

        internal override object GetValue()
        {
            return Value;
        }

        internal override void SetValue(object value)
        {
            Value = value == null ? default(GameObject) : (GameObject)value;
        }

        public static implicit operator SharedGameObject(GameObject value)
        {
            return new SharedGameObject { Value = value };
        }
    }

    public class SharedObject : SharedVariable
    {
        public UnityEngine.Object Value { get; set; }

        internal override object GetValue()
        {
            return Value;
        }

        internal override void SetValue(object value)
        {
            Value = value == null ? default(UnityEngine.Object) : (UnityEngine.Object)value;
        }
    }

    public class SharedVector3 : SharedVariable
    {
        public Vector3 Value { get; set; }

        internal override object GetValue()
        {
            return Value;
        }

        internal override void SetValue(object value)
        {
            Value = value == null ? default(Vector3) : (Vector3)value;
        }

        public static implicit operator SharedVector3(Vector3 value)
        {
            return new SharedVector3 { Value = value };
        }
    }

    public class SharedColor : SharedVariable
    {
        public Color Value { get; set; }

        internal override object GetValue()
        {
            return Value;
        }

        internal override void SetValue(object value)
        {
            Value = value == null ? default(Color) : (Color)value;
        }

        public static implicit operator SharedColor(Color value)
        {
            return new SharedColor { Value = value };
        }
    }
}
