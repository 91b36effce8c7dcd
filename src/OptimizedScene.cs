using UnityEngine;

/// <summary>
/// Holds prefab references for the scene; there is no behaviour of its own yet.
/// </summary>
public class OptimizedScene : MonoBehaviour
{
    public GameObject[] spawnablePrefabs;


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
