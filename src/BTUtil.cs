/*
 * Sets a behavior tree's variables by name before the tree is enabled. A name the tree lacks is skipped.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

public static class BTUtil
{
    public static void SetGameObject(BehaviorTree bt, string name, GameObject value)
    {
        Set(bt, name, value);
    }

    public static void SetString(BehaviorTree bt, string name, string value)
    {
        Set(bt, name, value);
    }

    public static void SetInt(BehaviorTree bt, string name, int value)
    {
        Set(bt, name, value);
    }

    public static void SetFloat(BehaviorTree bt, string name, float value)
    {
        Set(bt, name, value);
    }

    public static void SetVector3(BehaviorTree bt, string name, Vector3 value)
    {
        Set(bt, name, value);
    }

    private static void Set<T>(BehaviorTree bt, string name, T value)
    {
        SharedVariable<T> v = (SharedVariable<T>)bt.GetVariable(name);
        if (v != null)
        {
            v.Value = value;
        }
    }
}
