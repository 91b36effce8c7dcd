/*
 * Holds an id and a texture for one object that can be picked; the constructor sets only those
 * two, leaving name unset.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Button = UnityEngine.UI.Button;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

// helper for finding objects in world editor
public class PickableObject
{
    public string id;
    public string name;
    public Texture tex;

    public PickableObject( string ID, Texture texture )
    {
        id = ID;
        tex = texture;
    }
}
