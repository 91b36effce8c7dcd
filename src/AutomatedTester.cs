/*
 * Plays the game unattended for testing. It survives scene loads and, while no key is held, steers
 * the player with the AI ship's raycast steering. On game over it clicks the selected UI button to
 * restart, after a wait that varies by round. Pressing M unloads everything through an empty scene
 * and forces a garbage collection.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class AutomatedTester : MonoBehaviour
{
	float UIPauseTime = 0;
	float steerTime = 0;

	int maxJumps = 30;
	int numJumpsThisRound;
	int roundCount = 0;
	bool gavePowerups;
	float nextSpeedBoostTime;

	GameObjTracker memoryDumper;
	
	void Start()
	{
		DontDestroyOnLoad( gameObject );
		memoryDumper = gameObject.AddComponent<GameObjTracker>();

	}

	IEnumerator DoCleanup()
	{
		SceneManager.LoadScene( "EmptyLoading" );
		yield return new WaitForSeconds( 2.0f );
		yield return Resources.UnloadUnusedAssets();
		System.GC.Collect();
		Debug.Log( "GC.Collect done" );
		yield break;
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.M)) {
			StartCoroutine( DoCleanup() );
		}

		if (GameState.Instance() == null)
			return;
		
		Player p = GameState.Instance().mPlayer;
		if (cInput.GetButtonDown("CameraToggle")) {
			Debug.Log("Dumping object info");
			GameObjTracker.DumpObjects();
			
			return;
		}
		
		switch (GameState.Instance().mCurrentState)
		{
		case CurrentGameState.GS_Playing:
			if (!GameState.Instance().Paused()) {
				Time.timeScale = 1;
			}

			if (Time.time > steerTime) {

				steerTime = Time.time + 0.05f;	// Recalculate steering 20x/sec

				// The AI ship's steering value is negated before the player uses it, and any held
				// key overrides steering with 0 instead.
				float targetSteering = -AIShip.CalculateSteering(p.transform.position, 0.0f);
				if (!Input.anyKey)
				{
					p.OverrideSteering( targetSteering );
				}
				else
				{
					p.OverrideSteering( 0 );
				}
			}
			break;
			
			
		case CurrentGameState.GS_GameOver:
			Time.timeScale = 1;
			if (Input.anyKey)
				UIPauseTime = -3.0f;
			UIPauseTime += Time.deltaTime;
			// The wait ramps from 0.01 to 5 seconds across each cycle of 30 rounds, so round 15
			// waits about 2.5 seconds.
			float waitTime = Mathf.Lerp( 0.01f, 5.0f, (roundCount % 30) / 30.0f );
			if (UIPauseTime > waitTime)
			{
				Debug.Log( "Autotest restart Wait time: " + waitTime );
				NGUIManager.Instance().SetControllerModeEnabled( true );

				GameObject selectedObj = UICamera.selectedObject;
				if (!selectedObj)
				{
					NGUIManager.Instance().DoAutoSelect();
					selectedObj = UICamera.selectedObject;
				}
				if (selectedObj)
				{
					gavePowerups = false;
					roundCount++;
					UICamera.Notify( selectedObj, "OnClick", null);
				}
				UIPauseTime = 0;
			}
			break;
		}
		
	}
}
