/*
 * Abstract base for the VR setup component, kept as one persistent instance. Awake keeps the first
 * instance across scene loads and destroys the GameObject of any later one. The instance property
 * falls back to a scene search if it is read before any Awake.
 */
using UnityEngine;

public abstract class VRManager : MonoBehaviour
{
    public delegate void FinishedCallback();
    protected FinishedCallback onFinishedInitVR;

    private static VRManager _instance;
    public static VRManager instance
    {
        get
        {
            if (_instance == null)
            {
                // Searches the scene for an active instance; the result is null if none exists.
                _instance = GameObject.FindObjectOfType<VRManager>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            if (this != _instance)
            {
                Destroy(gameObject);
            }
        }
    }

    public abstract void InitVRSetup(FinishedCallback onFinished);
    public abstract void PostVRInit();
}
