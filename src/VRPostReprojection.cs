/*
 * Holds a reference to a busy spinner object and has no behavior.
 */
using UnityEngine;

public class VRPostReprojection : MonoBehaviour
{
    public GameObject busySpinner;
}
