/*
 * Gives a free camera for screenshots during play. Init saves the camera's local pose, aims it at
 * the player and hides the HUD and objectives. Zoom and the two rotations move the camera around
 * the player, scaled by real elapsed time. While this component updates, it pauses the game
 * whenever the state returns to playing. Close restores the saved pose and the UI.
 */
using UnityEngine;

public class InGameScreenshot : MonoBehaviour {

	Transform CamObj;
	Transform focus;
	Vector3 camPos;
	Quaternion camRot;
	float prevTime;

	// Important for rotation
	float deltaTime;
	
	void Awake() {
		CamObj = transform;
	    prevTime = Time.realtimeSinceStartup;
	}
	
	void Update () {
        // realtimeSinceStartup ignores Time.timeScale, so movement keeps working while the game is
        // paused.
        deltaTime = Time.realtimeSinceStartup - prevTime;
        prevTime = Time.realtimeSinceStartup;
     	
	    if (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
        {
            GameState.Instance().Paused();
        }
	}
	
	
	// Move the camera along forward axis
	public void Zoom(float dist)
	{
		CamObj.position += CamObj.forward * dist * deltaTime;
	}
	
	// Rotate the camera horizontally
	public void HorizontalRotation(float angle) {
		// focus is set only in Init, so both rotations need Init to have run.
		CamObj.RotateAround(focus.position, Vector3.up, angle * deltaTime);
	}
	
	// Rotate the camera vertically
	public void VerticalRotation(float angle) {
		CamObj.RotateAround(focus.position, CamObj.right, angle * deltaTime);
	}
	
	public void Init() {
		camPos = CamObj.localPosition;
		camRot = CamObj.localRotation;

		focus = GameState.Instance().mPlayer.transform;
		CamObj.LookAt(focus.position);

		NGUIManager.Instance().gameHUD.gameObject.SetActive(false);
        NGUIManager.Instance().screen_Objectives.gameObject.SetActive(false);
	}
	
	public void Close() {
		CamObj.localPosition = camPos;
		CamObj.localRotation = camRot;
		
		NGUIManager.Instance().gameHUD.gameObject.SetActive(true);
        NGUIManager.Instance().screen_Objectives.gameObject.SetActive(true);
	}
}
