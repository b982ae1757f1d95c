/*
 * Sets a behavior tree's variables by name before the tree is enabled. A name the tree lacks is skipped.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

public static class BTUtil
{
    public static void SetGameObject(BehaviorTree bt, string name, GameObject value)
    {
        SharedGameObject v = (SharedGameObject)bt.GetVariable(name);
        if (v != null)
        {
            v.Value = value;
        }
    }

    public static void SetString(BehaviorTree bt, string name, string value)
    {
        SharedString v = (SharedString)bt.GetVariable(name);
        if (v != null)
        {
            v.Value = value;
        }
    }

    public static void SetInt(BehaviorTree bt, string name, int value)
    {
        SharedInt v = (SharedInt)bt.GetVariable(name);
        if (v != null)
        {
            v.Value = value;
        }
    }

    public static void SetFloat(BehaviorTree bt, string name, float value)
    {
        SharedFloat v = (SharedFloat)bt.GetVariable(name);
        if (v != null)
        {
            v.Value = value;
        }
    }

    public static void SetVector3(BehaviorTree bt, string name, Vector3 value)
    {
        SharedVector3 v = (SharedVector3)bt.GetVariable(name);
        if (v != null)
        {
            v.Value = value;
        }
    }
}
