/*
 * Describes one saved setting by its key, value type, update type and an optional default.
 * GetDefault returns the set default, otherwise zero or an empty string for the value type, or
 * null for any other type.
 */
using UnityEngine;
using System;
[Serializable]
public class SaveKeySignature
{
    public string key;
    public SaveKeyType type;
    public System.Object defaultVal;
    public SaveUpdateType updateType;

    public System.Object GetDefault()
    {
        if (defaultVal != null)
            return defaultVal;

        switch (type)
        {
            case SaveKeyType.Float:
                return (float)0;
            case SaveKeyType.Int:
                return 0;
            case SaveKeyType.Long:
                return (long)0;
            case SaveKeyType.String:
                return "";
        }

        return null;
    }
}
