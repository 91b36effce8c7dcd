/*
 * Drives a ship that flies ahead of the player, towing a collectible and dropping speed boosts.
 * Initialize places it 1500 units ahead and 300 high, spawns the towed collectible and starts the
 * boost-drop coroutine. Update then runs each frame: it matches speed to the player's stage speed,
 * steers with raycasts through UpdateSteering and CalculateSteering, eases toward m_TargetHeight
 * and drags the collectible behind. Once the player's stage passes the start region, FlyAway hands
 * control to DoFlyAway, which raises the target height and speed and finally destroys the ship.
 * CalculateSteering is public and static, so other code can call it without a ship.
 */
using UnityEngine;
using System.Collections;

public class AIShip : SpawnObjectScriptBase
{
	public static float PLAYER_SPEED_MULTIPLE_DEFAULT = 1.02f;
	public static float MAX_DIST_AHEAD = 350.0f;
	public static float MIN_HEIGHT = 7.0f;
	
	public float m_TargetBuffer = 50.0f;
	public float POWERUP_OFFSET = 50.0f;
	public Transform m_ShipPivot;
	
	private float m_AccelMax = 150.0f;
	private float m_CurrentSpeed;
	private float m_TargetSpeed;

	private float m_CurrentHorizontalSpeed;
	private float m_TurnAccelMax = 100.0f;
	private float m_TurnSpeedMax = 200.0f;
	private float mTurnAccel;
	private float m_NextTurnEvaluation;
	private Player m_Player;
	private bool m_FlyingAway;
	private float m_TargetHeight;

	private float m_CurrentVerticalSpeed;
	private float m_VerticalAccelMax = 200.0f;
	private float m_VerticalSpeedMax = 125.0f;

	private float m_NextSteerTime;
	private float m_CurrentSteerValue;

	private Transform m_PowerupTransform;
	private int m_StartRegion;

	public void Initialize( Player p, int startRegion, int collectiblesCollected ) {
		WorldSpawnManager wsm = GameState.Instance().spawnManager;
		m_StartRegion = startRegion;
		m_CurrentSpeed = p.CurrentStageSpeed() * PLAYER_SPEED_MULTIPLE_DEFAULT;
		m_TargetSpeed = m_CurrentSpeed;
		m_Player = GameState.Instance().mPlayer;
		if (m_Player)
		{
			// Integer Random.Range(-1, 1) yields -1 or 0, and Mathf.Sign(0) is 1, so the side
			// offset is 100 to 399 units on either side in z.
			float z = (float)GameRandom.Range(100, 400) * Mathf.Sign((float)Random.Range(-1, 1));
			Vector3 pos = m_Player.transform.position + new Vector3(1500, 0, z);
			pos.y = 300f;
			m_TargetHeight = MIN_HEIGHT;
			transform.position = pos;
		}

		// collectiblesCollected indexes the prefab array directly, so it must be below the array's
		// length.
		GameObject newObj = (GameObject)Instantiate(GameState.Instance().spawnManager.m_DailyCollectiblePrefabs[collectiblesCollected]);
		wsm.AddRoundCleanupObj(newObj);
		m_PowerupTransform = newObj.transform;
		// The collectible starts POWERUP_OFFSET behind the ship in x, and Update then holds it at
		// that distance.
		m_PowerupTransform.position = transform.position + new Vector3(-POWERUP_OFFSET, 0, 0);


		m_NextTurnEvaluation = Time.time + 3.0f;
		StartCoroutine( DoDropSpeedBoosts() );
	}

	public void FlyAway() {
		// Update calls this every frame once the stage advances. The flag is set in the
		// coroutine's first synchronous step, so later calls do nothing.
		if (m_FlyingAway)
			return;
		GameState.Instance().spawnManager.NotifyShipFlyAway();
		StartCoroutine( DoFlyAway() );
	}

	IEnumerator DoFlyAway() {
		m_FlyingAway = true;
		m_TargetSpeed = m_Player.CurrentMaxSpeed() * 1.1f;
		m_TargetHeight = 50.0f;
		yield return new WaitForSeconds(3.0f);
		m_TargetHeight = 5000.0f;
		m_TargetSpeed = 400.0f;
		yield return new WaitForSeconds(5.0f);
		Destroy(gameObject);
	}

	void Update () {
		// Frames with zero delta time are skipped, since the vertical speed recomputed after the
		// height clamp divides by it.
		if (Time.deltaTime == 0)
			return;
		if (m_Player.Stage() > m_StartRegion)
			FlyAway();

		Vector3 oldPos = transform.position;

		UpdateSteering();
		mTurnAccel = m_TurnAccelMax * m_CurrentSteerValue;

		float distAhead = transform.position.x - m_Player.transform.position.x;
		if (!m_FlyingAway) {
			// Keeps the ship 100 to MAX_DIST_AHEAD units ahead in x. It speeds up to 1.1x stage
			// speed when closer, slows to 0.9x when farther, and otherwise flies at 1.02x.
			if (distAhead < 100)
				m_TargetSpeed = m_Player.CurrentStageSpeed() * 1.1f;
			else if (distAhead > MAX_DIST_AHEAD)
				m_TargetSpeed = m_Player.CurrentStageSpeed() * 0.9f;
			else
				m_TargetSpeed = m_Player.CurrentStageSpeed() * PLAYER_SPEED_MULTIPLE_DEFAULT;
		}

		m_CurrentSpeed = Mathf.MoveTowards( m_CurrentSpeed, m_TargetSpeed, m_AccelMax * Time.deltaTime );

		float currHeight = transform.position.y;
		float distToTarget = m_TargetHeight - currHeight;
		float desiredSpeed = m_VerticalSpeedMax;
		float distToTargetAbs = Mathf.Abs(distToTarget);
		// Vertical speed eases off near the target height: 50 units away gives Lerp(10, 125, 0.5)
		// = 67.5.
		if (distToTargetAbs < 100.0f) {
			desiredSpeed = Mathf.Lerp( 10.0f, desiredSpeed, distToTargetAbs / 100.0f );
		}
		if (distToTarget > 0) {
			m_CurrentVerticalSpeed = Mathf.MoveTowards( m_CurrentVerticalSpeed, desiredSpeed, m_VerticalAccelMax * Time.deltaTime );
		} else {
			m_CurrentVerticalSpeed = Mathf.MoveTowards( m_CurrentVerticalSpeed, -desiredSpeed, m_VerticalAccelMax * Time.deltaTime );
		}
		float desiredTurn = m_CurrentSteerValue * m_TurnSpeedMax;
		m_CurrentHorizontalSpeed = Mathf.MoveTowards( m_CurrentHorizontalSpeed, desiredTurn, m_TurnAccelMax * Time.deltaTime );
		m_CurrentHorizontalSpeed = Mathf.Clamp( m_CurrentHorizontalSpeed, -m_TurnSpeedMax, m_TurnSpeedMax );
		float currPivotRotation = Player.clamp180( m_ShipPivot.eulerAngles.z );
		float maxPivotAngle = 45.0f;
		// Maps horizontal speed from -max..max onto 0..1, so 0 gives 0.5 and a level pivot, while
		// +200 gives 1 and a -45 degree bank.
		float relativeTurnAmt = ( m_CurrentHorizontalSpeed - -m_TurnSpeedMax ) / ( m_TurnSpeedMax * 2.0f );
		float targetPivotRotation = Mathf.Lerp( maxPivotAngle, -maxPivotAngle, relativeTurnAmt  );
		// Moves a fraction deltaTime*50 of the way to the target bank, about 0.83 at 60 fps. The
		// result is a delta because Rotate is relative.
		float interpAngle = Mathf.Lerp( currPivotRotation, targetPivotRotation, Mathf.Clamp( Time.deltaTime * 50.0f, 0, 1 ) ) - currPivotRotation;
		m_ShipPivot.Rotate( Vector3.forward, interpAngle, Space.Self );

		Vector3 worldVelocity = new Vector3(
			m_CurrentSpeed,
			m_CurrentVerticalSpeed,
			m_CurrentHorizontalSpeed				
		);
		Vector3 worldVelocityNorm = worldVelocity.normalized;
		transform.rotation = Quaternion.LookRotation( worldVelocityNorm );	
		transform.position += worldVelocity * Time.deltaTime;
		if (transform.position.y < MIN_HEIGHT) {
			transform.position = new Vector3( transform.position.x, MIN_HEIGHT, transform.position.z );
			// Vertical speed becomes the actual clamped climb per second, so the ship does not
			// keep pressing down into the floor.
			m_CurrentVerticalSpeed = (transform.position.y - currHeight) / Time.deltaTime;
		}

		Debug.DrawLine( transform.position, oldPos, Color.green, 3.0f );

		if (m_PowerupTransform) {
			Vector3 diff = m_PowerupTransform.position - transform.position;
			// Holds the collectible POWERUP_OFFSET from the ship along its current direction and
			// smooths the move with factor deltaTime*10, so it trails like a towed object.
			Vector3 targetPos = transform.position + diff.normalized * POWERUP_OFFSET;
			m_PowerupTransform.position = Vector3.Lerp( m_PowerupTransform.position, targetPos, Time.deltaTime * 10.0f );
			m_PowerupTransform.LookAt( transform.position );
			Debug.DrawLine( m_PowerupTransform.position, transform.position, Color.white, 3.0f );
		}
	}

	private void UpdateSteering() {
		// Cancel steering if flying away
		if (m_FlyingAway) {
			m_CurrentSteerValue = 0.0f;
			return;
		}

		// Beyond 500 units sideways from the player, steering is zeroed and the ship holds its
		// heading. Otherwise a new value is computed at most every 0.05 seconds.
		float zDist = transform.position.z - m_Player.transform.position.z;
		if (zDist > 500.0f) {
			m_CurrentSteerValue = -0.0f;
			return;
		}
		if (zDist < -500.0f) {
			m_CurrentSteerValue = 0.0f;
			return;
		}
		if (Time.time > m_NextSteerTime) {
			m_CurrentSteerValue = CalculateSteering( transform.position, m_CurrentSteerValue );
			m_NextSteerTime = Time.time + 0.05f;	// Recalculate steering 20x/sec
		}
	}



	private IEnumerator DoDropSpeedBoosts() {
		// Integer Random.Range excludes its maximum, so the first wait is 5 to 9 seconds and later
		// waits are 8 to 14.
		yield return new WaitForSeconds( Random.Range( 5, 10 ) );
		while (!m_FlyingAway) {
			// Boosts drop only while the ship flies within 10 units of MIN_HEIGHT; otherwise the
			// check repeats next frame.
			if (transform.position.y < (MIN_HEIGHT + 10.0f)) {
				GameObject boostPrefab = GameState.Instance().spawnManager.mPowerupPrefabs[0].Prefab;
				Vector3 boostPos = transform.position;
				boostPos.y = 0f;
				// The boost is placed on the ground under the ship, destroyed after 5 seconds and
				// also registered for round cleanup.
				GameObject boostObj = (GameObject)Instantiate( boostPrefab, boostPos, boostPrefab.transform.rotation );
				Destroy( boostObj, 5.0f );
				GameState.Instance().spawnManager.AddRoundCleanupObj(boostObj);
				yield return new WaitForSeconds( Random.Range( 8, 15 ) );
			} else {
				yield return null;
			}
		}
	}

	/* Steering should return -1 .. 1 */
	public static float CalculateSteering( Vector3 currentPosition, float currentSteeringValue ) {
		float targetSteering = 0.0f;

		float noise = Random.Range( -1.0f, 1.0f );
		Vector3 headPos = currentPosition + Vector3.up * 2.0f;
		float rayMaxDist = 750.0f;
		Vector3 v1 = new Vector3 (1.0f, 0.0f, 0.0f);
		Vector3 v1_left = Quaternion.AngleAxis(5.0f, Vector3.up) * v1;
		Vector3 v1_right = Quaternion.AngleAxis(-5.0f, Vector3.up) * v1;

		float forwardRay = DoRaycast (headPos, v1, rayMaxDist);
		float leftRay = DoRaycast (headPos, v1_left, rayMaxDist);
		float rightRay = DoRaycast (headPos, v1_right, rayMaxDist);

		// Straight ahead wins when its ray is at least as long as both side rays; otherwise the
		// ship steers toward the longer side ray.
		if (forwardRay >= leftRay && forwardRay >= rightRay) {
			targetSteering = 0.0f;
		} else if (leftRay < rightRay) {
			targetSteering = 1.0f;
		} else if (leftRay > rightRay) {
			targetSteering = -1.0f;
		} else {
			// On an exact tie the side alternates by 300-unit bands of x: x = 450 gives band 1,
			// which is odd, so -1.
			if (((int)(currentPosition.x / 300f)) %2 == 0) {
				targetSteering = 1.0f;
			} else {
				targetSteering = -1.0f;
			}
		}
		Debug.DrawLine( currentPosition, currentPosition + Vector3.forward * 50.0f * targetSteering, Color.yellow);
		return targetSteering;
	}

	private static float DoRaycast( Vector3 start, Vector3 direction, float dist ) {
		int layerMask = ((1 << GameState.LAYER_BUILDINGS) | (1 << GameState.LAYER_GROUND));
		RaycastHit hit;
		Physics.Raycast (start, direction, out hit, dist, layerMask);
		// A miss reports the full distance, so a longer result means a clearer path. Only the
		// building and ground layers count.
		float result = hit.collider ? hit.distance : dist;
		Color rayColor = hit.collider ? Color.red : Color.green;
		Debug.DrawLine (start, start + direction * result, rayColor);
		return result;
	}
}
