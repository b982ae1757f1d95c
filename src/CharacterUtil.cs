/*
 * Finds the character an object belongs to: the first CharacterControl on the object or its parents.
 */
using UnityEngine;

public static class CharacterUtil
{
    public static CharacterControl GetCharacterRoot(GameObject go)
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            CharacterControl c = t.GetComponent<CharacterControl>();
            if (c != null)
            {
                return c;
            }
        }

        return null;
    }

    // part of a character, but not its root
    public static bool IsCharacterChild(GameObject go)
    {
        CharacterControl c = GetCharacterRoot(go);
        return c != null && c.gameObject != go;
    }

    // any part of a character, its root included
    public static bool IsCharacter(GameObject go)
    {
        return GetCharacterRoot(go) != null;
    }
}
