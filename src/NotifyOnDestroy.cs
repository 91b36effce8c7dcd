/*
 * Logs a warning naming the destroyed object and its parent, with an empty parent name at the
 * scene root.
 */
using UnityEngine;

public class NotifyOnDestroy : MonoBehaviour
{
    void OnDestroy()
    {
        string parentStr = "";

        if (transform.parent != null)
        {
            parentStr = transform.parent.gameObject.name;
        }

        Debug.LogWarning("Object destroyed: " + this.name + " parent: " + parentStr);
    }
}
