/*
 * Exposes a reference to a continue-button object that can be assigned in the Unity inspector.
 */
using UnityEngine;

public class RunInfoParent : MonoBehaviour
{
    public GameObject continueBtn;
}
