/*
 * A trigger zone that keeps the characters inside it, from the OnCharacterEnter and OnCharacterExit
 * messages a CharacterControl sends to the objects its trigger touches.
 */
using UnityEngine;
using System.Collections.Generic;

public class TriggerZone : MonoBehaviour
{
    private HashSet<CharacterControl> _characters = new HashSet<CharacterControl>();

    void OnCharacterEnter(GameObject character)
    {
        _characters.Add(character.GetComponent<CharacterControl>());
    }

    void OnCharacterExit(GameObject character)
    {
        _characters.Remove(character.GetComponent<CharacterControl>());
    }

    public bool IsCharacterInZone(CharacterControl cc)
    {
        return _characters.Contains(cc);
    }
}
