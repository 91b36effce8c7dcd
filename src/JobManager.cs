/*
 * Gives lazy access to one JobManager. A cached instance is used first, then one found in the
 * scene, and otherwise one is created on a new GameObject.
 */
using System;
using UnityEngine;

public class JobManager : MonoBehaviour
{
    private static JobManager _instance;

    public static JobManager instance
    {
        get
        {
            // Unity's bool check also treats a destroyed component as missing.
            if (!_instance)
            {
                _instance = (JobManager)UnityEngine.Object.FindObjectOfType(typeof(JobManager));
                if (!_instance)
                {
                    GameObject obj = new GameObject("JobManager");
                    _instance = obj.AddComponent<JobManager>();
                }
            }
            return _instance;
        }
    }

    void OnDestroy()
    {
        _instance = null;
    }
}
