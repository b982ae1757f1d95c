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
    }

    // The typed value; each Shared* below fixes its type.
    public abstract class SharedVariable<T> : SharedVariable
    {
        public T Value { get; set; }
    }

    public class SharedBool : SharedVariable<bool>
    {
        public static implicit operator SharedBool(bool value)
        {
            return new SharedBool { Value = value };
        }
    }

    public class SharedInt : SharedVariable<int>
    {
    }

    public class SharedFloat : SharedVariable<float>
    {
        public static implicit operator SharedFloat(float value)
        {
            return new SharedFloat { Value = value };
        }
    }

    public class SharedString : SharedVariable<string>
    {
        public static implicit operator SharedString(string value)
        {
            return new SharedString { Value = value };
        }
    }

    public class SharedGameObject : SharedVariable<GameObject>
    {
        public static implicit operator SharedGameObject(GameObject value)
        {
            return new SharedGameObject { Value = value };
        }
    }

    public class SharedObject : SharedVariable<Object>
    {
    }

    public class SharedVector3 : SharedVariable<Vector3>
    {
        public static implicit operator SharedVector3(Vector3 value)
        {
            return new SharedVector3 { Value = value };
        }
    }

    public class SharedColor : SharedVariable<Color>
    {
        public static implicit operator SharedColor(Color value)
        {
            return new SharedColor { Value = value };
        }
    }
}
