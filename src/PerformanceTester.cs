/*
 * Debug overlay with two buttons: one toggles scene fog, starting from the fog setting read in
 * Start, and the other spawns 100 random building prefabs.
 */
using UnityEngine;

public class PerformanceTester : MonoBehaviour
{
    private bool bUseFog;

    public GameObject[] buildingPrefabs;


    void Start()
    {
        bUseFog = RenderSettings.fog;
    }

    void Update()
    {
     
    }

    void AddBuildings(int num)
    {
        int minval = 0;
        int maxval = 1500 * 2;

        for (int i = 0; i < num; ++i)
        {
            // Integer Random.Range excludes its upper bound, so prefab indices cover the array and
            // x and z fall in 0 to 2999 on the ground plane.
            GameObject buildingObj = buildingPrefabs[Random.Range(0, buildingPrefabs.Length)]; // get a random building prefab
            Instantiate(buildingObj, new Vector3(Random.Range(minval, maxval), 0f, Random.Range(minval, maxval)), buildingObj.transform.rotation);
        }
    }

    public void OnGUI()
    {
        int posy = 500;
        if (GUI.Button(new Rect(10, posy + 10, 200, 50), "Toggle Fog"))
        {
            bUseFog = !bUseFog;
            RenderSettings.fog = bUseFog;
        }

        if (GUI.Button(new Rect(10, posy + 70, 200, 50), "Add 100 Buildings"))
        {
            AddBuildings(100);
        }
    }
}
