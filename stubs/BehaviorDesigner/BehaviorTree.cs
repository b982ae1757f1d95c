// Stand-in for Behavior Designer (BehaviorDesigner.Runtime): a BehaviorTree component that runs its tasks as one sequence.
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    // The host gives the tasks (run in order, as one sequence) and the tree's variables.
    // Nothing runs until EnableBehavior; then each Update advances the current task.
    public class BehaviorTree : MonoBehaviour
    {
        public List<Task> tasks = new List<Task>();
        public List<SharedVariable> variables = new List<SharedVariable>();
        public bool restartWhenComplete;

        [System.NonSerialized] private TaskStatus status = TaskStatus.Inactive;
        [System.NonSerialized] private int current;
        [System.NonSerialized] private bool currentStarted;
        [System.NonSerialized] private bool restartPending;
        [System.NonSerialized] private int run; // changes whenever the tree is started or stopped

        public TaskStatus ExecutionStatus
        {
            get { return status; }
        }

        /// <summary>
        /// In this stub, nothing starts a tree except this call. Behavior Designer's tree, by
        /// default, starts by itself when its component is enabled.
        /// </summary>
        public void EnableBehavior()
        {
            if (status == TaskStatus.Running)
            {
                return;
            }
            BindVariables();
            restartPending = false;
            current = 0;
            currentStarted = false;
            status = TaskStatus.Running;
            run++;
        }

        public void DisableBehavior()
        {
            restartPending = false;
            if (status != TaskStatus.Running)
            {
                status = TaskStatus.Inactive;
                return;
            }
            status = TaskStatus.Inactive;
            run++;
            if (currentStarted && current < tasks.Count && tasks[current] != null)
            {
                currentStarted = false;
                tasks[current].OnEnd();
            }
        }

        public SharedVariable GetVariable(string name)
        {
            foreach (SharedVariable variable in variables)
            {
                if (variable != null && variable.Name == name)
                {
                    return variable;
                }
            }
            return null;
        }

        // Replaces the tree's variable of that name (or adds it); tasks bound to the old one now use the new one.
        public void SetVariable(string name, SharedVariable item)
        {
            if (item == null)
            {
                return;
            }
            item.Name = name;
            SharedVariable old = GetVariable(name);
            if (old == item)
            {
                return;
            }
            if (old == null)
            {
                variables.Add(item);
                return;
            }
            variables[variables.IndexOf(old)] = item;
            foreach (Task task in tasks)
            {
                if (task == null)
                {
                    continue;
                }
                foreach (FieldInfo field in SharedFields(task))
                {
                    if (field.GetValue(task) == old && field.FieldType.IsInstanceOfType(item))
                    {
                        field.SetValue(task, item);
                    }
                }
            }
        }

        /// <summary>
        /// The stub advances the tree from the component's own Update, while Behavior Designer
        /// ticks its trees from a separate manager.
        /// </summary>
        void Update()
        {
            if (restartPending)
            {
                restartPending = false;
                EnableBehavior();
            }
            int thisRun = run;
            while (status == TaskStatus.Running && run == thisRun)
            {
                if (current >= tasks.Count)
                {
                    End(TaskStatus.Success);
                    return;
                }
                Task task = tasks[current];
                if (task == null)
                {
                    current++;
                    continue;
                }
                if (!currentStarted)
                {
                    currentStarted = true;
                    task.SetOwner(gameObject);
                    task.OnStart();
                    if (run != thisRun)
                    {
                        return;
                    }
                }
                TaskStatus result = task.OnUpdate();
                if (run != thisRun)
                {
                    return;
                }
                if (result == TaskStatus.Success || result == TaskStatus.Failure)
                {
                    currentStarted = false;
                    task.OnEnd();
                    if (run != thisRun)
                    {
                        return;
                    }
                    if (result == TaskStatus.Failure)
                    {
                        End(TaskStatus.Failure);
                        return;
                    }
                    current++;
                }
                else
                {
                    return;
                }
            }
        }

        private void End(TaskStatus result)
        {
            status = result;
            run++;
            restartPending = restartWhenComplete;
        }

        // Binds each task's shared variable fields that name a tree variable to that variable (one object for
        // the tree and all its tasks); a named variable the tree lacks is added to the tree. Unset fields get a
        // fresh variable, as the editor's serialized tasks always hold one.
        private void BindVariables()
        {
            foreach (Task task in tasks)
            {
                if (task == null)
                {
                    continue;
                }
                task.SetOwner(gameObject);
                foreach (FieldInfo field in SharedFields(task))
                {
                    SharedVariable value = (SharedVariable)field.GetValue(task);
                    if (value == null)
                    {
                        if (!field.FieldType.IsAbstract)
                        {
                            field.SetValue(task, System.Activator.CreateInstance(field.FieldType));
                        }
                        continue;
                    }
                    if (string.IsNullOrEmpty(value.Name))
                    {
                        continue;
                    }
                    SharedVariable shared = GetVariable(value.Name);
                    if (shared == null)
                    {
                        variables.Add(value);
                    }
                    else if (shared != value && field.FieldType.IsInstanceOfType(shared))
                    {
                        field.SetValue(task, shared);
                    }
                }
            }
        }

        private static IEnumerable<FieldInfo> SharedFields(Task task)
        {
            foreach (FieldInfo field in task.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (typeof(SharedVariable).IsAssignableFrom(field.FieldType))
                {
                    yield return field;
                }
            }
        }
    }
}
