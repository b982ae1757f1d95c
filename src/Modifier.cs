/*
 * Base component for effects applied to a GameObject. Apply runs the virtual OnApply once, or
 * repeatedly through a coroutine, and subclasses override OnApply with the actual change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Modifier : MonoBehaviour
{
    public enum ModifierType
    {
        Absolute,
        Percentage
    }

    public enum ModifierPeriod
    {
        Permanent,
        Duration
    }

    public ModifierType modifierType;
    public ModifierPeriod modifierPeriod;

    public void Apply(GameObject target)
    {
        Apply(target, 1, 0f);
    }

    /// <summary>
    /// With applyCount 3 and delay 2, OnApply runs at 0, 2 and 4 seconds; a count of zero or less
    /// applies nothing.
    /// </summary>
    public void Apply(GameObject target, int applyCount, float delay)
    {
        if (applyCount > 1)
        {
            StartCoroutine(ApplyOverTime(target, applyCount, delay));
        }
        else if (applyCount == 1)
        {
            OnApply(target);
        }
    }

    private IEnumerator ApplyOverTime(GameObject target, int applyCount, float delay)
    {                
        for (var i = 0; i < applyCount; i++)
        {
            OnApply(target);            
            yield return new WaitForSeconds(delay);
        }
    }

    public virtual void OnApply(GameObject target)
    {
    }

    
}
