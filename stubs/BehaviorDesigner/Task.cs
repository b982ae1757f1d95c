// Stand-in for Behavior Designer (BehaviorDesigner.Runtime.Tasks): the task base classes and attributes the game's tasks build on.
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus
    {
        Inactive,
        Failure,
        Success,
        Running
    }

    // A step of a BehaviorTree. The tree sets gameObject/transform before the task runs.
    public abstract class Task
    {
        protected GameObject gameObject;
        protected Transform transform;

        public virtual void OnStart()
        {
        }

        public virtual TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        public virtual void OnEnd()
        {
        }

        public virtual void OnReset()
        {
        }

        // The given object, or the tree's own object when it is null (Unity's null rule).
        protected GameObject GetDefaultGameObject(GameObject go)
        {
            return go == null ? gameObject : go;
        }

        internal void SetOwner(GameObject owner)
        {
            gameObject = owner;
            transform = owner == null ? null : owner.transform;
        }
    }

    public abstract class Action : Task
    {
    }

    public abstract class Conditional : Task
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TaskCategoryAttribute : System.Attribute
    {
        internal readonly string category;

        public TaskCategoryAttribute(string category)
        {
            this.category = category;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TaskDescriptionAttribute : System.Attribute
    {
        internal readonly string description;

        public TaskDescriptionAttribute(string description)
        {
            this.description = description;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class RequiredFieldAttribute : System.Attribute
    {
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class TooltipAttribute : System.Attribute
    {
        internal readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }
}
