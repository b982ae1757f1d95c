/*
 * Adds its health, armor and armorBuff values to the target's CharacterControl each time OnApply
 * runs; targets without one are skipped.
 */
using UnityEngine;

public class CharacterModifier : Modifier
{    
    public int health;
    public int armor;
    public float armorBuff;

    public override void OnApply(GameObject target)
    {
        var c = target.GetComponent<CharacterControl>();
        if (c)
        {
            c.health += health;
            c.armor += armor;
            c.armorBuff += armorBuff;
        }
    }
}
