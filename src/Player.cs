/*
 * Controls the player's ship during a round of racing. Each Update can queue a jump from the
 * action key, advances distance and score, and refreshes the solar power meter. It then calls
 * DoPhysics, which builds mDesiredVelocity from steering, gravity and a hover spring and moves a
 * CharacterController by that amount. Per-round counters live in the CurrentRoundStats passed to
 * StartRound, and lasting stats go through the GameState singleton. InitGameMode must run once
 * before StartRound. Collisions, pickups, shields, warps and death start coroutines, and while the
 * shield, warp or portal flags are set, Update returns before input and physics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// Inspector-set fields tune movement, effects and audio. The NonSerialized and private fields are
/// filled at runtime by InitGameMode and StartRound, and later code uses most of them without null
/// checks.
/// </summary>
public class Player : MonoBehaviour {
	/// <summary>
	/// Extra strafe acceleration used when steering against the current sideways motion. With a
	/// value of 1, steering the other way at full strafe speed doubles the turn acceleration
	/// (accelAmt = 1 + 1 * 1).
	/// </summary>
	public float switchBackAccelIncrease = 1.0f;
	/// <summary>
	/// One entry per child of mBoosterRoot, created by SetupTrails. UpdatePowerMeter reads
	/// mTrails[0], so at least one trail must exist before StartRound calls UpdatePowerMeter.
	/// </summary>
	List<TrailData> mTrails = new List<TrailData>();
	[Serializable]
	public class PowerMeterLevel
	{
		public float	mMeterScale;
		public float	mSpeedScale;
	}
	
	//speed the player actually should move in m/s
	public float maxSpeedDefault;
	public float strafeAccel;
	public float maxStrafeSpeed;
	public float strafeBrakeAccel;
	public float strafeBrakeFriction;
	public float accel;
	public float desiredFloatHeight;
	/// <summary>
	/// Recomputed every DoPhysics frame. It is true when the ship is more than one unit above its
	/// desired hover height.
	/// </summary>
	bool isInAir = false;
	public float absoluteMaxSpeed;
	/// <summary>
	/// Working speed limit before the stage scaling in CurrentMaxSpeed. DoPhysics eases it toward
	/// maxSpeedTarget, so meter and boost changes never take effect in a single frame.
	/// </summary>
	float maxSpeed;
	/// <summary>
	/// Goal for maxSpeed. DoPhysics sets it from the meter level whenever no boost time is left.
	/// NotifyTouchedPowerup raises it for a boost, and EndBooster sets it back to base speed.
	/// </summary>
	float maxSpeedTarget;
	
	public float mPointsPerDistance;
	public float		mInputAccelPerSec;
	public float		mInputBlendOutFactor;
	public Transform	mShipPivot;
	public MeshRenderer	mShipMesh;
	public Transform mCameraPivot;
	public MeshRenderer	mMeterMesh;
	public MeshRenderer mGlowMesh;
	public GameObject	mTurnJets;

	[NonSerialized] public	Material shipGlowMaterial;
	public AudioClip	mMeterSound;
	public AudioClip	Sound_UseShield;
	public AudioClip	mTriLevelupSound;
	public AudioClip	mPowerupGrabSound1;
	public AudioClip	mPowerupGrabSound2;
	/// <summary>
	/// Flips between 0 and 1 on each pickup so the two grab sounds alternate.
	/// </summary>
	int					mPowerupGrabSoundIdx = 0;
	public AudioSource	engineAudioSource;
	public Color		meterBlinkColor;
	TrailTwist 			trailTwister;
	public MeshRenderer twistShaderMesh;
	/// <summary>
	/// Smoothed trail twist from the previous frame, blended half-and-half with the new target in
	/// UpdateTrailTwist.
	/// </summary>
	float               currentTwistValue = 0.0f;

	Transform myT;

	Transform mCamera;
	Vector3 mCameraVelocity = Vector3.zero;
	public Transform mCameraRoot;
	public Transform mGroundMesh;
	public TextMesh mDistanceHUD;
	public ParticleSystem mParticlePrefab;
	public GameObject mMagnetFXPrefab;
	[NonSerialized] public NGUIScreen_GameHud hudObj;
	public Vector3 mHorizonOffset;

	public GameObject mGroundBlurPrefab;
	GameObject mGroundBlurObj;
	Material groundBlurMat;
	GameObject airBlurObj;
	public GameObject wingTipFX_WaterPrefab;
	PlayerDefinition playerDef;
	float scaleHeightOffset;
	/// <summary>
	/// Each building contact adds 0.1, and DoPhysics removes one per second. Above 0.2, a contact
	/// is checked as a head-on crash even when the impact point is not in front.
	/// </summary>
	float stuckFactor = 0;

	public float mPowerupBoostTime;
	public float mPowerupBoostMaxSpeedScale;
	public float mPowerupBoostAccelScale;
	/// <summary>
	/// Seconds of speed boost left. UpdatePlayerDesiredVelocity counts it down. While it is
	/// positive, DoPhysics leaves the boosted maxSpeedTarget alone and UpdatePowerMeter keeps the
	/// light level at 1.
	/// </summary>
	float mPowerupBoostTimeLeft;
	public float mHangTime;
	/// <summary>
	/// Time the ship has already spent held at the top of a jump, capped by mHangTime.
	/// </summary>
	float mElapsedHangTime;
	/// <summary>
	/// Velocity from the previous frame, used to detect the frame where vertical velocity turns
	/// from rising to falling.
	/// </summary>
	Vector3 mLastFrameDesiredVelocity;
	public GameObject SkyMessageTemplate;
	public GameObject SkyMessageTemplate_Intro;
	public ParticleSystem mDeathFXTemplate;
	public GameObject spawnedDeathFX;
	public ParticleSystem mDeathEmberFXTemplate;
	public bool bNoDeath;
	public StoryMessages StoryMsgs;
	Vector3 mCameraStartPos;
	Quaternion mCameraStartRot;
	/// <summary>
	/// barrelRollPct runs from 0 to 1 while doingBarrelRoll is set. barrelRollDirection is plus or
	/// minus 1, and lastFrameRoll feeds the roll-speed estimate for trail twist.
	/// </summary>
	float barrelRollPct;
	bool doingBarrelRoll;
	float barrelRollDirection;
	float lastFrameRoll;
	/// <summary>
	/// When nonzero, replaces every other steering source in UpdatePlayerDesiredVelocity.
	/// </summary>
	float overrideSteeringAxis;

	public PowerMeterLevel[] mPowerMeterLevels;
	/// <summary>
	/// Index into mPowerMeterLevels. StartRound sets it to the top level, and UpdatePowerMeter
	/// moves it with the meter.
	/// </summary>
	int mCurrentPowerMeterLevel;
	/// <summary>
	/// Set in Update when the action key is pressed with jumps in stock. DoPhysics performs the
	/// jump and always clears the flag at its end, so a press lasts one frame only.
	/// </summary>
	bool bPendingAction;
	bool bRacing;
	public bool bReadyToRestart;
	bool bDead;
	bool enteringPortal;
	/// <summary>
	/// Time.time before which action presses are ignored. SetPaused sets it 0.05 s ahead on
	/// unpause.
	/// </summary>
	float actionDebounce;
	bool bDoingIntro;
	bool activatedHud;
	/// <summary>
	/// Camera roll offset subtracted from the gyro target in DoPhysics. StartRound resets it to 0.
	/// </summary>
	float mGryoWheel;
	/// <summary>
	/// Steering value after the turning-jets scaling. DoPhysics rolls the ship toward -mTurnAccel *
	/// 45 degrees.
	/// </summary>
	float mTurnAccel;
	float mLastGlanceTime;
	/// <summary>
	/// Set the first time steering reads a nonzero value below full deflection, which only an
	/// analog axis produces.
	/// </summary>
	bool usedGamepad;
	[NonSerialized] public Ray mRayToSun;
	public Projector leftProjector;
	Material leftDecalMat;
	public Projector rightProjector;
	Material rightDecalMat;
	public Texture defaultTexture;
	[NonSerialized] public SpawnObjectScriptBase scriptComponent;
	int latestRoundTime;

	public float mPowerupJumpImpulse = 100f;
	public float mTurningJetsMod = 1.25f;
	public string gameEventTest = "";
	public Vector3 mDesiredVelocity = Vector3.zero;
	public float reboundForce = 50f;
	public float reboundDamping = 0.5f;

	/// <summary>
	/// Number of tris in a row that raises the multiplier by one in NotifyTouchedPowerup.
	/// </summary>
	public static int TRI_COMBO_COUNT_MAX = 5;

	/// <summary>
	/// StatsLogic and Stats look up the GameState singleton on every call. Most stat updates pass
	/// Stats() into StatsLogic().
	/// </summary>
	public PlayerStats StatsLogic()
	{
		return GameState.Instance().mStatsLogic;
	}
	
	public PlayerCurrentStats Stats()
	{
		return GameState.Instance().mStats;
	}
	
    /// <summary>
    /// NumJumpPowerups and NumShieldPowerups read and write roundStats, so they only work after
    /// StartRound has assigned it.
    /// </summary>
    public int NumJumpPowerups
    {
        get 
        { 
            return roundStats.numJumpPowerups; 
        }
        set
        { 
            roundStats.numJumpPowerups = value; 
        }
    }

    public int NumShieldPowerups
    {
        get 
        { 
            return roundStats.numShieldPowerups; 
        }
        set 
        { 
            roundStats.numShieldPowerups = value; 
        }
    }
	
	public string shipName;
	public string mShipDescription;
	/// <summary>
	/// The round's counter object, handed in by StartRound. Every per-round getter below reads
	/// through it.
	/// </summary>
	[NonSerialized] public CurrentRoundStats roundStats;

	public double Distance() {
		return roundStats.distance;
	}

	public long Score() {
		return roundStats.score;
	}
	
	public int TriComboCount() {
		return roundStats.triComboCount;
	}
	
	public int Multiplier() {
		return roundStats.multiplier;
	}
	
	[NonSerialized] public MusicGenerator mMusicGenerator;

	public int CurrentRegionTrisCollected() {
		return roundStats.trisCollectedThisRegion;
	}
	
	public int LastRoundCoinsCollected() {
		return roundStats.trisCollected;
	}
	
	public int LastRoundMaxMultiplier() {
		return roundStats.currentRoundMaxMultiplier;
	}
	
	public bool[] LastRoundCollectiblesFound() {
		return roundStats.foundCollectibles;
	}
	
	public int ExtraPoints() {
		return roundStats.extraPoints;
	}
	
	public GameObject mBoosterRoot;
	public MeshRenderer[] mBoosterJets;
	
	public MeshRenderer mJumpPowerupMesh;
	public MeshRenderer mShieldPowerupMesh;
	
	public GameObject mShieldPortalPrefab;
	bool inShieldCoroutine = false;
	
	bool inWarpCoroutine = false;
	public GameObject mWarpPortalPrefab;
	
	public AudioClip Sound_ScrapeBuilding;
	public AudioClip Sound_Crashed;
	public AudioClip Sound_Jumped;
	AudioSource mCoinAudioSource;
	
	public int Stage() {
		return GameState.Instance().SpawnManager().CurrentStage();
	}
	
	public MusicGenerator MusicGenerator() {
		return mMusicGenerator;
	}
	
	CharacterController character;

	bool sunWentDownThisRound = false;

    /// <summary>
    /// Returns true only when the score beats the stored all-time value. It returns false with no
    /// writes when the world has no leaderboards or when GetSaveKeysForLevel returns false. Each
    /// key keeps the larger of the old and new scores.
    /// </summary>
    bool SetHighscoreIfNecessary(long score)
    {
        bool newOverallHighscore = false;

		if (!GameState.Instance().currentMasterWorldInfo.hasLeaderboards) {
			return false;
		}

        string allTimeHighScoreKey;
        string dailyHighScoreKey;
        if (GameState.Instance().GetSaveKeysForLevel(GameState.Instance().currentMasterWorldInfo, out allTimeHighScoreKey, out dailyHighScoreKey))
        {
            long oldHighscore = SaveGame.GetLong(allTimeHighScoreKey, 0);
            newOverallHighscore = score > oldHighscore;
            SaveGame.SetLong(allTimeHighScoreKey, score > oldHighscore ? score : oldHighscore);

            oldHighscore = 0;
            // When the daily score is flagged dirty, the old daily value is taken as 0, so this
            // round's score overwrites the daily key.
            if (!SaveGame.DailyHighscoreIsDirty())
            {
                oldHighscore = SaveGame.GetLong(dailyHighScoreKey, 0);
            }

            SaveGame.SetLong(dailyHighScoreKey, score > oldHighscore ? score : oldHighscore);

            {
                // The long score is clamped to int range before being sent as a stat. A score of
                // 3,000,000,000 is reported as 2,147,483,647.
                int pointsRunValue = (int)System.Math.Min(int.MaxValue, score);
                Platform.SetStat("POINTS_RUN", pointsRunValue, true);
            }

            SaveGame.RecordDateInfo();
        }


        return newOverallHighscore;
    }

	public float CurrentStageSpeed() {
		// Base speed grows linearly with stage and is capped by absoluteMaxSpeed. For example,
		// base 100, speedIncreasePerRegion 0.1 and stage 3 give 100 * 1.3 = 130, unless the cap is
		// lower.
		return Mathf.Min(absoluteMaxSpeed, playerDef.maxSpeed * (1 + Stage() * playerDef.speedIncreasePerRegion));
	}
	
	public float CurrentMaxSpeed() {
		// Same scaling as CurrentStageSpeed, but applied to the eased maxSpeed, so it reflects the
		// meter level and any boost. UpdatePlayerDesiredVelocity uses it to cap forward speed.
		return Mathf.Min(absoluteMaxSpeed, maxSpeed * (1 + Stage() * playerDef.speedIncreasePerRegion));
	}
	
	public float CurrentMaxSpeed_Boosted() {
		// The absoluteMaxSpeed cap applies before the boost scale, so this can exceed the cap.
		// UpdateGroundBlur uses it as the speed that means full blur.
		return (CurrentStageSpeed() * mPowerupBoostMaxSpeedScale);
	}
	
	/// <summary>
	/// Takes the new stage index. Region-cleared bookkeeping runs only when stage passes the
	/// override start stage (0 without overrides) or on return from a portal world. Music and the
	/// screen overlay are notified every time.
	/// </summary>
	public void AdvanceToStage(int stage) {
		
		int validPlayStage = 0;

		if (GameState.Instance().overrideParms != null) {
			validPlayStage = GameState.Instance().overrideParms.startStageIndex;
		}
		
		// Stores the region as a 1-based game variable, so stage 0 becomes region 1.
		GameState.Instance().SetGameVar("region", (float)(stage+1));
		if (stage > validPlayStage 
			// HACK -- until we can add "advance to same stage" experiences to RTS
			|| GameState.Instance().returningFromPortalWorld) {
			
			// The perfect-region bonus needs a HUD and no collision recorded in this region.
			if (hudObj && !Stats().bCollidedThisRegion) {
				PerfectRegionBonus();
			}
			StatsLogic().UpdateStat(Stats(), PlayerStatType.RegionsCleared, 1);
			// The per-region increments made during play (for example +1 per tri in
			// NotifyTouchedPowerup) are matched here by one update of minus the same local count.
			// The region's net update is therefore zero before the local counters are cleared
			// below.
			StatsLogic().UpdateStat(Stats(), PlayerStatType.CoinsCollected_Region, -roundStats.trisCollectedThisRegion);
			StatsLogic().UpdateStat(Stats(), PlayerStatType.SpeedBoostsCollected_Region, -roundStats.currentRegionSpeedBoostsCollected);
			StatsLogic().UpdateStat(Stats(), PlayerStatType.Score_Region, -(int)roundStats.currentRegionScore);
			StatsLogic().UpdateStat(Stats(), PlayerStatType.BarrelRolls_Region, -roundStats.barrelRollsThisRegion);
			
			if (roundStats.trisCollectedThisRegion == 0) {
				StatsLogic().UpdateStat(Stats(), PlayerStatType.Regions_NoTris, 1);
			}
			
			// No right turn this region counts the region as cleared turning left, and the next
			// check mirrors that. A region with no steering at all counts for both.
			if (roundStats.bCurrentRegionTurnedRight == false) {
				StatsLogic().UpdateStat(Stats(), PlayerStatType.RegionsCleared_TurnLeft, 1);
			}
			
			if (roundStats.bCurrentRegionTurnedLeft == false) {
				StatsLogic().UpdateStat(Stats(), PlayerStatType.RegionsCleared_TurnRight, 1);
			}
			
			if (GameState.Instance().IsApocalypseMode()) {
				StatsLogic().UpdateStat(Stats(), PlayerStatType.RegionsCleared_Apocalypse, 1);
			}
			
			// Local region counters are cleared only after they were used for the stat updates
			// above. Clearing them earlier would send zero offsets.
			roundStats.trisCollectedThisRegion = 0;
			roundStats.barrelRollsThisRegion = 0;
			roundStats.currentRegionSpeedBoostsCollected = 0;
			roundStats.bCurrentRegionTurnedLeft = false;
			roundStats.bCurrentRegionTurnedRight = false;

			Platform.StoreStats();
				
			StartCoroutine(EndStageMessage());

			GameEventStateManager.Instance().ExecuteEvent("RegionCleared", scriptComponent, -1, false);
		}//endif new stage

		// Tells the music the previous stage ended. For the first advance to stage 0, that is
		// stage -1.
		mMusicGenerator.EndStage(stage-1);

		ScreenOverlayManager.Instance().OnPlayerEnteredRegion(stage);
	}
	
	/// <summary>
	/// Awards 1000 base points, which GiveExtraPoints multiplies by the current multiplier, and
	/// shows the message at priority 0 for 3 seconds.
	/// </summary>
	void PerfectRegionBonus() {
		int pointsForBonus = 1000;
		GiveExtraPoints(pointsForBonus);
		SetPlayerMessage("PERFECT REGION!", 3f, 0);
	}
	
	IEnumerator EndStageMessage() {
		yield return new WaitForSeconds(1.0f);
		yield return new WaitForSeconds(2.0f);
	}


	/// <summary>
	/// Stage 0 gets no banner. Later stages show a 1-based label, for example "Region3" at stage 2,
	/// visible half a second longer than the countdown.
	/// </summary>
	public void BeginStageMessage(float timeToStageStart) {
		if (Stage() > 0) {
			AddSkyMessage("Region" + (Stage()+1), timeToStageStart+0.5f, 0.5f, 1f);
		}
	}

	public float MaxSpeedDefault()
	{
		return playerDef.maxSpeed;
	}

	public double LastFrameDist() {
		return roundStats.lastFrameDistance;
	}

	string sPlayerMessage;
	int nPlayerMessagePriority = -1;
	
	/// <summary>
	/// A null message clears the current one. Non-null messages are dropped while jumps are held
	/// and the HUD shows the jump button. A message is accepted only if its priority is at least
	/// the current one, and every accepted call bumps mPlayerMsgIndex.
	/// </summary>
	public void SetPlayerMessage(string sMessage, float nForTime = -1, int nPriority = 0, bool doBlink = false)
	{
		if (sMessage != null && NumJumpPowerups > 0 && NGUIManager.Instance().gameHUD.ShowJumpButton()) {
			return;
		}

		// The priority goes back to -1 when a timed message expires, so after that any message
		// with priority 0 or more is accepted.
		if (nPriority >= nPlayerMessagePriority || sMessage == null) {
			++mPlayerMsgIndex;
			StartCoroutine(SetPlayerMessageForTime(sMessage, nForTime, mPlayerMsgIndex, doBlink));
			nPlayerMessagePriority = nPriority;
		}
	}
	
	int mPlayerMsgIndex = 0;

	/// <summary>
	/// Shows the message and, when nForTime is positive, clears it after that many seconds.
	/// Messages with zero or negative time stay until replaced or cleared with null.
	/// </summary>
	IEnumerator SetPlayerMessageForTime(string sMessage, float nForTime, int msgIndex, bool doBlink)
	{
		if (!hudObj) {
			Debug.LogError("SetPlayerMessageForTime called with no hud!");
			yield break;
		}
		
		hudObj.messageLabel.text = sMessage;
		if (sMessage != null) {
			NGUIManager.ActivateCodeEvent("Hud_Message_Activate");
		}
		// The blink is stopped by name before any new message, so an earlier blinking message
		// never keeps toggling the new label.
		StopCoroutine("DoBlinkPlayerMessage");
		if (doBlink) {
			StartCoroutine("DoBlinkPlayerMessage");
		}

		if (nForTime > 0)
		{
			yield return new WaitForSeconds(nForTime);
			// Only the newest message may clear the label. If another SetPlayerMessage ran during
			// the wait, the index has moved on and this coroutine leaves the label alone.
			if (mPlayerMsgIndex == msgIndex) {
				hudObj.messageLabel.text = "";
				sPlayerMessage = null;
				nPlayerMessagePriority = -1;
				DeactivateHudMessage();
			}
		}
		else if (sMessage == null && sPlayerMessage != null) {
			// Reached for an untimed null message. The panel is deactivated only if a message was
			// showing.
			DeactivateHudMessage();
		}

		sPlayerMessage = sMessage;

	}

	/// <summary>
	/// Plays the deactivate animation event when the panel is visible in the hierarchy. Otherwise
	/// it simply disables the object.
	/// </summary>
	void DeactivateHudMessage()
	{
		if (hudObj.hudMsgObj.activeInHierarchy) {
			NGUIManager.ActivateCodeEvent("Hud_Message_Deactivate");
		} else {
			hudObj.hudMsgObj.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Captures the label text once and toggles it every 0.5 s until the next
	/// SetPlayerMessageForTime stops it by name.
	/// </summary>
	IEnumerator DoBlinkPlayerMessage()
	{
		string msg = hudObj.messageLabel.text;
		while (true)
		{
			hudObj.messageLabel.text = msg;
			yield return new WaitForSeconds(0.5f);
			hudObj.messageLabel.text = "";
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Spawns floating text ahead of the ship and returns it, or null when no template is set. The
	/// lead distance is forward speed times duration, and durations over 4 s raise the text 100
	/// units per extra second. For example, speed 150 and duration 6 place it 900 units ahead at
	/// height 400.
	/// </summary>
	public GameObject AddSkyMessage(string sMessage, float nVisibilityDuration, float rotation = 0f, float visibilityPct = 1f, Vector3? overridePosition = null, GameObject overridePrefab = null)
	{
		GameObject template = overridePrefab ? overridePrefab : SkyMessageTemplate;
		if (template) {
			float leadDistance = mDesiredVelocity.x * nVisibilityDuration;
			float extraHeight = Mathf.Max(0f, (nVisibilityDuration - 4f) * 100f);
			Vector3 spawnPos = new Vector3(transform.position.x + leadDistance, 200f + extraHeight, transform.position.z);
			if (overridePosition.HasValue) {
				spawnPos = overridePosition.Value;
			}

			GameObject skyMessage = GameObject.Instantiate(template, spawnPos, template.transform.rotation) as GameObject;
			// rotation is in degrees around the vertical axis through the ship, swinging the text
			// sideways around the player.
			skyMessage.transform.RotateAround(transform.position, Vector3.up, rotation);

			TextMesh textMesh = skyMessage.GetComponent<TextMesh>();
			MeshRenderer textRenderer = skyMessage.GetComponent<MeshRenderer>();
			textMesh.text = sMessage;

			// The text fades in from a darkened fog colour to a point between that fog colour and
			// its own material colour. A visibilityPct of 0.5 stops halfway, so the text stays
			// half hidden in the fog.
			Color32 targetColor = Color.Lerp(RenderSettings.fogColor * 0.8f, textRenderer.sharedMaterial.color, visibilityPct);
			StartCoroutine(LerpTextObjectColor(textRenderer, RenderSettings.fogColor * 0.8f, targetColor, 1f));

			// Registered for round cleanup and also destroyed once the ship passes it, whichever
			// comes first.
			GameState.Instance().spawnManager.AddRoundCleanupObj(skyMessage);
			StartCoroutine(CleanupObjectWhenPlayerPasses(skyMessage));
			return skyMessage;
		}
		return null;
	}

	/// <summary>
	/// Stops early if the renderer was destroyed. Color.Lerp clamps its factor, so an overshoot
	/// past 1 on the last frame still ends exactly on targetColor.
	/// </summary>
	IEnumerator LerpTextObjectColor(MeshRenderer textRenderer, Color startColor, Color targetColor, float time)
	{
		float totalTime = time;
		while (time > 0) {
			time -= Time.deltaTime;
			float pctDone = (totalTime - time) / totalTime;
			if (!textRenderer) {
				yield break;
			}
			textRenderer.material.color = Color.Lerp(startColor, targetColor, pctDone);
			yield return null;
		}
	}

	/// <summary>
	/// Checks once per second until the ship's x passes the object or the game is over, then
	/// destroys it if it still exists.
	/// </summary>
	IEnumerator CleanupObjectWhenPlayerPasses(GameObject obj)
	{
		while (transform.position.x < obj.transform.position.x && GameState.Instance().mCurrentState != CurrentGameState.GS_GameOver) {
			yield return new WaitForSeconds(1f);
		}

		if (obj) {
			Destroy(obj);
		}
	}

	/// <summary>
	/// -1 selects defaultTexture. Any other value is treated as an ItemID, and null is returned
	/// when no unlock exists for it.
	/// </summary>
	Texture GetTextureFromInt(int decalIndex)
	{
		if (decalIndex == -1) {
			return defaultTexture;
		}

		ItemUnlock unlock = StatsLogic().GetItemUnlock((ItemID)decalIndex);
		if (unlock == null) {
			return null;
		}

		return unlock.mItemTexture;
	}
	
	/// <summary>
	/// Scale is clamped to 0.05 to 5 and the mesh gets twice that value, so scale 1 gives a local
	/// scale of 2. The child path must exist.
	/// </summary>
	public void SetupPlayerScale(float scale)
	{
        scale = Mathf.Clamp(scale, 0.05f, 5.0f);
		
		transform.Find("ShipPivot/playership").localScale = new Vector3(scale, scale, scale) * 2;
	}
	
	/// <summary>
	/// Places the camera root under the camera pivot. The camera follows it once parented there by
	/// the intro or a camera slide.
	/// </summary>
	public Transform InitializeCameraRoot(Vector3 localPosition, Quaternion localRotation) {
		Transform camRoot = transform.Find("PlayerCameraPivot/PlayerCameraRoot");
		camRoot.localPosition = localPosition;
		camRoot.localRotation = localRotation;

		return camRoot;
	}

	/// <summary>
	/// Wraps an angle into the range -180 to 180. For example, 270 becomes -90 and -540 becomes
	/// -180.
	/// </summary>
	public static float clamp180(float angle)
	{
		while (angle > 180)
			angle -= 360;
		while (angle < -180)
			angle += 360;
		return angle;
	}
	
	/// <summary>
	/// Hides or shows the ship pivot. The plane shadow is toggled only if it has been set up.
	/// </summary>
	public void SetVisible(bool visible) {
		mShipPivot.gameObject.SetActive(visible);


		PlaneShadow ps = GetComponent<PlaneShadow>();
		if (ps && ps.IsSetup) {
			ps.SetEnabled(visible);
		}
		

	}
	
	/// <summary>
	/// Multiplies the current time scale and clamps the result to 0.25 to 2. A time scale of 1.5
	/// doubled becomes 2, not 3.
	/// </summary>
	public void UpdateTimeFactor(float scalar) {
		Time.timeScale = Mathf.Clamp(scalar * Time.timeScale, 0.25f, 2.0f);
		SetPlayerMessage("Time Scale: " + Time.timeScale, 1.0f, 10);
	}
	
	/// <summary>
	/// Returns 0 or 1 from the jump unlock. The active abilities then override it with 2 and then
	/// 3, so JumpMaster2 wins when both are active, even if the pickup itself is locked. MaxShields
	/// follows the same pattern.
	/// </summary>
	public int MaxJumps() {
		PlayerStats stats = StatsLogic();
		PlayerCurrentStats playerStats = Stats();
		
		int maxJumps = 0;
		maxJumps = stats.IsItemUnlocked(playerStats, ItemID.Pickup_Jump) ? 1 : 0;
		if (stats.IsAbilityActive(playerStats, ItemID.Ability_JumpMaster)) {
			maxJumps = 2;
		}
		if (stats.IsAbilityActive(playerStats, ItemID.Ability_JumpMaster2)) {
			maxJumps = 3;
		}
		
		
		return maxJumps;
	}
	
	public int MaxShields() {
		PlayerStats stats = StatsLogic();
		PlayerCurrentStats playerStats = Stats();
		
		int maxShields = 0;
		maxShields = stats.IsItemUnlocked(playerStats, ItemID.Pickup_Shield) ? 1 : 0;
		
		if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_ShieldMaster)) {
			maxShields = 2;
		}
		
		if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_ShieldMaster2)) {
			maxShields = 3;
		}
		
		return maxShields;
	}
	
	/// <summary>
	/// HUD slot 0 shows jumps and slot 1 shows shields, each as a count over its maximum.
	/// </summary>
	void UpdateHUD_Jumps()
	{
		int numJumps = roundStats.numJumpPowerups;
		int maxJumps = MaxJumps();
		hudObj.UpdatePickupCount(0, numJumps, maxJumps);
		hudObj.OnUpdateJumpVisibility();
	}
	
	void UpdateHUD_Shields()
	{
		int maxShields = MaxShields();
		hudObj.UpdatePickupCount(1, roundStats.numShieldPowerups, maxShields);
	}

	public static float mCameraDefaultFOV;

	/// <summary>
	/// Uses the static default field of view, which is set outside this class.
	/// </summary>
	public void ResetFOV() {
		Camera.main.fieldOfView = mCameraDefaultFOV;
	}

	/// <summary>
	/// Unparents the primary camera root when mCameraRoot is assigned, and frees any held death
	/// screenshot.
	/// </summary>
	public void CleanupRound()
	{
		if (!GameState.IsVRMode()) {
			ResetFOV();
		}

		if (mCameraRoot) {
			GameState.Instance().primaryCameraRoot.parent = null;
		}
	
		DiscardDeathScreenshot();
    }
	
	/// <summary>
	/// Waits a second into the round, then shows a random story line at a fixed world position
	/// using the intro template at half visibility.
	/// </summary>
	IEnumerator IntroSkyMessage() {
		yield return new WaitForSeconds(1.0f);
		if (StoryMsgs) {
			AddSkyMessage(StoryMsgs.GetRandomMessage(), 7f, rotation:0f, visibilityPct:0.5f, overridePosition:new Vector3(316f, 178f, 228f), overridePrefab:SkyMessageTemplate_Intro);
		}
	}

	/// <summary>
	/// Returns 1 unless the multiplier feature is unlocked. After that, the highest unlocked tier
	/// wins, and StartingMultiplierN gives N + 1. For example, tiers 1 and 3 unlocked give 4.
	/// </summary>
	public int GetStartMultiplier()
	{
		int startMult = 1;
		if (StatsLogic().IsItemUnlocked(Stats(), ItemID.Feature_Multiplier)) {
			if (StatsLogic().IsItemUnlocked(Stats(), ItemID.StartingMultiplier5)) {
				startMult = 6;
			} else if (StatsLogic().IsItemUnlocked(Stats(), ItemID.StartingMultiplier4)) {
				startMult = 5;
			} else if (StatsLogic().IsItemUnlocked(Stats(), ItemID.StartingMultiplier3)) {
				startMult = 4;
			} else if (StatsLogic().IsItemUnlocked(Stats(), ItemID.StartingMultiplier2)) {
				startMult = 3;
			} else if (StatsLogic().IsItemUnlocked(Stats(), ItemID.StartingMultiplier1)) {
				startMult = 2;
			}	
		}
		
		return startMult;
	}
	
	//initialize stuff that only happens once regardless of starting new game
	public void InitGameMode(PlayerDefinition PlayerDef) {
		
		// Must run once before StartRound. It caches myT, character, playerDef, hudObj and
		// mCamera, which later code dereferences directly. Missing stats objects are only logged
		// here.
		if (StatsLogic() == null) {
			Debug.Log("StatsLogic() returned null in Player.Init()!");
		}
		
		if (Stats() == null) {
			Debug.Log("Stats() returned null in Player.InitGameMode()!");
		}

		myT = transform;

		GameState.Instance().mPlayer = this;
		character = GetComponent<CharacterController>();

        //add a script component so that this object can create unique game event triggers
        scriptComponent = gameObject.AddComponent< SpawnObjectScriptBase>();
		
		playerDef = PlayerDef;

		hudObj = NGUIManager.Instance().gameHUD;
		
		mCamera = GameState.Instance().primaryCameraRoot;
		desiredFloatHeight = playerDef.floatHeight;
		// The camera start pose is saved once and reapplied in every StartRound before the intro
		// slides the camera onto the ship.
		GameState.Instance().GetCameraStartCoords(out mCameraStartPos, out mCameraStartRot);
		
		mHorizonOffset = GameState.Instance().sunPivot.mHorizonRootObjOffset;
		
		// A separate audio source for tris, so their rising pitch does not change the camera's
		// audio source.
		mCoinAudioSource = gameObject.AddComponent<AudioSource>();
		
		mMusicGenerator = GameState.Instance().mMusicGenerator;

		RaceTheSunHUD.Instance().SetPlayer(this);
		
		if (mGroundBlurPrefab) {
			mGroundBlurObj = (GameObject)GameObject.Instantiate(mGroundBlurPrefab);
			groundBlurMat = mGroundBlurObj.GetComponent<MeshRenderer>().material;
		}
		
		airBlurObj = GameObject.Find("SpeedLines");
		if (airBlurObj) {
			// The air speed lines share the ground blur material, so the alpha set in
			// UpdateGroundBlur fades both. The renderer is enabled only in VR.
			airBlurObj.GetComponent<MeshRenderer>().sharedMaterial = groundBlurMat;
			airBlurObj.GetComponent<MeshRenderer>().enabled = GameState.IsVRMode();
		}

		if (GameState.Instance().worldDef.showGround) {
			GameState.Instance().spawnManager.SetupShadowComponent(GetComponent<PlaneShadow>(), mShipMesh);
		}

		float scale = playerDef.playerScale;
		// Extra half-height from scaling, computed from the unscaled height. For height 2 and
		// scale 1.5 it is 3/2 - 1 = 0.5. StartRound lifts the ship by this amount.
		scaleHeightOffset = (scale*character.height)/2 - character.height/2;
		SetupPlayerScale(scale);
		// The height and radius are multiplied in place, which is why this setup must run only
		// once per player object.
		character.height = character.height*scale;
		character.radius = character.radius*scale;

		InitWingtipFX();
	}

	public void CleanupPlayerObjects() {
		if (mGroundBlurObj) {
			GameObject.Destroy(mGroundBlurObj);
		}
	}

	/// <summary>
	/// Resets the ship for a new round. It stops a lingering death sequence, moves the ship to the
	/// start point, rebuilds decal and glow materials, and refills the meter and flags. It then
	/// starts the intro coroutine and finally gives the ship full stage speed.
	/// </summary>
	public void StartRound(CurrentRoundStats roundStats, PlayerDefinition PlayerDef)
	{
		StopCoroutine("DoDeathSequence");

		if (!GameState.IsVRMode()) {
			ResetFOV();
		}

		this.roundStats = roundStats;

		activatedHud = false;

		Transform playerStart = GameState.Instance().mPlayerStartPoint;
		
		myT.position = playerStart.position;
		myT.rotation = playerStart.rotation;
		
		mShipPivot.localRotation = Quaternion.identity;
		
		if (GameState.Instance().worldDef.skipIntro || GameState.IsVRMode()) {
			// When the intro is skipped or in VR, the ship starts two grid cells further ahead.
			myT.position += new Vector3(GameState.Instance().spawnManager.GridSize() * 2f, 0f, 0f);
		}

		mCamera.position = mCameraStartPos;
		mCamera.rotation = mCameraStartRot;
		
		Quaternion cameraRotation = GetCameraRotation(playerDef);
		InitializeCameraRoot(PlayerDef.cameraOffset.ToVector(), cameraRotation);
			
		//preload rendering
		bool powerupVisible = mJumpPowerupMesh.enabled;
		// Enabling and then restoring each powerup mesh keeps its visibility unchanged.
		mJumpPowerupMesh.enabled = true;
		mJumpPowerupMesh.enabled = powerupVisible;
		
		bool shieldVisible = mShieldPowerupMesh.enabled;
		mShieldPowerupMesh.enabled = true;
		mShieldPowerupMesh.enabled = shieldVisible;
		
		// Lifts the ship by the scale offset so the enlarged capsule does not start sunk into the
		// ground.
		character.Move( new Vector3(0, scaleHeightOffset, 0) );

		// Resetting prevXPos to the start position keeps the jump from the previous round's
		// position out of the distance count.
		roundStats.prevXPos = myT.position.x;

		// Each projector gets its own copy of its material, so setting this player's decals does
		// not change the shared asset.
		Material decalMaterial = new Material(leftProjector.material);
		leftProjector.material = decalMaterial;

		decalMaterial = new Material(rightProjector.material);
		rightProjector.material = decalMaterial;

		leftDecalMat = leftProjector.material;
		rightDecalMat = rightProjector.material;

		NGUIScreen_Badge.SetDecalToMaterial(leftDecalMat, GetTextureFromInt(Stats().leftDecal));
		NGUIScreen_Badge.SetDecalToMaterial(rightDecalMat, GetTextureFromInt(Stats().rightDecal));
		
		if (mGlowMesh) {
			shipGlowMaterial = mGlowMesh.material;
			mGlowMesh.material = shipGlowMaterial;
		} else {
			Debug.Log("mGlowMesh was null!");
		}
		
		
		trailTwister = GetComponent<TrailTwist>();

		if (mTurnJets) {
			mTurnJets.SetActive(StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_TurningJets));
		} else {
			Debug.Log("mTurnJets were null!");
		}

		bRacing = true;

		maxSpeedTarget = playerDef.maxSpeed;

		hudObj.portalIndicatorObj.SetActive(GameState.Instance().inPortalWorld);

		mShieldPowerupMesh.enabled = (NumShieldPowerups > 0);
		mJumpPowerupMesh.enabled = (NumJumpPowerups > 0);

		roundStats.bCurrentRegionTurnedLeft = false;
		roundStats.bCurrentRegionTurnedRight = false;
		
		// The meter starts at the top level with light level 1 and no time spent at reduced power.
		mCurrentPowerMeterLevel = mPowerMeterLevels.Length - 1;
		mReducedPowerTime = 0;
        mCurrentLightLevel = 1;
		
		// A delta of 0 makes UpdatePowerMeter snap the meter to the light level instead of easing
		// toward it.
		UpdatePowerMeter(0);
		
		SetVisible(true);
		
		// Re-enables collisions between layers 10 and 11, which DeathSequence turned off.
		Physics.IgnoreLayerCollision(10, 11, false);
		
		StopCoroutine("DoGameOverCameraSequence");
		StopCoroutine("LerpCameraFOVInternal");
		
		mTurnAccel = 0;
		mDesiredVelocity = Vector3.zero;
		mPowerupBoostTimeLeft = 0;
		roundStats.lastFrameDistance = 0;

		StopCoroutine("DoIntroSequence");
		
		sunWentDownThisRound = false;
		
		CleanupRound();
		
		bDead = false;
		
		mGryoWheel = 0;
		
		SetPlayerMessage(null);
		
		UpdateHUD_Jumps();
		UpdateHUD_Shields();
		
		// Stage -1 means no region has started yet, which is when the intro sky message appears.
		if (Stage() == -1) {
			StartCoroutine(IntroSkyMessage());
		}

		StartCoroutine("DoIntroSequence");
		
		maxSpeed = playerDef.maxSpeed;
		
		// maxSpeed is reset just before this line, so the ship starts at the stage-scaled base
		// speed with no meter or boost influence.
		mDesiredVelocity = new Vector3(CurrentMaxSpeed(), 0, 0);
	}

	/// <summary>
	/// Clears the list and instantiates trail prefab index under each booster child. The glow tint
	/// comes from the first trail. Every booster jet then shares the glow material, so
	/// UpdatePowerMeter's tint changes recolour them too.
	/// </summary>
	public void SetupTrails(int index)
	{
		mTrails.Clear();
		for (int i = 0; i < mBoosterRoot.transform.childCount; i++)
		{
			TrailData trail = GameObject.Instantiate(GameState.Instance().mTrailPrefabs[index], mBoosterRoot.transform.GetChild(i)).GetComponent<TrailData>();
			mTrails.Add(trail);
			trail.UpdateTrailColor(false);
			trail.Initialize(mShipPivot.position);
		}

		if (mGlowMesh) {
			shipGlowMaterial = mGlowMesh.material;
			shipGlowMaterial.SetColor("_TintColor", mTrails[0].mNormalGlowColor);
			mGlowMesh.material = shipGlowMaterial;
		}

		foreach (MeshRenderer jet in mBoosterJets)
		{
			jet.material = shipGlowMaterial;
		}

	}

	/// <summary>
	/// VR always uses the default camera orientation and ignores the definition's rotation.
	/// </summary>
	Quaternion GetCameraRotation(PlayerDefinition playerDef) {
		Vector3 cameraRotation = playerDef.cameraRotation.ToVector();

		if (GameState.IsVRMode()) {
			cameraRotation = PlayerDefinition.DEFAULT_CAMERA_ORIENTATION.ToVector();
		}

		return Quaternion.Euler(cameraRotation);
	}

    public void ResetHud()
    {
        UpdateMultiplierHud();
        hudObj.UpdateAbilities();
        hudObj.ResetHud();
    }

	public int LatestRoundTime() {
		return latestRoundTime;
	}
	
	/// <summary>
	/// Records the round time in whole seconds (truncated) and banks the round's tris and
	/// collectible rewards. It then sends analytics totals and starts DoDeathSequence, which plays
	/// the death camera and later enables restarting.
	/// </summary>
	public void EndRound()
	{
		bReadyToRestart = false;
		bRacing = false;
		
		latestRoundTime = (int)(Time.time - roundStats.roundStartTime);

		GameState.Instance().AddTris(roundStats.trisCollected, "collected", true);

		bool boughtSomething = false;
		// Each collectible found this round is marked collected and pays its reward.
		for (int i = 0; i < DailyCollectibles.NUM_COLLECTIBLES; i++) {
			if (roundStats.foundCollectibles[i]) {
				DailyCollectibles.SetRewardCollected(i);
				GameState.Instance().AddTris(DailyCollectibles.GetRewardAmount(i), "dailyCollectible", true);
				boughtSomething = true;
			}
		}
		// The completion bonus needs at least one collectible found this round and today's saved
		// count equal to the total.
		if (boughtSomething && DailyCollectibles.GetCollectibleCountForToday() == DailyCollectibles.NUM_COLLECTIBLES) {
			GameState.Instance().AddTris(DailyCollectibles.COMPLETION_REWARD_AMOUNT, "dailyCompletionBonus", true);
		}

		CylelinAnalytics.SetRoundTotal("RoundTriCount", roundStats.trisCollected);

		int LifetimeCollectedTriCount = PurchaseInventorySave.GetInt("LifetimeTriCount_Collected", 0);
		LifetimeCollectedTriCount += roundStats.trisCollected;
		
		PurchaseInventorySave.SetInt("LifetimeTriCount_Collected", LifetimeCollectedTriCount, true);
		
		CylelinAnalytics.SetRoundTotal("LifetimeTriCount_Collected", LifetimeCollectedTriCount);

		CylelinAnalytics.SetRoundTotal("RegionsCleared", Stage());
		CylelinAnalytics.SetRoundTotal("Score", roundStats.score);

		CylelinAnalytics.EndRound();
		CylelinAnalytics.SendAndClearRoundTotal();

		StartCoroutine("DoDeathSequence");
		
		StopCoroutine("CountRoundTimePlayed");
		
		Platform.StoreStats();

	}
	
	bool HitActionKey()
	{
		return cInput.GetButtonDown ("Action");
	}
	
	bool WantsAccelerate() {
		return cInput.GetButton("Action");
	}
	
	/// <summary>
	/// Moves start toward target by a fixed step and snaps once within one step. For example, 10
	/// toward 30 with step 5 gives 15, and 10 toward 13 gives 13. A negative step would move away
	/// from the target.
	/// </summary>
	public static float LinearLerp(float start, float target, float speed)
	{
		float dist = target - start;
		float result = start + Mathf.Sign(dist) * speed;
		if (Mathf.Abs(dist) <= speed)
		{
			result = target;
		}

		return result;
	}

	public bool InShieldOrPortalEvent {
		get {
			return enteringPortal || inShieldCoroutine || inWarpCoroutine;
		}
	}

	/// <summary>
	/// Runs once per Update. It updates the speed target, eases maxSpeed, steers, applies gravity,
	/// the hover spring and hang time, moves the controller, then updates the roll and camera
	/// visuals, pending jumps, HUD activation and the stall crash.
	/// </summary>
	void DoPhysics()
	{
		if (playerDef == null) {
			return;
		}
		
		float delta = Time.deltaTime;
		// A zero frame time (for example with time scale 0) returns before the division by delta
		// further down.
		if (delta == 0) {
			return;
		}

		// stuckFactor decays one unit per second of game time.
		stuckFactor = Mathf.Max(0f, stuckFactor-Time.deltaTime);

		// While boost time remains, the boosted target set by NotifyTouchedPowerup is left in
		// place.
		if (mPowerupBoostTimeLeft <= 0) {
			maxSpeedTarget = playerDef.maxSpeed * mPowerMeterLevels[mCurrentPowerMeterLevel].mSpeedScale;
		}

		if (InShieldOrPortalEvent) {
			return;
		}
		
		// Speed rises at 200 units/s² and falls at 50. Going from 100 to 150 therefore takes 0.25
		// s, and dropping back takes a full second.
		if (maxSpeedTarget != maxSpeed) {
			float linearVel = 200f;
			if (maxSpeedTarget < maxSpeed) {
				linearVel = 50f;
			}
			maxSpeed = LinearLerp(maxSpeed, maxSpeedTarget, linearVel*delta);
		}

		if (!bDead && bRacing)
		{
			UpdatePlayerDesiredVelocity();
		}

		Vector3 gravity = Physics.gravity;
		
		Vector3 origin = myT.position;
	    origin.y += character.center.y;
	    
		// The target distance from the surface below to the transform: hover height plus half the
		// capsule height.
		float desiredHeight =  desiredFloatHeight + character.height/2;
		// The absolute y serves as both the fallback height and the raycast length. A hit on a
		// roof or the ground replaces it with the distance measured from the capsule centre
		// height.
		float ourHeight = Mathf.Abs(myT.position.y);
		float correctedHeight = ourHeight;
		
		if (ourHeight > 0) {
			RaycastHit info;
			bool hit = Physics.Raycast(origin, Vector3.down,		out info, ourHeight,	1 << GameState.LAYER_BUILDINGS | 1 << GameState.LAYER_GROUND);

			if (hit)
			{
			    correctedHeight = info.distance;
			}
		}
		
		float deltaHeight = correctedHeight - desiredHeight;
		
		float rebound = 0;
		// The spring pushes up only when below the target height. It is proportional to depth,
		// minus a damping term on upward velocity, and clamped to 0 to 100. For example, force 50
		// at 0.5 below with vy 0 gives 25, and with vy 0.3 gives 10.
		if (deltaHeight < 0) {
			float damping = reboundForce * mDesiredVelocity.y;
			rebound = Mathf.Clamp(( reboundForce*-deltaHeight ) - damping, 0f, 100f);
		}
		
		// During the intro the ship is pinned at hover height with no gravity or spring.
		if (bDoingIntro && !bDead) {
			gravity = Vector3.zero;
			rebound = 0;
			myT.position = new Vector3(myT.position.x, desiredHeight, myT.position.z);
		}
		
		// More than one unit above the target height counts as airborne for hang time, stats and
		// effects.
		isInAir = deltaHeight > 1;
		mDesiredVelocity += (gravity + new Vector3(0, rebound, 0)) * delta;
		if (isInAir)
		{
			// On the frame vertical velocity turns from rising to falling, it is held at 0. The
			// next frame sees this again, so the ship floats for up to mHangTime. Any other
			// airborne frame resets the timer.
			if (mLastFrameDesiredVelocity.y >= 0 && mDesiredVelocity.y < 0)
			{
				if (mElapsedHangTime < mHangTime)
				{
					mElapsedHangTime += Time.deltaTime;
					mDesiredVelocity.y = 0;
				}
			}
			else
			{
				mElapsedHangTime = 0;
			}
		}
		mLastFrameDesiredVelocity = mDesiredVelocity;

		Vector3 startPosition = myT.position;
		Vector3	thisFrameMoveBy = mDesiredVelocity * delta;
		
		// Calculate the lowest y position the player may drop to.
		float clampedMinHeight = (desiredFloatHeight + character.height / 2) * 0.65f;

		// Calculate the player's height this frame relative to that limit.
		float pointAdjustedPosition = (thisFrameMoveBy.y + myT.position.y) - clampedMinHeight;

		// If they're below that limit, adjust the vertical movement amount so that they're moving up in an effort
		// to clamp to that limit.
		if (pointAdjustedPosition < 0)
		{
			// Example: hover height 5 and capsule height 2 give a floor of (5 + 1) * 0.65 = 3.9. A
			// move that would end 0.4 below it is shortened by 0.4.
			thisFrameMoveBy.y -= pointAdjustedPosition;
		}
		
		character.Move(thisFrameMoveBy);

		// Velocity actually achieved. If the controller ended higher than requested, the desired y
		// is raised to match, so the next frame keeps that upward motion instead of losing it.
		Vector3 estVelocity = (myT.position - startPosition) / delta;
		if (estVelocity.y > mDesiredVelocity.y) {
			mDesiredVelocity.y = estVelocity.y;
		}
		
		UpdateGroundBlur();

		if (bRacing && !bDoingIntro) {
			float maxRoll = 45;
			float roll = clamp180(mShipPivot.localRotation.eulerAngles.z);

			// Roll rate in degrees per second from the change since the last frame. It feeds
			// UpdateTrailTwist.
			float rollSpeed = (roll - lastFrameRoll) / Time.deltaTime;
			
			UpdateTrailTwist(rollSpeed);
			
			lastFrameRoll = roll;

			// rangePct goes from 1 at level flight to 0 at 60 degrees of roll.
			float rollRangeUsed = Mathf.Clamp(Mathf.Abs(roll) / 60f, 0f, 1f);
			float rangePct = 1 - rollRangeUsed;
			float targetRoll = -mTurnAccel * maxRoll;
			// Moves about 5 × delta of the way toward the steering target each frame, roughly 8%
			// at 60 fps.
			float rollBlend = Mathf.Clamp(Time.deltaTime * 5f, 0f, 1f);
			targetRoll = targetRoll * rollBlend + roll * (1 - rollBlend);
			targetRoll = Mathf.Clamp(targetRoll, -maxRoll, maxRoll);
			
			if (doingBarrelRoll)
			{
				// pct gains 2 per second, so a full 360-degree roll takes half a second.
				barrelRollPct += Time.deltaTime * 2f;
				
				if (barrelRollPct > 1)
				{
					doingBarrelRoll = false;					
				}
				
				float angleThing = 360 * barrelRollDirection * barrelRollPct;
				mShipPivot.eulerAngles = new Vector3(0, mShipPivot.eulerAngles.y, angleThing);
			}
			else
			{
				float deltaRoll = targetRoll - roll;
				// The target roll has the opposite sign of mTurnAccel, so this scaling applies
				// when rolling toward the target. The step shrinks as roll nears 60 degrees,
				// halving at 30.
				if (mTurnAccel != 0 && Mathf.Sign(mTurnAccel) != Mathf.Sign(deltaRoll)) {
					deltaRoll *= rangePct;
				}
				
			    mShipPivot.Rotate(Vector3.forward, deltaRoll, Space.Self);
			}

			// Forces pitch to zero after either path, keeping only yaw and roll.
			mShipPivot.eulerAngles = new Vector3(0, mShipPivot.eulerAngles.y, mShipPivot.eulerAngles.z);
			
			roll = clamp180(mShipPivot.eulerAngles.z);
			
			// Wingtip effects show past 90% of the 45-degree limit (about 40.5 degrees), only on
			// the ground and outside a barrel roll. Index 1 covers negative roll and index 0
			// positive.
			UpdateWingtipFX(1, roll < -maxRoll*0.9f && !isInAir && !doingBarrelRoll);

			UpdateWingtipFX(0, roll > maxRoll*0.9f && !isInAir && !doingBarrelRoll);

			if (mCamera && !bDoingIntro) {
				
				// Camera roll target is 5 degrees at full strafe speed, scaled by sideways
				// velocity, minus mGryoWheel. The full delta is applied each frame outside VR.
				float gryoWheelTarget = clamp180((estVelocity.z / playerDef.maxStrafeSpeed) * 5) + -mGryoWheel;
				
				float gryoWheelCurrentVal = clamp180(mCamera.localRotation.eulerAngles.z);
				float gryoWheelDelta = gryoWheelTarget - gryoWheelCurrentVal; 

				if (!GameState.IsVRMode()) {
					mCamera.Rotate(Vector3.forward, gryoWheelDelta, Space.Self);
				}
			}
				
			// A queued action becomes a jump only while jumps remain.
			if (roundStats.numJumpPowerups > 0 && bPendingAction) {
				DoJump();
				bPendingAction = false;
			}
			
			// The game HUD appears once the ship has covered 500 distance. The steer hint is tried
			// during a player's first two rounds.
			if ( !hudObj.gameObject.activeInHierarchy
			    && roundStats.distance > 500)
			{		
				NGUIManager.ActivateCodeEvent("GameHud_Activate");
				if (StatsLogic().GetStat(Stats(), PlayerStatType.RoundsPlayed, true) < 2) {
					HintManager.TryHint(HintType.Steer);
				}
				activatedHud = true;
			}
		
			// Stall crash: after 5 distance, a forward controller speed below 10% of base speed
			// uses a shield or kills the ship. At light level 0, Update's sunset check handles a
			// slow ship instead.
			if (roundStats.distance > 5 && character.velocity.x < MinSpeed() && !bNoDeath && !inShieldCoroutine && !bDead && CurrentLightLevel > 0) {

				if (NumShieldPowerups > 0)
				{
					StartCoroutine(DoShieldEvent());
				}
				else
				{
					Debug.Log("stuck crash");
					mDesiredVelocity = Vector3.zero;
					Die();
				}
			}
		}
		// Dropping below y = -200 returns to the launch screen instead of ending the round
		// normally.
		if (myT.position.y < -200)
		{
			FellOutOfWorld();
		}

		bPendingAction = false;
	}
	
	/// <summary>
	/// Horizon and ground follow the camera's x and z at height 0, so they never scroll out of
	/// view.
	/// </summary>
	void UpdateHorizonAndGround() {
		Vector3 horizonPos = mCamera.position;
		horizonPos.y = 0;
		GameObject horizonObj = GameState.Instance().mHorizonRoot;
		if (horizonObj) {
			horizonObj.transform.position = horizonPos;
		}
		
		GameState.Instance().mGroundObject.transform.position = horizonPos;
	}
	
	/// <summary>
	/// The target twist is -0.25 times roll speed (-0.15 in a barrel roll), clamped to ±150, then
	/// averaged with last frame's value. For example, a roll speed of -400 gives 100, blended from
	/// 0 to 50.
	/// </summary>
	private void UpdateTrailTwist(float rollSpeed) {

		float desiredTrailTwist = -rollSpeed * 0.25f;
		float blendFactor = 0.5f;
		if (doingBarrelRoll) {
			desiredTrailTwist = -rollSpeed * 0.15f;
		}

		float maxTrailTwist = 150f;
		desiredTrailTwist = Mathf.Clamp(desiredTrailTwist, -maxTrailTwist, maxTrailTwist);

		//interpolate the trail twist factor so its less random
		currentTwistValue = 
			desiredTrailTwist * blendFactor + 
			currentTwistValue  * (1.0f-blendFactor);
		trailTwister.twistValue = currentTwistValue;
		foreach (TrailData trail in mTrails)
		{
			trail.UpdateTrailTwist(currentTwistValue);
		}
	}

    public void NotifyHitCloud()
    {
        StatsLogic().UpdateStat(Stats(), PlayerStatType.CloudsTouched, 1);
    }
	
	public Vector3 MeasuredVelocity() {
		return character.velocity;
	}
	
	void FellOutOfWorld() {
		GameState.Instance().GotoLaunchScreen(true, false);
	}
	
	/// <summary>
	/// Pausing makes sure the game HUD is active. Unpausing blocks action presses for 0.05 s so the
	/// unpause press does not trigger a jump.
	/// </summary>
	public void SetPaused(bool paused) {
		if (paused) {
			if (activatedHud == false) {
				NGUIManager.ActivateCodeEvent("GameHud_Activate");
				activatedHud = true;
			}
		} else {
			actionDebounce = Time.time + 0.05f;
		}
	}

	/// <summary>
	/// Index 0 is the effect for positive roll and index 1 for negative. InitWingtipFX chooses the
	/// water or default pair, and wingTipStates mirrors which ones are active.
	/// </summary>
	public GameObject[] wingTipFX_Default = new GameObject[2];
	public GameObject[] wingTipFX_Water = new GameObject[2];
	GameObject[] wingTipFX = new GameObject[2];
	bool[] wingTipStates = new bool[2];

	void InitWingtipFX() {
		if (GameState.Instance().spawnManager.worldDef.groundIsWater) {
			wingTipFX[0] = wingTipFX_Water[0];
			wingTipFX[1] = wingTipFX_Water[1];
		} else {
			wingTipFX[0] = wingTipFX_Default[0];
			wingTipFX[1] = wingTipFX_Default[1];
		}
	}

	/// <summary>
	/// Calls SetActive only when the state changes.
	/// </summary>
	void UpdateWingtipFX(int index, bool state) {
		if (wingTipStates[index] != state) {
			wingTipFX[index].SetActive(state);
			wingTipStates[index] = state;
		}
	}
	
	/// <summary>
	/// 10% of the base speed, ignoring stage, meter and boost.
	/// </summary>
	float MinSpeed() {
		return playerDef.maxSpeed * 0.1f;
	}

	/// <summary>
	/// Skips everything without a definition, in edit mode, or during shield, warp or portal
	/// sequences. Game over returns before physics, so the death sequence drives the ship only
	/// through mDesiredVelocity, which DoPhysics no longer applies.
	/// </summary>
	void Update() {
		if (playerDef == null || GameState.Instance().mCurrentState == CurrentGameState.GS_EditMode) {
			return;
		}
		
		if (InShieldOrPortalEvent) {
			return;
		}
		
		GameState main = GameState.Instance();
		CurrentGameState state = main.mCurrentState;

		bool localPaused = main.Paused();
		// A jump is queued only with jumps in stock and after the unpause debounce. DoPhysics
		// consumes it this frame.
		if (!localPaused && HitActionKey() && NumJumpPowerups > 0 && Time.time > actionDebounce) {
			bPendingAction = true;
		}

		if (!localPaused && cInput.GetButtonDown("CameraToggle") && !bDead) {
			ToggleCameraMode();
		}
		
		if (engineAudioSource)
		{
			// Engine Pitch Scale
			float pitchScale = mDesiredVelocity.x / MaxSpeedDefault();
			// Example: forward speed 150 against base 100 gives pitch 1.5. Stopping gives the 0.25
			// floor.
			engineAudioSource.pitch = Mathf.Clamp(pitchScale, 0.25f, 1.5f);
		}
		
		if(state == CurrentGameState.GS_GameOver)
		{
			return;
		}
		
		if(state == CurrentGameState.GS_Playing)
		{
			UpdatePowerMeter(Time.deltaTime);
			
			// With light level 0 and speed under the minimum, the sun has gone down and the round
			// ends.
			if (mCurrentLightLevel == 0 && mDesiredVelocity.x < MinSpeed()) {
				NotifySunWentDown();
			}
			
			double lastDistance = roundStats.distance;
			UpdateDistanceTraveled();
			
			// Distance counts toward points only while alive, racing and moving. Otherwise the
			// per-frame distance is 0.
			if (!bDead && mDesiredVelocity != Vector3.zero && bRacing) {
				roundStats.lastFrameDistance = GameUtilities.Max(0, roundStats.distance - lastDistance);
			} else {
				roundStats.lastFrameDistance = 0;
			}
			
			if (!inShieldCoroutine) {
				// Distance keeps scoring except during a shield sequence.
				AddPoints((float)(roundStats.lastFrameDistance * mPointsPerDistance));
			}
			
			// The score label is rebuilt only on even frames.
			if (Time.frameCount % 2 == 0) {
				hudObj.scoreLabel.text = roundStats.score.ToString("n0");
			}
		}
		
		bool debugMode = false;
		// Debug keys work only in debug builds. The | operator on two bools gives the same result
		// as ||.
		if (Debug.isDebugBuild | debugMode) {
											
			if (Input.GetKeyDown(KeyCode.T)) {
				if (gameEventTest != "") {
   					GameEventStateManager.Instance().ExecuteEvent(gameEventTest, scriptComponent, -1, true);
				}
			}

			if (Input.GetKeyDown(KeyCode.U)) {
				GameState.Instance().SpawnManager().OverrideStage(Stage()+1);
				SetPlayerMessage("Stage Override: " + Stage(), 3f, 10, true);
			}
		
			if (Input.GetKeyDown(KeyCode.S)) {
				NotifyTouchedPowerup(Powerup.PowerupType.PT_Boost, null);
			}
			
			if (Input.GetKeyDown(KeyCode.G)) {
				NotifyTouchedPowerup(Powerup.PowerupType.PT_Coin, null);
			}
			
			
			if (Input.GetKeyDown(KeyCode.J)) {
				NotifyTouchedPowerup(Powerup.PowerupType.PT_Jump, null);
			}
			
			if (Input.GetKeyDown(KeyCode.D)) {
				Die();
			}
			
			if (Input.GetKeyDown(KeyCode.C)) {
				roundStats.score = roundStats.score * 10;
			}
			
			if (Input.GetKeyDown(KeyCode.E)) {
				NotifyTouchedPowerup(Powerup.PowerupType.PT_Shield, null);
			}
			
			if (Input.GetKeyDown(KeyCode.W)) {
				StartCoroutine(DoRegionWarp());
			}
			
			if (Input.GetKeyUp(KeyCode.L))
			{
				StatsLogic().ForceLevelUp(Stats());
				StatsLogic().AutoUnlockItemsFromLevel(Stats());
				
				SetPlayerMessage("Forced Player Level: " + Stats().Level, 1f, 10);
			}

			if (Input.GetKeyUp(KeyCode.O))
			{
				StatsLogic().ForceObjectiveFinish(Stats(), -1);
			}
		}
		
		DoPhysics();
		UpdateHorizonAndGround();
	}
	
	/// <summary>
	/// Only forward x progress counts, and backward movement adds 0. The stat is fed whole units as
	/// the integer part changes. For example, 9.7 to 10.2 sends +1.
	/// </summary>
	void UpdateDistanceTraveled() {
		if (bDoingIntro) {
			return;
		}
		
		float diff = Mathf.Max(0, myT.position.x - roundStats.prevXPos);
		roundStats.distance += diff;
		int intDist = (int)roundStats.distance;
		if (intDist != roundStats.intDistance) {
			int updateAmount = intDist - roundStats.intDistance;
			roundStats.intDistance = intDist;
			StatsLogic().UpdateStat(Stats(), PlayerStatType.DistanceTraveled, updateAmount);
		}
		
		// Distance covered while airborne accumulates the same way into its own stat.
		if (IsInAir()) {
            roundStats.currentRoundDistanceTraveledInAir += diff;
            int intAirDist = (int)roundStats.currentRoundDistanceTraveledInAir;
			if (intAirDist != roundStats.intAirDistance) {
				int updateAmount = intAirDist - roundStats.intAirDistance;
				roundStats.intAirDistance = intAirDist;
				StatsLogic().UpdateStat(Stats(), PlayerStatType.DistanceTraveled_InAir, updateAmount);
			}
		}
		
		// prevXPos follows the ship even when it moved backward, so lost ground is not counted
		// twice.
		roundStats.prevXPos = myT.position.x;
	}
	
	public void OverrideSteering(float steering) {
		overrideSteeringAxis = steering;
	}

	/// <summary>
	/// Splits mDesiredVelocity into forward and sideways parts. Forward is accelerated up to the
	/// cap, sideways gets friction plus steering, and the vertical part is kept.
	/// </summary>
	private void UpdatePlayerDesiredVelocity()
	{
		float steerInput = 0;
		
		float playerAccel = accel;

		float currentMaxSpeed = CurrentMaxSpeed();
		float playerStrafeAccel = playerDef.strafeAccel;
		float playerMaxStrafeSpeed = playerDef.maxStrafeSpeed;
		float maxStrafeBrakeFriction = playerDef.strafeBrakeFriction;
		
		Vector3 forward = myT.forward;
		Vector3 right = myT.right;
		
		float forwardSpeed = Vector3.Dot(mDesiredVelocity, forward);
		// Speed ratio against base speed, not the stage-scaled cap. It scales strafe limits and
		// friction.
		float relativeToMaxSpeed = forwardSpeed / playerDef.maxSpeed;

		if (mPowerupBoostTimeLeft > 0)
		{
			mPowerupBoostTimeLeft -= Time.deltaTime;
			playerAccel *= mPowerupBoostAccelScale;
			if (mPowerupBoostTimeLeft <= 0)
				EndBooster();
		}
		// Above base speed, the strafe limits grow more slowly. At 1.4× base, the max strafe is
		// ×1.2 and the strafe accel ×1.08. Below base they scale linearly, and brake friction
		// always scales linearly.
		float scalarLowFrictionScale = relativeToMaxSpeed;
		float scalarHighFrictionScale = relativeToMaxSpeed;
		if (relativeToMaxSpeed > 1)
		{
			scalarLowFrictionScale = 1 + ((relativeToMaxSpeed - 1) * 0.5f);
			scalarHighFrictionScale = 1 + ((relativeToMaxSpeed - 1) * 0.2f);
		}
		
		playerMaxStrafeSpeed *= scalarLowFrictionScale;
		playerStrafeAccel *= scalarHighFrictionScale;
		maxStrafeBrakeFriction *= relativeToMaxSpeed;
		
		if (Debug.isDebugBuild && Input.GetKey(KeyCode.LeftShift))
		{
			playerStrafeAccel *= 2;
		}		
         
        // On phones, touch steering is read first, and desktop axes are used only when touch gives
        // 0.
        bool usingMobile = (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android);
        bool useDesktopInput = true;
         
		if (usingMobile)
		{
			steerInput = GetMobileSteeringInput();
	
            if (steerInput != 0)
                useDesktopInput = false;
		}

		
		if (useDesktopInput)
		{
			steerInput = RTSInput.GetAxis("Horiz");
			// Dividing by 0.95 treats 95% stick deflection as full steering.
			steerInput = Mathf.Clamp(steerInput/0.95f, -1f, 1f);
			
			if (steerInput > 0.05) roundStats.bCurrentRegionTurnedRight = true;
			if (steerInput < -0.05) roundStats.bCurrentRegionTurnedLeft = true;
			// A nonzero value below full deflection can only come from an analog axis.
			if (!usedGamepad && steerInput != 0 && Mathf.Abs(steerInput) < 1f) {
				usedGamepad = true;
			}

			if (GameState.IsVRMode()) {

				float vrSteeringValue = 0;
				if (VRControls.GetVRSteering(out vrSteeringValue)) {
					steerInput = vrSteeringValue;
				}
			}
		}

		if(overrideSteeringAxis != 0) {
			steerInput = overrideSteeringAxis;
		}
		
		// Sideways speed as a fraction of max strafe, sign flipped. A barrel roll starts when
		// steering opposes that motion by more than 1.8. For example, full sideways motion (1)
		// with steer -0.9 gives 1.9.
		float shipVert = -character.velocity.z/playerDef.maxStrafeSpeed;
		float shipSign = Mathf.Sign(shipVert); 
		if ((!doingBarrelRoll) && shipSign != Mathf.Sign(steerInput) && Mathf.Abs(shipVert - steerInput) > 1.8f)
		{
			doingBarrelRoll = true;
			barrelRollPct = 0;
			barrelRollDirection = -Mathf.Sign(steerInput);
			
			roundStats.barrelRollsThisRegion++;
			
			StatsLogic().UpdateStat(Stats(), PlayerStatType.BarrelRolls, 1);
			StatsLogic().UpdateStat(Stats(), PlayerStatType.BarrelRolls_Region, 1);
		}
		
		float deltaTime = Time.deltaTime;
		
		// Steering is cut during the first 10 distance and the intro. This happens after the
		// barrel-roll check, which still saw the raw input.
		if (Distance() < 10 || bDoingIntro) {
			steerInput = 0;
		}
		
		// Sideways friction is full with no steering and zero at full steering, so steering is
		// never damped.
		float rangePct = (1-Mathf.Min(Mathf.Abs(steerInput), 1f));
		maxStrafeBrakeFriction *= rangePct;
		
		forwardSpeed += playerAccel * deltaTime;
		if (forwardSpeed > currentMaxSpeed) {
			forwardSpeed = currentMaxSpeed;
		}

		Vector3 forwardVelVector = forwardSpeed * forward;
		
		float rightSpeed = Vector3.Dot(mDesiredVelocity, right);
		
		// Friction removes deltaTime × friction of the sideways speed each frame.
		rightSpeed *= (1-(deltaTime * maxStrafeBrakeFriction));
		
		mTurnAccel = steerInput;
		if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_TurningJets)) {
			mTurnAccel *= mTurningJetsMod;
		}
	
		float turnAccel = mTurnAccel;
		float rightMaxed = Mathf.Min(1f, Mathf.Abs(rightSpeed / playerMaxStrafeSpeed));
		// Steering against current sideways motion is boosted by up to 1 +
		// switchBackAccelIncrease. Steering along it is reduced by sqrt(1 - r²), for example to
		// 0.6 at 80% of max strafe, so sideways speed approaches the limit smoothly.
		if ((Mathf.Abs(mTurnAccel) > 0.05f && Mathf.Abs(rightSpeed) > 0.01f && Mathf.Sign(mTurnAccel) != Mathf.Sign(rightSpeed))) { // accel dir is opposing turn dir
			float accelAmt = 1f + switchBackAccelIncrease * rightMaxed;
			turnAccel *= accelAmt;
		} else { // accel dir is not opposing turn dir
			float boostMod = 1f;
			if (rightMaxed > 0.01f) {
				boostMod = Mathf.Sqrt(1 - rightMaxed*rightMaxed);
			}
			turnAccel *= boostMod;
		}

		rightSpeed += turnAccel * playerStrafeAccel * deltaTime;

		// The sign is kept while sideways speed is clamped to the speed-scaled limit.
		if (Mathf.Abs(rightSpeed) > playerMaxStrafeSpeed) {
			rightSpeed = Mathf.Sign(rightSpeed) * playerMaxStrafeSpeed;
		}

		Vector3 rightVelVector = rightSpeed * right;
		// The vertical part passes through untouched. Gravity, the spring and jumps are handled in
		// DoPhysics and DoJump.
		mDesiredVelocity = forwardVelVector + rightVelVector + Vector3.up * mDesiredVelocity.y;
	}

	public static string GetIOSTouchModeLabel(IOSTouchMode forMode)
	{
		switch (forMode)
		{
			case IOSTouchMode.TouchArea:
				return "Regular Touch";
			case IOSTouchMode.ForceTouch:
				return "3D Touch";
			default:
				return "";
		}
	}

	/// <summary>
	/// Force touch: each touch's pressure is scaled so 75% of maximum counts as full, signed by
	/// screen half, and the values are averaged. One left touch at half pressure gives -0.667.
	/// Otherwise a press 60% of the way from centre to edge is full steer. A press at 80% of screen
	/// width gives 1.
	/// </summary>
	float GetMobileSteeringInput()
	{
		float result = 0;

		if (GameState.Instance().currentIOSTouchMode == IOSTouchMode.ForceTouch) {
			
			Touch[] touches = Input.touches;
			for (int i = 0; i < touches.Length; i++)
			{
				float pressure = Mathf.Min(1, touches[i].pressure / (touches[i].maximumPossiblePressure * 0.75f));
				float touchPos = Mathf.Clamp((touches[i].position.x / Screen.width - 0.5f) * 2f, -1f, 1f);
				if (touchPos < 0) {
					pressure *= -1;
				}
				result += pressure;
			}
			if (touches.Length > 0) {
				result /= touches.Length;
			}

		}
		else if (Input.GetMouseButton(0))
		{
			float touchPos = Mathf.Clamp((Input.mousePosition.x / Screen.width - 0.5f) * 2f, -1f, 1f);
			float deltaThresh = 0.60f;
			if (touchPos > 0)
			{
				result = Mathf.Min(touchPos / deltaThresh, 1);
			}
			else
			{
				result = Mathf.Max(touchPos / deltaThresh, -1);
			}
		}

		return result;
	}

	/// <summary>
	/// Marks the ship dead and ends the round with the sunset message. No crash effects or death
	/// sequence coroutine run.
	/// </summary>
	public void NotifySunWentDown() {
		bDead = true;
		EndRoundCommon("The sun went down and you ran out of solar energy.");
	}

	IEnumerator DeathSequence(string deathMessage) {
        Physics.IgnoreLayerCollision(10, 11, true);

        // Wait till the end of the frame, after CC's Move() has been called, so our 
        // ignore collision call will be processed here rather than on the next frame.
        yield return new WaitForEndOfFrame();

        // Post-crash speed is capped at 50 so the wreck and camera do not fly far.
        float deathSpeedCap = 50f;
		
		if (mDesiredVelocity.magnitude > deathSpeedCap) {
			mDesiredVelocity = mDesiredVelocity.normalized * deathSpeedCap;
		}

		roundStats.lastFrameDistance = 0;
        
		EndRoundCommon(deathMessage);

		if (mDeathFXTemplate) {
			spawnedDeathFX = (GameObject)GameObject.Instantiate(mDeathFXTemplate.gameObject, myT.position, myT.rotation);
			GameState.Instance().spawnManager.AddRoundCleanupObj(spawnedDeathFX);
			Destroy(spawnedDeathFX, 10);
		}
		
		if (mDeathEmberFXTemplate) {
			GameObject spawned = (GameObject)GameObject.Instantiate(mDeathEmberFXTemplate.gameObject, myT.position, myT.rotation);
			GameState.Instance().spawnManager.AddRoundCleanupObj(spawned);
		}

		SetVisible(false);
		yield return null;
	}

	Texture2D deathScreenshot;

	/// <summary>
	/// Captures the current screen into a new texture. It is kept until WriteDeathScreenshot or
	/// DiscardDeathScreenshot.
	/// </summary>
	public void CaptureDeathScreenshot() {
		deathScreenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		deathScreenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		deathScreenshot.Apply();
	}

	/// <summary>
	/// Writes the capture as PNG to the endgame path and destroys the texture.
	/// </summary>
	public void WriteDeathScreenshot() {
		if (deathScreenshot) {
			File.WriteAllBytes(GameState.ENDGAME_SCREENSHOT_PATH, deathScreenshot.EncodeToPNG());
			UnityEngine.Object.Destroy(deathScreenshot);
		}
	}
	
	public void DiscardDeathScreenshot() {
		if (deathScreenshot) {
			UnityEngine.Object.Destroy(deathScreenshot);
			deathScreenshot = null;
		}
	}
	
	string deathMethodStr = string.Empty;
	public string DeathMethod {
		get { return deathMethodStr; }
	}

	/// <summary>
	/// Only the first call per round does anything. Setting bDead before starting the coroutine
	/// makes repeat collisions in the same frame return immediately. An empty or null method keeps
	/// the generic message.
	/// </summary>
	public void Die(string deathMethod = null)
	{
		if (!bDead)
		{
			string deathMessage = "Death: Inevitable, yet unexpected.";
			if ((deathMethod != null) && (deathMethod != ""))
			{
				deathMethodStr = deathMethod;
				deathMessage = "\nMethod of death: \n" + deathMethod;
			}
			else
			{
				deathMethodStr = string.Empty;
			}
			bDead = true;
			StartCoroutine(DeathSequence(deathMessage));
	
			AlienFXInterface.NotifyGameEvent( AlienFXInterface.GameEventType.Crashed );
		}
	}

	string scoreString = "";

	public void ForceGameOver(string message) {
		EndRoundCommon(message);
	}

	/// <summary>
	/// Shared by crashes, sunset and forced game over. It ends any boost, records high scores,
	/// tells the game-over screen, hides the powerup meshes while keeping their counts, notifies
	/// game state and music, and widens the field of view by 10 degrees.
	/// </summary>
	void EndRoundCommon(string deathMessage) {
		StopCoroutine("BlinkMeter");
		bDead = true;
		
		if (mPowerupBoostTimeLeft > 0)
		{
			EndBooster();
		}

		
        long score = roundStats.score;
        bool bNewOverallHighscore = SetHighscoreIfNecessary(score);

        NGUIManager.Instance().screen_GameOver.GetComponent<NGUIScreen_GameOver>().NotifyRoundFinished(deathMessage, bNewOverallHighscore);


		DisableJumpPowerup(true);
		DisableShieldPowerup(true);
		
		GameState.Instance().NotifyPlayerDied();
		mMusicGenerator.PlayerDied();

		if (!GameState.IsVRMode()) {
			LerpCameraFov(mCameraDefaultFOV + 10f, 0.8f);
		}
	}

	/// <summary>
	/// Started by EndRound. In VR, the camera is just moved back and up. Otherwise the camera hangs
	/// from a pivot at the ship, 80 units back, and the pivot swings over 4 s while the ship's
	/// velocity decays.
	/// </summary>
	IEnumerator DoDeathSequence() {

		if (GameState.IsVRMode()) {
			//no pitching of camera needed for VR, just start this.
			StartCoroutine("DoGameOverCameraSequence");
			mCamera.transform.position += new Vector3(-80, 45, 0);
			yield break;
		}
		
		GameObject camPivot = new GameObject("DeathSequenceObject");
		GameState.Instance().spawnManager.AddRoundCleanupObj(camPivot);
		camPivot.transform.position = myT.position;
		camPivot.transform.parent = myT;
		mCamera.parent = camPivot.transform;
	    
		Quaternion startRot = camPivot.transform.rotation;
		Quaternion targetRot = camPivot.transform.rotation *  Quaternion.Euler( new Vector3(5,90,-45));
		
		Vector3 targetPos = mCamera.localPosition;
		targetPos.x = -80;
		
		mCamera.localPosition = targetPos;
		
		float cameraLerpTime = 4f;
		float lerpLeft = cameraLerpTime;
		
		StartCoroutine("DoGameOverCameraSequence");

		// The loop runs until both the 4 s swing is done and the velocity has decayed. Each frame
		// multiplies velocity by 1 - deltaTime, about 1.7% less per frame at 60 fps.
		while (mDesiredVelocity.sqrMagnitude > 0.01f || lerpLeft > 0) {
			yield return new WaitForEndOfFrame();
			lerpLeft -= Time.deltaTime;
			float lerpFactor = Mathf.Min(((cameraLerpTime - lerpLeft) / cameraLerpTime), 1);
			lerpFactor = Mathf.SmoothStep(0, 1, lerpFactor);
			camPivot.transform.rotation = Quaternion.Slerp(startRot, targetRot, lerpFactor);

			mDesiredVelocity *= 1 - Time.deltaTime;
		}
		
		mDesiredVelocity = Vector3.zero;
	}
	
	/// <summary>
	/// Waits 0.1 s so a shield event from the same collision can start and cancel this. After a
	/// crash the multiplier still drops, but without the HUD flash.
	/// </summary>
	IEnumerator DetermineHitMultiplier() {
		yield return new WaitForSeconds(0.1f);
		
		if (inShieldCoroutine) {
			yield break;
		}
		
		if (!bDead) {
			ResetMultiplier();
		} else {
			ResetMultiplier(false);
		}
	}
	
	void OnControllerColliderHit(ControllerColliderHit hit) {
		// Contacts whose normal is within 40 degrees of straight up (dot above about 0.766) are
		// floors and ignored.
		float minNormalY = Mathf.Cos(Mathf.Deg2Rad * 40f); // 40 degree slope limit

		if (Vector3.Dot(hit.normal, Vector3.up) > minNormalY)
			return; // floor collision, don't bother

		if (Dead()) {
			return;
		}

		if (enteringPortal) {
			return;
		}

        if (hit.gameObject != null)
        {
            if (hit.gameObject.CompareTag(WorldSpawnManager.TAG_BUILDINGS))
            {

                // Buildings are ignored during the first 10 distance units.
                if (Distance() <= 10)
                {
                    return;
                }

                // Contacts within 0.1 s of the previous one are consecutive and skip the stats,
                // sound and effects below.
                bool consecutiveHit = Time.time - mLastGlanceTime < 0.1f;
                mLastGlanceTime = Time.time;

                // Flat direction from the capsule centre to the contact point. The bounce reflects
                // velocity against it.
                Vector3 dropShipPos = myT.position + (myT.rotation * character.center);
				Vector3 impactNormal = (hit.point - dropShipPos);
				impactNormal.y = 0;
				impactNormal.Normalize();
				Vector3 flatHitNormal = hit.normal;
				flatHitNormal.y = 0;
				flatHitNormal.Normalize();
				
				//1 if both vectors are pointing exactly the same way.  
				//-1 if both vectors are pointing exactly opposite way.  
				//0 if both vectors are perpendicular like the x and y axis

                bool hitFromFront = false;

                float minDotForFrontHit = .75f;
				// A hit counts as head-on when the contact lies within about 41 degrees of travel
				// direction (dot above 0.75), or when the ship is stuck. Two forward raycasts of 8
				// units, starting 2 units back at the base and mid height, must then confirm a
				// wall.
				if (Vector3.Dot(impactNormal, mDesiredVelocity.normalized) > minDotForFrontHit
					|| stuckFactor > 0.2f) {

					int wallCheckLayers = 1 << GameState.LAYER_BUILDINGS;
					Vector3 startOffset = new Vector3(0, character.height * 0.5f, 0);
					Vector3 forwardOrigin = myT.position + new Vector3(-2, 0, 0);

                    RaycastHit wallCheckHitInfo;
					if (Physics.Raycast(forwardOrigin, myT.forward, out wallCheckHitInfo, 8f, wallCheckLayers)
						|| Physics.Raycast(forwardOrigin + startOffset, myT.forward, out wallCheckHitInfo, 8f, wallCheckLayers)) {

						if (!bNoDeath && !inShieldCoroutine) {
							if (NumShieldPowerups > 0)
							{
								StartCoroutine(DoShieldEvent());
							}
							else
							{
								// The death message comes from the name of the spawn definition
								// that owns the hit object, when there is one.
								string deathMessage = null;
								if (hit.gameObject) {
									SpawnObjectInfo obj = GameState.Instance().spawnManager.GetSpawnableDefFromObj(hit.gameObject);
									if (obj != null && obj.name != null) {
										deathMessage = obj.name;
									}
								}
								Die(deathMessage);
								
								hitFromFront = true;
								
								if (Sound_Crashed) {
									this.MusicGenerator().PlayOneShotFX(Sound_Crashed,
										Camera.main.GetComponent<AudioSource>());
								}
								RaceTheSunHUD.Instance().DoScreenFade(Color.white, 0, 0, 1.5f);
							}
						}
					}
				}

				Vector3 prevVel = mDesiredVelocity;

                if (!hitFromFront)
				{
					// A glancing hit blends 20% of the reflected velocity into the current one.
					// For example, (100, 0, 20) against impact direction (0, 0, 1) becomes (100,
					// 0, 12).
					Vector3 directionOfBounce = Vector3.Reflect(mDesiredVelocity, -impactNormal);
					const float t = 0.2f;
					mDesiredVelocity = directionOfBounce * t + mDesiredVelocity * (1 - t);

					// The bounce may not launch the ship faster upward than a jump.
					if (mDesiredVelocity.y > mPowerupJumpImpulse)
					{
						if (Debug.isDebugBuild)
						{
							Debug.Log("Clamping vertical impusle");
						}
						mDesiredVelocity.y = mPowerupJumpImpulse;
					}
					
					if (impactNormal.z > 0) {
						AlienFXInterface.NotifyGameEvent( AlienFXInterface.GameEventType.Bump_Left );
					} else {
						AlienFXInterface.NotifyGameEvent( AlienFXInterface.GameEventType.Bump_Right );
					}
				}
				stuckFactor += 0.1f;
				
                if (!consecutiveHit && !inShieldCoroutine)
                {
                    StatsLogic().UpdateStat(Stats(), PlayerStatType.Collisions, 1);
                    if (!Dead() && Sound_ScrapeBuilding) {
                    	this.MusicGenerator().PlayOneShotFX(Sound_ScrapeBuilding,
                    	    Camera.main.GetComponent<AudioSource>());
                	}

					if (!bDead) {
						GameEventStateManager.Instance().ExecuteEvent("CameraShakes.GlanceObstacle", scriptComponent, -1, true);
					} else {
						GameEventStateManager.Instance().ExecuteEvent("CameraShakes.Crash", scriptComponent, -1, true);
					}

					// Losing more than 20% of forward speed in the hit notifies the sun pivot.
					if (mDesiredVelocity.x < prevVel.x * 0.8f) {
						GameState.Instance().sunPivot.GlancedBuilding();
					}

                    if (mParticlePrefab)
                    {
                        // spawn some particles near the contact point and point them at the player
						GameObject spawned = (GameObject)GameObject.Instantiate(mParticlePrefab.gameObject, hit.point, Quaternion.LookRotation(-impactNormal));
						spawned.transform.parent = transform;
						Destroy(spawned, 4f);
                    }

                    StartCoroutine(DetermineHitMultiplier());
                }
            }
        }
	}

	/// <summary>
	/// Sets the warp flag so Update skips input and physics. Collisions are disabled and the ship
	/// hidden. The camera pulls back and up over 1 s, then the screen fades and the spawn manager
	/// moves the ship through the region. The camera orbits the new spot for 1 s and slides back,
	/// and the ship resumes at full speed.
	/// </summary>
	IEnumerator DoRegionWarp() {
		inWarpCoroutine = true;
		
		StatsLogic().UpdateStat(Stats(), PlayerStatType.WarpsUsed, 1);

		mDesiredVelocity = Vector3.zero;
		character.detectCollisions = false;
		SetVisible(false);

		Vector3 localPos = mCamera.transform.localPosition;
		Quaternion localRot = mCamera.transform.localRotation;
		
		Vector3 startPos = mCamera.transform.position;
		Vector3 targetPos = mCamera.transform.position + Vector3.up * 20 - myT.forward * 50;

		Quaternion startRot = mCamera.transform.rotation;
		Quaternion targetRot = startRot * Quaternion.Euler(new Vector3(0, 0, 90));
		
		Vector3 shipPos = myT.position;
		

		float lerp = 0;
		if (!GameState.IsVRMode()) {
			while (lerp < 1) {
				// LookAt only computes the look-at-ship rotation. The previous rotation is
				// restored at once so the Slerp starts from startRot.
				Quaternion lastCamRot = mCamera.rotation;
				mCamera.transform.LookAt(myT);
				targetRot = mCamera.rotation;
				mCamera.transform.rotation = lastCamRot;
			
				mCamera.transform.rotation = Quaternion.Slerp(startRot, targetRot, lerp);
				mCamera.transform.position = Vector3.Lerp(startPos, targetPos, lerp);
				yield return new WaitForEndOfFrame();
				lerp += Time.deltaTime / 1f;
			}
		} else {
			yield return new WaitForSeconds(1f);
		}

		RaceTheSunHUD.Instance().DoScreenFade(Color.white, 1f, 1f, 1f);
		// Puts the ship back at its recorded spot just before the warp.
		myT.position = shipPos;
		yield return new WaitForSeconds(1f);
		
		GameState.Instance().SpawnManager().WarpPlayerThroughRegion();

		if (mWarpPortalPrefab != null) {
			GameObject warpFX = GameObject.Instantiate(mWarpPortalPrefab, transform.position, Quaternion.identity) as GameObject;
			warpFX.GetComponent<Collider>().enabled = false;
			Destroy(warpFX, 5);
		}
		
		shipPos = transform.position;
		
		lerp = 0;
		GameObject dummy = new GameObject("RegionWarp");
		GameState.Instance().spawnManager.AddRoundCleanupObj(dummy);
		dummy.transform.position = shipPos;
		mCamera.parent = dummy.transform;
		startRot = dummy.transform.rotation;
		startPos = mCamera.localPosition;
		Quaternion dummyTargtRot = dummy.transform.rotation * Quaternion.AngleAxis(30, Vector3.up) * Quaternion.AngleAxis(10, Vector3.right);
		if (!GameState.IsVRMode()) {
			while (lerp < 1) {
				// The ship is pinned to its new spot every frame of the orbit.
				transform.position = shipPos;
				
				float linearDelta = Mathf.SmoothStep(0, 1, lerp);
				dummy.transform.rotation = Quaternion.Slerp(startRot, dummyTargtRot, linearDelta);
				yield return new WaitForEndOfFrame();
				lerp += Time.deltaTime / 1f;
			}
		} else {
			yield return new WaitForSeconds(1f);
		}
		
		yield return new WaitForSeconds(0.5f);

		float cameraTime = 1f;
		if (GameState.IsVRMode()) {
			cameraTime = 0.01f;
		}
		// The slide coroutine captures the camera's world pose immediately, before the local pose
		// is reset below, and then eases from that captured pose to mCameraRoot.
		StartCoroutine(DoCameraSlideToPlayer(cameraTime));
			
		mCamera.transform.localRotation = localRot;
		mCamera.transform.localPosition = localPos;
		mDesiredVelocity.x = CurrentMaxSpeed();
		
		character.detectCollisions = true;
		SetVisible(true);

		inWarpCoroutine = false;
	}

	/// <summary>
	/// Uses a shield to escape a crash. It hides the ship, swings the camera out for 1.5 s, then
	/// lifts the ship above the obstacles. A camera arc follows it to the new spot, and the ship
	/// resumes at full speed with a slight climb.
	/// </summary>
	IEnumerator DoShieldEvent() {
		this.MusicGenerator().PlayOneShotFX(Sound_UseShield, Camera.main.GetComponent<AudioSource>());
		StatsLogic().UpdateStat(Stats(), PlayerStatType.ShieldsUsed, 1);

		inShieldCoroutine = true;
		mDesiredVelocity = Vector3.zero;
		character.detectCollisions = false;

		roundStats.numShieldPowerups--;
		if (roundStats.numShieldPowerups == 0) {
			DisableShieldPowerup(true);
		}
		UpdateHUD_Shields();

		SetVisible(false);
		Destroy(GameObject.Instantiate(mShieldPortalPrefab, transform.position, transform.rotation) as GameObject, 5f);

		Vector3 shipPos = transform.position;
		mCamera.parent = null;

		Quaternion startRot = mCamera.rotation;
		Quaternion targetRot = startRot * Quaternion.Euler(new Vector3(0, 90, 0));

		Transform cameraT = mCamera;
		Vector3 cameraOffset = Vector3.left * 30 + Vector3.up * 37 + Vector3.forward * 50;
		Vector3 startPos = cameraT.position;
		Vector3 targetPos = cameraT.position + cameraOffset;

		float minSpawnAboveHeight = 30f;
		float cameraLerpTimeOne = 1.5f;

		float lerp = 0;
		if (!GameState.IsVRMode()) {
			while (lerp < 1) {
				transform.position = shipPos;
				cameraT.position = Vector3.Lerp(startPos, targetPos, lerp);
				cameraT.LookAt(shipPos);
				yield return new WaitForEndOfFrame();
				lerp += Time.deltaTime / cameraLerpTimeOne;
			}
		} else {
			cameraT.position = cameraT.position + new Vector3(-50, 40, 0);
			cameraT.rotation = transform.rotation;
			yield return new WaitForSeconds(1f);
		}

		yield return new WaitForSeconds(0.25f);
		cameraT.position = targetPos;
		yield return new WaitForEndOfFrame();

		lerp = 0;
		startPos = cameraT.position;

		// find a spot above the buildings that is clear ahead of the ship
		bool foundClearSpot = false;
		Vector3 spawnPos = transform.position;
		int buildingLayers = 1 << GameState.LAYER_BUILDINGS;
		float heightStep = minSpawnAboveHeight;
		Ray clearanceRay = new Ray();
		// Climbs in growing steps until the path ahead is clear, trying heights 30, 90, 180 and so
		// on above the ship.
		while (!foundClearSpot) {
			spawnPos += Vector3.up * heightStep;
			clearanceRay.origin = spawnPos;
			clearanceRay.direction = transform.forward;
			// Blocked if a building lies on the line from 25 behind to 225 ahead. The 30-radius
			// sphere cast forward has no layer mask or distance argument.
			if (Physics.Linecast(spawnPos - transform.forward * 25f, spawnPos + transform.forward * 225f, buildingLayers)
				|| Physics.SphereCast(clearanceRay, 30f)) {
				heightStep += minSpawnAboveHeight;
				targetPos = mCamera.position + Vector3.up * minSpawnAboveHeight;
			} else {
				foundClearSpot = true;
			}
		}

		startRot = cameraT.rotation;
		Vector3 oldShipPos = shipPos;
		shipPos = spawnPos;
		transform.position = shipPos;
		Destroy(GameObject.Instantiate(mShieldPortalPrefab, transform.position, transform.rotation) as GameObject, 5f);

		float camRootLifetime = 2f;
		GameObject camRoot = new GameObject("ShieldEffect");
		camRoot.transform.position = oldShipPos;
		// The temporary camera parent lives 4 s. The camera is unparented at the end of the
		// sequence, about 2 s after it is created.
		Destroy(camRoot, camRootLifetime + 2f);
		cameraT.parent = camRoot.transform;

		startPos = oldShipPos;
		targetPos = shipPos;
		startRot = camRoot.transform.rotation;
		targetRot = startRot * Quaternion.AngleAxis(-90, Vector3.up) * Quaternion.AngleAxis(30, Vector3.right);

		float timeTotal = 1f;
		float time = timeTotal;
		if (!GameState.IsVRMode()) {
			while (time > 0) {
				time -= Time.deltaTime;
				float pctDone = (timeTotal - time) / timeTotal;
				pctDone = Mathf.SmoothStep(0, 1, pctDone);
				camRoot.transform.rotation = Quaternion.Slerp(startRot, targetRot, pctDone);
				camRoot.transform.position = Vector3.Lerp(startPos, targetPos, pctDone);
				yield return new WaitForEndOfFrame();
			}
		} else {
			targetRot = transform.rotation;
			cameraT.position = targetPos + new Vector3(-50, 0, 0);
			cameraT.rotation = targetRot;
		}

		yield return new WaitForSeconds(1f);

		cameraT.parent = null;
		float slideTime = GameState.IsVRMode() ? 0.01f : 0.75f;
		StartCoroutine(DoCameraSlideToPlayer(slideTime));

		character.detectCollisions = true;
		mDesiredVelocity.x = CurrentMaxSpeed();
		// Vertical speed is set to 10% of forward speed, so the ship climbs gently after the
		// rescue.
		mDesiredVelocity.y = mDesiredVelocity.x * 0.1f;
		SetVisible(true);

		inShieldCoroutine = false;
	}

	public bool ReadyToRestart() {
		return bReadyToRestart;
	}

	public bool Dead() {
		return bDead;
	}

	/// <summary>
	/// Stops racing and zeroes velocity. enteringPortal makes InShieldOrPortalEvent true, so Update
	/// and DoPhysics stop.
	/// </summary>
	public void NotifyEnteringPortal() {
		StatsLogic().UpdateStat(Stats(), PlayerStatType.UserPortalsUsed, 1);
		mDesiredVelocity = Vector3.zero;
		SetVisible(false);
		bRacing = false;
		enteringPortal = true;
	}

	/// <summary>
	/// A dead ship can grab nothing. Jumps and shields are capped at 1, 2 or 3 by the master
	/// abilities. Every other type is always allowed.
	/// </summary>
	public bool CanGrabPowerup(Powerup.PowerupType type) {
		if (Dead()) {
			return false;
		}

		switch (type) {
		case Powerup.PowerupType.PT_Boost:
			return true;
		case Powerup.PowerupType.PT_Coin:
			return true;
		case Powerup.PowerupType.PT_Jump: {
			int maxJumps = 1;
			if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_JumpMaster)) {
				maxJumps = 2;
			}
			if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_JumpMaster2)) {
				maxJumps = 3;
			}
			return NumJumpPowerups < maxJumps;
		}
		case Powerup.PowerupType.PT_Shield: {
			int maxShields = 1;
			if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_ShieldMaster)) {
				maxShields = 2;
			}
			if (StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_ShieldMaster2)) {
				maxShields = 3;
			}
			return NumShieldPowerups < maxShields;
		}
		default:
			return true;
		}
	}

	/// <summary>
	/// Each type branch runs independently and the sounds play at the end. Passing a null sound
	/// skips only the touch sound, so the debug keys reuse this path.
	/// </summary>
	public void NotifyTouchedPowerup(Powerup.PowerupType type, AudioClip touchSound) {
		float touchPitch = 1f;

		if (type == Powerup.PowerupType.PT_Boost) {
			// A boost resets the full boost timer and raises the speed target. DoPhysics then
			// eases maxSpeed upward and stops using the meter level until the boost ends.
			mPowerupBoostTimeLeft = mPowerupBoostTime;
			if (!GameState.IsVRMode()) {
				LerpCameraFov(mCameraDefaultFOV + 10f, 0.4f);
			}
			GameEventStateManager.Instance().ExecuteEvent("CameraShakes.SpeedBoost", scriptComponent, -1, true);
			maxSpeedTarget = playerDef.maxSpeed * mPowerupBoostMaxSpeedScale;
			if (StatsLogic().GetStat(Stats(), PlayerStatType.SpeedBoosts_Collected, true) < 5)
			{
				SetPlayerMessage("Daylight Extended!", 2f, 0, true);
			}
			
			GameState.Instance().sunPivot.GotSpeedBoost();
			mMusicGenerator.PlayerStartedSpeedPowerup();

			StatsLogic().UpdateStat(Stats(), PlayerStatType.SpeedBoosts_Collected, 1);
			StatsLogic().UpdateStat(Stats(), PlayerStatType.SpeedBoostsCollected_Region, 1);
			roundStats.currentRegionSpeedBoostsCollected++;
			if (IsInAir()) {
				StatsLogic().UpdateStat(Stats(), PlayerStatType.SpeedBoostsCollected_InAir, 1);
			}

			LightOverride sbOverride = new LightOverride();
			
			sbOverride.mBlendInTime = 0.5f; //applies to illumination and hues.
			sbOverride.mBlendOutTime = 1f; //This is the bulk of the transition at the end
			
			sbOverride.mDuration = 5f;
			sbOverride.mBlendWeight = 0.03f;
			sbOverride.mOverrideSkyColor = true;
			sbOverride.mSkyColor = new ColorSerialized(0, 0, 255, 255);
			GameState.Instance().sunPivot.AddColorOverride(sbOverride);

			AlienFXInterface.NotifyGameEvent( AlienFXInterface.GameEventType.Boost );
		}

		if (type == Powerup.PowerupType.PT_Jump) {
			if (mJumpPowerupMesh) {
				mJumpPowerupMesh.enabled = true;
			}
	        NumJumpPowerups += 1;
			// When the HUD shows a jump button, the current message is cleared. Otherwise the jump
			// hint is tried.
			if (hudObj && hudObj.ShowJumpButton()) {
				SetPlayerMessage(null);
			}
			if (hudObj && hudObj.ShowJumpButton() == false) {
				HintManager.TryHint(HintType.Jump);
			}
			UpdateHUD_Jumps();
			
			AlienFXInterface.NotifyGameEvent( AlienFXInterface.GameEventType.JumpPowerup );
		}

		if (type == Powerup.PowerupType.PT_Coin) {
			// Pitch rises 1/12 per tri in the combo. A combo count of 3 plays at 1.25.
			float maxBoostScale = 1f/12f;
			float boostScale = roundStats.triComboCount * maxBoostScale;
			touchPitch = 1 + boostScale;

			// 100 base points, scaled by the multiplier inside GiveExtraPoints.
			int pointsForPickTri = 100;
			GiveExtraPoints(pointsForPickTri);

			StatsLogic().UpdateStat(Stats(), PlayerStatType.CoinsCollected, 1);
			roundStats.trisCollected += 1;
			StatsLogic().UpdateStat(Stats(), PlayerStatType.CoinsCollected_Region, 1);
			roundStats.trisCollectedThisRegion += 1;
			if (IsInAir()) {
				roundStats.trisCollectedInAir += 1;
				StatsLogic().UpdateStat(Stats(), PlayerStatType.CoinsCollected_InAir, 1);
			}
			
			// The combo grows only with the multiplier feature. Reaching the maximum raises the
			// multiplier and resets the count.
			int comboMax = TRI_COMBO_COUNT_MAX;
			if (StatsLogic().IsItemUnlocked(Stats(), ItemID.Feature_Multiplier)) {
				roundStats.triComboCount += 1;
				hudObj.AddTriComboPip();
				if (roundStats.triComboCount == comboMax) {
					LevelUpMultiplier();
				}
			}

			AlienFXInterface.NotifyGameEvent( AlienFXInterface.GameEventType.TriPowerup );
		}

		if (type == Powerup.PowerupType.PT_Pain) {
			// A pain object quarters the velocity and cuts the multiplier with a HUD flash.
			mDesiredVelocity *= 0.25f;
			GameState.Instance().sunPivot.HitPainPowerup();
			StartCoroutine(DoPainEffect());
			GameEventStateManager.Instance().ExecuteEvent("HitPainObject", scriptComponent, -1, true);
			StatsLogic().UpdateStat(Stats(), PlayerStatType.Collisions, 1);
			ResetMultiplier(true);
		}

		if (type == Powerup.PowerupType.PT_Shield) {
			NumShieldPowerups++;
			if (mShieldPowerupMesh) {
				mShieldPowerupMesh.enabled = true;
			}
			UpdateHUD_Shields();

			AlienFXInterface.NotifyGameEvent( AlienFXInterface.GameEventType.ShieldPowerup );
		}

		if (type == Powerup.PowerupType.PT_RegionWarp) {
			if (Debug.isDebugBuild) {
				Debug.Log("Doing region warp");
			}
			Powerup_RandomSpawner.lastTimeUsedRegionWarp = Time.time;
			StartCoroutine(DoRegionWarp());
		}

		// the three daily collectible types follow each other in the powerup type list
		int typeIndex = (int)type;
		// Powerup types PT_DailyCollectible1, 2 and 3 map to collectible slots 0, 1 and 2.
		if (typeIndex >= (int)Powerup.PowerupType.PT_DailyCollectible1 && typeIndex <= (int)Powerup.PowerupType.PT_DailyCollectible3) {
			// The type's offset from the first collectible type gives the slot index in
			// foundCollectibles.
			GameState.Instance().spawnManager.NotifyCollectibleGrabbed();
			int collectibleIndex = typeIndex - (int)Powerup.PowerupType.PT_DailyCollectible1;
			roundStats.foundCollectibles[collectibleIndex] = true;
			SetPlayerMessage("Daily Collectible Found!", 5f, 10, true);
		}

		if (touchSound) {
			// Unmodified pitch plays through the camera's source. A raised pitch plays through the
			// dedicated tri source.
			if (touchPitch == 1f) {
				this.MusicGenerator().PlayOneShotFX(touchSound, Camera.main.GetComponent<AudioSource>());
			} else {
				mCoinAudioSource.pitch = touchPitch;
				this.MusicGenerator().PlayOneShotFX(touchSound, mCoinAudioSource);
			}
		}

		mPowerupGrabSoundIdx = 1 - mPowerupGrabSoundIdx;
		AudioClip grabSound = mPowerupGrabSoundIdx == 0 ? mPowerupGrabSound1 : mPowerupGrabSound2;
		if (grabSound) {
			this.MusicGenerator().PlayOneShotFX(grabSound, Camera.main.GetComponent<AudioSource>());
		}
	}

	/// <summary>
	/// Returns whichever is larger: collectibles found this round or the saved count for today.
	/// </summary>
	public int GetCollectibleCountForToday()
	{
		int foundCollectibles = 0;
		for (int i = 0; i < roundStats.foundCollectibles.Length; i++) {
			if (roundStats.foundCollectibles[i])
			{
				foundCollectibles++;
			}
		}
		
		return Mathf.Max(foundCollectibles, DailyCollectibles.GetCollectibleCountForToday());
	}

	public void TriggerMagnetEffect()
	{
		GameObject magnetVFXObj = GameObject.Instantiate(mMagnetFXPrefab, mShipPivot.transform.position, transform.rotation) as GameObject;
		magnetVFXObj.transform.parent = transform;
		Destroy(magnetVFXObj, 0.75f);

	}

	public bool IsInAir() {
		return isInAir;
	}
	
	void ResetMultiplier( bool flashHud = true) {
		
		// Drops the multiplier by 5, but never below the starting multiplier. For example, 8 with
		// a start of 2 becomes 3, and 4 becomes 2.
		roundStats.multiplier = Mathf.Max(roundStats.multiplier - 5, GetStartMultiplier());

		if (StatsLogic().IsItemUnlocked(Stats(), ItemID.Feature_Multiplier)) 
		{
			roundStats.triComboCount = 0;
			hudObj.ResetTriComboCount();

			if (flashHud) {
				SetPlayerMessage("MULTIPLIER REDUCED!", 3f, 5, true);
				NGUIManager.ActivateCodeEvent("Multiplier_Downgrade");
			}
			
			UpdateMultiplierHud();
		}
	}
	
	void UpdateMultiplierHud() {
		hudObj.multiplierLabel.text = roundStats.multiplier.ToString("n0");
	}
	
	/// <summary>
	/// Resets the combo and raises the multiplier. The stat fires only when this round's maximum is
	/// beaten.
	/// </summary>
	void LevelUpMultiplier() {
		roundStats.triComboCount = 0;
		roundStats.multiplier += 1;	
		
		if (roundStats.multiplier > roundStats.currentRoundMaxMultiplier) {
			roundStats.currentRoundMaxMultiplier = roundStats.multiplier;
			StatsLogic().UpdateStat(Stats(), PlayerStatType.MultiplierReached, 1);
		}
		
		UpdateMultiplierHud();
		
		NGUIManager.ActivateCodeEvent("Multiplier_Levelup");
		
		this.MusicGenerator().PlayOneShotFX(mTriLevelupSound, Camera.main.GetComponent<AudioSource>());
	}
	
	/// <summary>
	/// Narrows the field of view by 5 degrees over 0.1 s, then eases back over 0.5 s. Each call
	/// cancels any FOV lerp still running.
	/// </summary>
	IEnumerator DoPainEffect() {

		if (GameState.IsVRMode()) {
			yield break;
		}
		
		float currentFOV = mCamera.GetComponent<Camera>().fieldOfView;
		
		LerpCameraFov(currentFOV - 5f, 0.1f);
		
		yield return new WaitForSeconds(0.5f);
		LerpCameraFov(currentFOV, 0.5f);
	}
	
	void GiveExtraPoints(int points) {
		float boostFactor = roundStats.multiplier;
		
		// Example: 100 points with multiplier 3 and score multiplier 1.5 add 300 to extraPoints,
		// show 450 on the HUD and add 450 to the score. AddPoints receives the raw 100 because it
		// applies both multipliers itself.
		int truePoints = (int)(points * boostFactor);
		roundStats.extraPoints += truePoints;
		AddPoints(points);
		hudObj.AddPoints((int)(truePoints * StatsLogic().GetScoreMultiplier(Stats())));
	}
	
	/// <summary>
	/// Fractional points build up in pointRemainder. Once it exceeds 1, the whole part goes to the
	/// score and stats and the fraction stays. For example, 0.4 + 0.9 = 1.3 adds 1 and keeps 0.3.
	/// </summary>
	void AddPoints(float points) {
		float ourPointBoost = points * StatsLogic().GetScoreMultiplier(Stats()) * roundStats.multiplier;
		roundStats.pointRemainder += ourPointBoost;
		
		if (roundStats.pointRemainder > 1) {
			int integerPoints = (int)roundStats.pointRemainder;
			roundStats.pointRemainder = roundStats.pointRemainder % integerPoints;
			roundStats.score += integerPoints;
			StatsLogic().UpdateStat(Stats(), PlayerStatType.Score, integerPoints);
			
			roundStats.currentRegionScore += integerPoints;
			StatsLogic().UpdateStat(Stats(), PlayerStatType.Score_Region, integerPoints);
			
			if (!StatsLogic().PlayerHasAttachments(Stats())) {
				StatsLogic().UpdateStat(Stats(), PlayerStatType.Score_NoAttachments, integerPoints);
			}
		}
	}
	
	/// <summary>
	/// Resets the speed target to base. DoPhysics replaces it with the meter-scaled target on the
	/// next frame. The field of view eases back over 1.75 s unless dead or in VR.
	/// </summary>
	void EndBooster()
	{
		maxSpeedTarget = playerDef.maxSpeed;
		if (!bDead && !GameState.IsVRMode()) {
			LerpCameraFov(mCameraDefaultFOV, 1.75f);
		}
		if (mMusicGenerator) {
			mMusicGenerator.PlayerEndingSpeedPowerup();
		}
	}
	
	/// <summary>
	/// With visualsOnly the stored count is kept and only the mesh is hidden.
	/// </summary>
	void DisableJumpPowerup(bool visualsOnly) {
		if (!visualsOnly) {
			NumJumpPowerups = 0;
		}
		mJumpPowerupMesh.enabled = false;
	}
	
	void DisableShieldPowerup(bool visualsOnly) {
		if (!visualsOnly) {
			NumShieldPowerups = 0;
		}
		mShieldPowerupMesh.enabled = false;
	}

    /// <summary>
    /// Ignored during shield or warp sequences and with no jumps in stock. The impulse replaces
    /// vertical velocity rather than adding to it, so a second jump in the air restarts the climb.
    /// </summary>
    public void DoJump()
    {
        if (inWarpCoroutine || inShieldCoroutine)
        {
            return;
        }
        
        if (NumJumpPowerups <= 0) {
            return;
        }
        
        if (IsInAir()) {
            StatsLogic().UpdateStat(Stats(), PlayerStatType.DoubleJumps, 1);
        }
		mDesiredVelocity.y = mPowerupJumpImpulse;
		NumJumpPowerups--;
		if (NumJumpPowerups == 0)
			DisableJumpPowerup(true);

		if (Sound_Jumped) {
			this.MusicGenerator().PlayOneShotFX(Sound_Jumped, Camera.main.GetComponent<AudioSource>());
		}

		mMusicGenerator.PlayerJumped();
		
		StatsLogic().UpdateStat(Stats(), PlayerStatType.JumpPowerupsUsed, 1);
		GameEventStateManager.Instance().ExecuteEvent("DoJump", scriptComponent, -1, true);
		
		UpdateHUD_Jumps();
		
	}
	
	/// <summary>
	/// The coroutine is started and stopped by name so a new FOV change always cancels the previous
	/// one.
	/// </summary>
	void LerpCameraFov(float endVal, float lerpTime) {
		
		StopCoroutine("LerpCameraFOVInternal");
		
		LerpParms parms = new LerpParms();
		parms.endVal = endVal;
		parms.lerpTime = lerpTime;
		
		StartCoroutine("LerpCameraFOVInternal", parms);
	}
	
	public class LerpParms {
		public float endVal;
		public float lerpTime;
	}
	
	/// <summary>
	/// Eases Camera.main from its current field of view. A zero lerpTime skips the loop and leaves
	/// the view unchanged.
	/// </summary>
	IEnumerator LerpCameraFOVInternal(LerpParms parms) {
		float startVal = Camera.main.fieldOfView;
		float timeLeft = parms.lerpTime;

		while (timeLeft > 0) {
			timeLeft = Mathf.Max(timeLeft - Time.deltaTime, 0);
			float fractionComplete = (parms.lerpTime - timeLeft) / parms.lerpTime;
			
			float newVal = Mathf.Lerp(startVal, parms.endVal, fractionComplete);
			Camera.main.fieldOfView = newVal;		

			yield return new WaitForEndOfFrame();
		}
	}
	
	/// <summary>
	/// After 1.5 s, shows the death screen and allows a restart.
	/// </summary>
	IEnumerator DoGameOverCameraSequence() {
		yield return new WaitForSeconds(1.5f);
		NGUIManager.ActivateCodeEvent("DeathScreen_Activate");
		bReadyToRestart = true;
	}

	/// <summary>
	/// The camera waits at its start pose until the ship is 10 units ahead of it in x. The camera
	/// then slides onto the ship while the ship levels out from a 45-degree bank.
	/// </summary>
	IEnumerator DoIntroSequence() {
		bDoingIntro = true;

		Transform cameraT = mCamera;
		
		while(transform.position.x - mCamera.position.x < 10.0f)
		{
			yield return null;
		}
		
		GameEventStateManager.Instance().ExecuteEvent("CameraShakes.Small", scriptComponent, -1, true);

		float transitionTime = 1f;
		if (GameState.Instance().worldDef.skipIntro || GameState.IsVRMode()) {
			transitionTime = 0.01f;
		}

		StartCoroutine(DoCameraSlideToPlayer(transitionTime));

		float timeLeft = transitionTime;
		while (timeLeft > 0) {
			yield return null;
			timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);

			float timePct = (transitionTime - timeLeft) / transitionTime;
			// Banking eases out as 1 - t². At t = 0.5 the roll is -45 × 0.75 = -33.75 degrees.
			float banking = 1 - (timePct * timePct);

		    mShipPivot.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -45 * banking));
		}
		
		// Reapplies first person after the slide, because the slide targets the default camera
		// root pose.
		cameraT.parent = mCameraRoot;
		
		if (GameState.Instance().currentCameraMode == CameraMode.FirstPerson) {
			SetCameraMode(CameraMode.FirstPerson);
		}
		
		bDoingIntro = false;
		// Movement during the intro is excluded from distance by resetting prevXPos here.
		roundStats.prevXPos = transform.position.x;
	}

	/// <summary>
	/// Eases the camera's world pose from where it is now to mCameraRoot with SmoothStep, then
	/// parents it there. A time of 0.01 finishes in about one frame.
	/// </summary>
	IEnumerator DoCameraSlideToPlayer(float transitionTime) {
		Transform cameraT = mCamera;
		
		Vector3 startPos = cameraT.position;
		Quaternion startRot = cameraT.rotation;
		
		float timeLeft = transitionTime;
		while (timeLeft > 0) {
			yield return null;
			timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);

			float timePct = (transitionTime - timeLeft) / transitionTime;

			float linearDelta = Mathf.SmoothStep(0, 1, timePct);
			mCamera.rotation = Quaternion.Slerp(startRot, mCameraRoot.transform.rotation, linearDelta);
			mCamera.position = Vector3.Lerp(startPos, mCameraRoot.transform.position, linearDelta);
		}
		
		mCamera.parent = mCameraRoot;
	}

	/// <summary>
	/// Ground blur alpha is the square of speed over boosted max speed, so half speed gives 0.25.
	/// The texture scrolls 0.02 per unit of speed per second. The blur follows the ship at height
	/// 0.1 only when moving faster than 1.
	/// </summary>
	private void UpdateGroundBlur() {
		if (mGroundBlurObj) {	
			Vector3 desiredVelFlat = mDesiredVelocity;
			desiredVelFlat.y = 0;
			
			float speed = desiredVelFlat.magnitude;
			
			float normalized = Mathf.Clamp(speed / CurrentMaxSpeed_Boosted(), 0f, 1f);
			normalized *= normalized;
			
			Material material = groundBlurMat;
			Color color = material.GetColor("_TintColor");
			color = new Color(color.r, color.g, color.b, normalized);
			material.SetColor("_TintColor", color);

			Vector2 offset = material.GetTextureOffset("_MainTex");
			const float k = 0.02f;
			offset.y -= k * speed * Time.deltaTime;
			
			material.SetTextureOffset("_MainTex", offset);
			
			if (speed > 1f) {
				mGroundBlurObj.transform.rotation = Quaternion.LookRotation(desiredVelFlat);
				Vector3 groundPos = transform.position;
				groundPos.y = 0.1f;
				mGroundBlurObj.transform.position = groundPos;
			}
		}
		
		if (airBlurObj) {
			bool inAir = IsInAir();
			airBlurObj.SetActive(inAir);
			
			Quaternion velRot = Quaternion.LookRotation(mDesiredVelocity.normalized);
			airBlurObj.transform.rotation = velRot;
		}
	}

	/// <summary>
	/// One second to drain the full meter, plus 2 s for each battery ability that is both unlocked
	/// and active, up to 5 s.
	/// </summary>
	private float ShadowPowerDepleteTime() {
		float powerDepleteTime = 1f;

		if (StatsLogic().IsItemUnlocked(Stats(), ItemID.Ability_Battery) &&
			StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_Battery)) {
			powerDepleteTime += 2f;
		}
		if (StatsLogic().IsItemUnlocked(Stats(), ItemID.Ability_Battery2) &&
			StatsLogic().IsAbilityActive(Stats(), ItemID.Ability_Battery2)) {
			powerDepleteTime += 2f;
		}

		return powerDepleteTime;
	}

    /// <summary>
    /// mReducedPowerTime accumulates while the light level is below 0.99 and resets to 0 at full
    /// light.
    /// </summary>
    float mReducedPowerTime;
    float mTimeInShadow;
	
    /// <summary>
    /// Displayed power from 0 to 1. It trails mCurrentLightLevel, jumping up immediately and
    /// draining at 1 / ShadowPowerDepleteTime per second.
    /// </summary>
    float mCurrentPowerLevelScale = 1f;
    float mCurrentLightLevel = 1f;

    public float CurrentLightLevel {
        get
        {
            return mCurrentLightLevel;
        }
        set
        {
            mCurrentLightLevel = value;
        }
    }
    
	/// <summary>
	/// Sets glow and meter colours, forces full light during a boost, and moves the displayed power
	/// toward the light level. The power picks the meter level, texture offset and depleted state.
	/// </summary>
	private void UpdatePowerMeter(float deltaTime) {
		Color meterColor = Color.white;
		
		Color glowColor = mTrails[0].mNormalGlowColor;
		
		if(mPowerupBoostTimeLeft > 0)
		{
			glowColor = mTrails[0].mBoostedGlowColor;
		}
		
		// The depleted state is sampled before and after the update, so the message and blinking
		// start only on the transition.
		bool wasDepleted = SolarEnergyDepleted();		

        if(mPowerupBoostTimeLeft > 0)
		{
			mCurrentLightLevel = 1;
		}
		
		
		if (mCurrentLightLevel != mCurrentPowerLevelScale) {
			
			if (mCurrentLightLevel < 0.99f) {
				mReducedPowerTime += deltaTime;
			} else {
				mReducedPowerTime = 0;
			}
			
			
			if (GameState.Instance().sunPivot.SunIsSet() && !sunWentDownThisRound) {
				sunWentDownThisRound = true;
				StatsLogic().UpdateStat(Stats(), PlayerStatType.SunsetsReached, 1);
			}
			
			int newMeterLevel = mPowerMeterLevels.Length -1;
			
			if (mCurrentLightLevel < 1 || mCurrentLightLevel > mCurrentPowerLevelScale) {

				float depleteSpeed = 1f / ShadowPowerDepleteTime();
				
				if (mCurrentLightLevel > mCurrentPowerLevelScale) {
					mCurrentPowerLevelScale = mCurrentLightLevel;
				}
				
				if (deltaTime == 0) {
					mCurrentPowerLevelScale = mCurrentLightLevel;
				} else {
					mCurrentPowerLevelScale = LinearLerp(mCurrentPowerLevelScale, mCurrentLightLevel, depleteSpeed * deltaTime);					
				}
				
				// Example: 5 meter levels at power 0.6 give level (int)(0.6 × 4) = 2.
				newMeterLevel = (int)(mCurrentPowerLevelScale * (mPowerMeterLevels.Length-1));
			}
			
			// The meter texture offset runs from 0.1 when empty to 0.5 when full.
			float meterPct = Mathf.Lerp(0.1f, 0.5f, mCurrentPowerLevelScale);
			mMeterMesh.material.SetTextureOffset("_MainTex", new Vector3(meterPct, 0, 0));
			
		    mCurrentPowerMeterLevel = newMeterLevel;
		}
		
		
		if (SolarEnergyDepleted()) {
			glowColor = Color.black;
			meterColor = meterBlinkColor;
			
			// The depleted message and blinking start only when mMeterSound is assigned.
			if (!wasDepleted && mMeterSound) {
				SetPlayerMessage("[Solar Energy Depleted!]", -1, 10, true);
				StartCoroutine("BlinkMeter");
			}
			
		} else if (wasDepleted) {
			SetPlayerMessage(null);
			StopCoroutine("BlinkMeter");
		}
		
		mMeterMesh.gameObject.GetComponent<Renderer>().material.color = meterColor;
		
		if (shipGlowMaterial) {
			shipGlowMaterial.SetColor("_TintColor", glowColor);
		}

		foreach (TrailData trail in mTrails)
		{
			trail.UpdateTrailColor(mPowerupBoostTimeLeft > 0);
		}
	}
	
	/// <summary>
	/// Toggles meterBlinkColor every half second. UpdatePowerMeter applies it to the meter while
	/// energy is depleted.
	/// </summary>
	IEnumerator BlinkMeter() {
		while (true) {
			this.MusicGenerator().PlayOneShotFX(mMeterSound, Camera.main.GetComponent<AudioSource>());
			meterBlinkColor = Color.red;
			yield return new WaitForSeconds(0.5f);
			meterBlinkColor = Color.clear;
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Power at or below 1% counts as depleted.
	/// </summary>
	public bool SolarEnergyDepleted() {
		return mCurrentPowerLevelScale <= 0.01f;
	}
	
	void EnableBoosterJets(bool enabled) {
		foreach (MeshRenderer meshRender in mBoosterJets)
		{
			meshRender.enabled = enabled;
		}
	}

	void OnDestroy() {
		CleanupPlayerObjects();
    }

	/// <summary>
	/// Only when the object itself is deactivated are the ground blur and death effect objects
	/// destroyed.
	/// </summary>
	void OnDisable() {
		if (!gameObject.activeSelf) {
			if (mGroundBlurObj) {
				GameObject.Destroy(mGroundBlurObj);
			}
			if (spawnedDeathFX) {
				GameObject.Destroy(spawnedDeathFX);
			}
		}
	}
	
	/// <summary>
	/// Only switches between Default and FirstPerson. Any other mode is left as it is.
	/// </summary>
	public void ToggleCameraMode() {
		CameraMode mode = GameState.Instance().currentCameraMode;
		
		if (mode == CameraMode.Default) {
			SetCameraMode(CameraMode.FirstPerson);
		} else if (mode == CameraMode.FirstPerson) {
			SetCameraMode(CameraMode.Default);
		} 
	}
	
	/// <summary>
	/// First person hides the ship and puts the camera 2 up and 4 forward. The chosen mode is
	/// stored in GameState, where the intro reads it.
	/// </summary>
	private void SetCameraMode(CameraMode mode) {
		Vector3 localPosition = Vector3.zero;
		Quaternion localRotation = Quaternion.identity;
		switch (mode) {
		case CameraMode.Default:
			localPosition = playerDef.cameraOffset.ToVector();
			localRotation = GetCameraRotation(playerDef);
			mShipPivot.gameObject.SetActive(true);
			break;
		case CameraMode.FirstPerson:
			localPosition = new Vector3(0, 2, 4);
			localRotation = Quaternion.identity;
			mShipPivot.gameObject.SetActive(false);
			break;
		}
		InitializeCameraRoot(localPosition, localRotation);

		GameState.Instance().currentCameraMode = mode;
	}
}
