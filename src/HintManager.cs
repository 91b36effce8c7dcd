/*
 * Turns a hint type into a message and shows it on the current player. Steer and AvoidClouds use
 * fixed text, and Jump is looked up through StringManager.
 */
using UnityEngine;

public class HintManager : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }

    public static void TryHint(HintType type)
    {
        string hintStr = null;
        switch (type)
        {
            case HintType.Steer:
                {
                    hintStr = "Left/Right To Steer";
                    break;
                }
            case HintType.Jump:
                {
                    hintStr = StringManager.GetString("Gameplay_Hint_Jump");
                    break;
                }
            case HintType.AvoidClouds:
                {
                    hintStr = "Avoid The Shadows!";
                    break;
                }
        }
        // A type with no case leaves hintStr null, so no message is shown for it.
        if (hintStr != null)
        {
            // Every hint stays on screen for three seconds.
            float duration = 3f;
            GameState.Instance().mPlayer.SetPlayerMessage(hintStr, duration);
        }
    }
}
