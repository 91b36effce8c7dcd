/*
 * Wires the share button's click to ShareText, which only logs a message; OnApplicationFocus
 * records whether the application has focus.
 */
using UnityEngine;
using UnityEngine.UI;

public class SocialSharing : MonoBehaviour {

    public Button shareButton;

    private bool isFocus = false;
    private bool isProcessing = false;

    void Start () {

        shareButton.onClick.AddListener(ShareText);
    }

    void OnApplicationFocus(bool focus) {
        isFocus = focus;
    }

    public void ShareText() {
		Debug.Log("No sharing set up for this platform.");
    }
}
