/*
 * Drives the sun and sky for a round. It turns a pivot about its z axis over time, checks whether
 * the player is shaded from the sun, and recolors the skybox, fog, horizon, sunset sheet, sunlight
 * and ambient light from that angle. Init must run once, SetPlayer supplies the player, and
 * outside edit mode the world definition comes only from ResetRound, which must run before a round
 * is updated. Game events call AddRotation to ease the sun forward or back. A priority-ordered
 * list of timed overrides is blended over the angle-driven colors and intensity by the GetCurrent
 * methods on each update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SunPivot : MonoBehaviour
{
	/// <summary>
	/// Fog density range; ResetRound maps the world's fog percent into it, so 0.5 gives 0.0055.
	/// </summary>
	public static float FOG_MIN_DENSITY = 0.001f;

	public static float FOG_MAX_DENSITY = 0.01f;

	public GameObject mSun;

	public Light mSunLight;

	public float rotRate = 5f;

	public float mBeginRotation = 60f;

	public float mLineRendererStretchScale = 1f;

	/// <summary>
	/// Set to 0 once the sun has set, 0.01 in shadow and 1 in sunlight, and copied to the player on
	/// each update.
	/// </summary>
	public float mLightLevel = 1f;

	public MeshRenderer mHorizonObj;

	public Vector3 mHorizonRootObjOffset;

	public MeshRenderer mSunsetSheetObj;

	private Player mPlayer;

	/// <summary>
	/// Extra degrees per second added to the sun's turn; while it is nonzero it also blocks the
	/// depleted-energy speedup.
	/// </summary>
	private float extraRotRate;

	public float SunsetScaleFactor = 2f;

	public SkyColorMoment[] mSkyColors;

	/// <summary>
	/// Kept in ascending priority order by AddColorOverride; the GetCurrent methods blend in list
	/// order, so later entries win.
	/// </summary>
	public List<LightOverrideInstance> mLightAndColorOverrides = new List<LightOverrideInstance>();

	public Color defaultScreenFadeColor = new Color(1f, 1f, 1f, 0f);

	private bool inShadow;

	/// <summary>
	/// Seconds left and total seconds for the eased turn set by AddRotation; zero means no turn is
	/// in progress.
	/// </summary>
	private float lerpTimeLeft;

	private float lerpTimeTotal;

	private float lerpStartAngles;

	/// <summary>
	/// The angle the eased turn heads for; it follows the current angle while idle, so AddRotation
	/// offsets from where the sun is.
	/// </summary>
	private float targetAngles;

	private float startScale;

	public AudioClip sunDropAudio;

	public AudioClip sunRiseAudio;

	public float lastUpdateTime;

	private LineRenderer mBlurTrailRenderer;

	private Color defaultSunlightColor;

	private float rotRateSmoothed;

	private WorldDefinition worldDef;

	private Material defaultSkyboxMat;

	private GameObject horizonRoot;

	/// <summary>
	/// Set by ResetRound so that its direct Update call skips the pause and odd-frame checks.
	/// </summary>
	private bool forceRefresh;

	public void Init()
	{
		// Works on a copy of the scene's skybox, so _Tint writes go to the copy and not to the
		// material it was made from.
		defaultSkyboxMat = Object.Instantiate(RenderSettings.skybox);
		RenderSettings.skybox = defaultSkyboxMat;
		mSunLight = GameObject.FindGameObjectWithTag("sunlight").GetComponent<Light>();
		if (mSunLight == null)
		{
			Debug.LogError("sunlight object doesn't have an actual light on it!");
		}
		defaultSunlightColor = mSunLight.color;
		mSunLight.color = defaultSunlightColor;
		GameObject sceneObj = GameObject.Find("Horizon");
		if (sceneObj)
		{
			mHorizonObj = sceneObj.GetComponent<MeshRenderer>();
		}
		sceneObj = GameObject.Find("SunsetGlow");
		if (sceneObj)
		{
			mSunsetSheetObj = sceneObj.GetComponent<MeshRenderer>();
		}
		mBlurTrailRenderer = mSun.GetComponent<LineRenderer>();
		horizonRoot = GameObject.Find("HorizonObjRoot");
		// Requires a scene object named HorizonObjRoot; unlike Horizon and SunsetGlow it is not
		// optional here.
		mHorizonRootObjOffset = horizonRoot.transform.position - transform.position;
		startScale = mSun.transform.localScale.x;
	}

	public void SetPlayer(Player p)
	{
		mPlayer = p;
	}

	public bool InRound()
	{
		return GameState.Instance().mCurrentState == CurrentGameState.GS_Playing;
	}

	public bool SunIsSet()
	{
		// The sun counts as set once the pivot's z angle reaches the game's maximum sun angle.
		return transform.eulerAngles.z >= GameState.Instance().mMaxSunAngle;
	}

	private void Update()
	{
		if (Time.timeScale <= 0f && !forceRefresh)
		{
			return;
		}
		// Runs on even frames only (or once when ResetRound forces it); deltaTime is measured from
		// the last run, so it spans both frames.
		if (Time.frameCount % 2 != 0 && !forceRefresh)
		{
			return;
		}
		forceRefresh = false;
		float deltaTime = Time.time - lastUpdateTime;
		lastUpdateTime = Time.time;
		if (GameState.Instance().sunPivot != this)
		{
			Debug.LogError("Uh oh, looks like there's an extra sunPivot!");
		}
		else
		{
			// Override timers keep running even during shield or portal events, which return right
			// after this call.
			UpdateColorOverrides(deltaTime);
			if (mPlayer && mPlayer.InShieldOrPortalEvent)
			{
				return;
			}
			bool inEditMode = GameState.Instance().mCurrentState == CurrentGameState.GS_EditMode;
			if (GameState.Instance().mCurrentState != CurrentGameState.GS_Playing && !inEditMode)
			{
				return;
			}
			if (inEditMode)
			{
				worldDef = GameState.Instance().editor.worldDef;
				if (worldDef == null)
				{
					return;
				}
				float sunSliderPct = GameState.Instance().editor.sunSliderPct;
				// In edit mode the slider drives the angle directly: 0 gives the world's begin
				// rotation and 1 gives 95 degrees.
				float sliderAngle = Mathf.Lerp(worldDef.sunBeginRotation, 95f, sunSliderPct);
				transform.rotation = Quaternion.Euler(0f, 180f + worldDef.sunRotationAroundUp, sliderAngle);
			}
			float depletedRotRate = 0f;
			Color ambientColor = worldDef.ambientLightColorDefault.ToColor();
			if (mPlayer)
			{
				transform.position = mPlayer.transform.position;
				// Only clouds and buildings can cast shadow on the player.
				int layerMask = (1 << GameState.LAYER_CLOUDS) | (1 << GameState.LAYER_BUILDINGS);
				RaycastHit hitInfo;
				Vector3 toSun = mSun.transform.position - Camera.main.transform.position;
				float maxDistance = toSun.magnitude;
				mPlayer.mRayToSun = new Ray(GameState.Instance().primaryCamera.transform.position, toSun.normalized);
				// Shadow test: a ray from the primary camera toward the sun, as long as the main
				// camera's distance to it. Edit mode always counts as shadow, and worlds that
				// ignore shadows skip the ray.
				if ((!GameState.Instance().worldDef.ignoreShadows && Physics.Raycast(GameState.Instance().primaryCamera.transform.position, toSun.normalized, out hitInfo, maxDistance, layerMask)) || GameState.Instance().mCurrentState == CurrentGameState.GS_EditMode)
				{
					ambientColor *= 0.5f;
					mSunLight.intensity = worldDef.sunLightDefaultIntensity * 0.5f;
					inShadow = true;
					mLightLevel = (SunIsSet() ? 0f : 0.01f);
					mPlayer.CurrentLightLevel = mLightLevel;
					// When the player is out of energy in shadow, the sun speeds up by 0.75
					// degrees per second unless an extra rotation is already running.
					if (mPlayer.SolarEnergyDepleted() && extraRotRate == 0f)
					{
						depletedRotRate = 0.75f;
					}
				}
				else
				{
					mSunLight.intensity = worldDef.sunLightDefaultIntensity;
					inShadow = false;
					mLightLevel = (SunIsSet() ? 0f : 1f);
					mPlayer.CurrentLightLevel = mLightLevel;
					depletedRotRate = 0f;
				}
			}
			// Overrides are blended onto the base or halved ambient color before it is applied.
			ambientColor = GetCurrentAmbientColor(ambientColor);
			RenderSettings.ambientSkyColor = ambientColor;
			UpdateSunColor();
			if (InRound())
			{
				float angleBefore = transform.rotation.eulerAngles.z;
				// AddRotation eases the angle from its start to the target; the square root
				// front-loads the ease, so halfway through the time about 71 percent of the turn
				// is done.
				if (lerpTimeLeft > 0f)
				{
					lerpTimeLeft = Mathf.Max(lerpTimeLeft - deltaTime, 0f);
					float lerpPct = (lerpTimeTotal - lerpTimeLeft) / lerpTimeTotal;
					lerpPct = Mathf.Sqrt(lerpPct);
					float lerpedAngle = Mathf.Lerp(lerpStartAngles, targetAngles, lerpPct);
					transform.rotation = Quaternion.Euler(0f, 180f + worldDef.sunRotationAroundUp, lerpedAngle);
				}
				else
				{
					targetAngles = transform.eulerAngles.z;
				}
				// The steady turn is added on top on each update: the world rate plus any
				// depletion rate or extra rate.
				float rotationRate = worldDef.sunRotationRate + depletedRotRate;
				rotationRate += extraRotRate;
				transform.Rotate(0f, 0f, rotationRate * deltaTime);
				// Sun size grows with the square of the round's rotation percent: with a factor of
				// 2 and 50 percent, t is 0.25 and sunScale is 1.25.
				float t = Mathf.Clamp(GameState.Instance().GetRotationPct(), 0f, 1f);
				t *= t;
				float sunScale = Mathf.Lerp(startScale, startScale * SunsetScaleFactor, t) / startScale;
				mSun.transform.localScale = Vector3.one * startScale * sunScale;
				if (deltaTime > 0f)
				{
					// Degrees per second, positive when the angle falls; smoothed with weight
					// 5*deltaTime, so about 0.17 at 30 runs per second.
					float angleRate = (angleBefore - transform.rotation.eulerAngles.z) / deltaTime;
					float smoothWeight = 5f * deltaTime;
					rotRateSmoothed = angleRate * smoothWeight + rotRateSmoothed * (1f - smoothWeight);
					if (mBlurTrailRenderer)
					{
						// The trail extends opposite the motion by the smoothed rate times the
						// stretch scale, and its start sits one unit on the other side.
						float trailEnd = -1f * rotRateSmoothed * mLineRendererStretchScale;
						float trailStart = -1f * Mathf.Sign(trailEnd);
						mBlurTrailRenderer.SetPosition(0, new Vector3(trailStart, 0f, 0f));
						mBlurTrailRenderer.SetPosition(1, new Vector3(trailEnd, 0f, 0f));
						// Width follows the square root of speed relative to 2 degrees per second,
						// capped at 1, then clamped to 800 to 1300: a rate of 0.5 gives 0.5, so
						// 650 at scale 1, which is raised to 800.
						float speedPct = Mathf.Min(1f, Mathf.Abs(rotRateSmoothed / 2f));
						speedPct = Mathf.Sqrt(speedPct);
						float trailWidth = Mathf.Clamp(1300f * speedPct * sunScale, 800f, 1300f);
						mBlurTrailRenderer.SetWidth(trailWidth, trailWidth);
					}
				}
				if (mPlayer)
				{
					mPlayer.MusicGenerator().NotifySunAngle(transform.rotation.eulerAngles.z);
				}
			}
			// In debug builds only, plus or equals eases the sun 2 degrees forward over 5 seconds
			// and minus eases it back; with shift held they instead double or halve the player's
			// time factor.
			if (Debug.isDebugBuild)
			{
				if (Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetKeyDown(KeyCode.Equals))
				{
					if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					{
						mPlayer.UpdateTimeFactor(2f);
					}
					else
					{
						AddRotation(2f, 5f);
					}
				}
				if (Input.GetKeyDown(KeyCode.KeypadMinus) || Input.GetKeyDown(KeyCode.Minus))
				{
					if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
					{
						mPlayer.UpdateTimeFactor(0.5f);
					}
					else
					{
						AddRotation(-2f, 5f);
					}
				}
			}
		}
	}

	public bool InShadow()
	{
		return inShadow;
	}

	private void UpdateSunColor()
	{
		if (worldDef.skyColors.Count == 0)
		{
			return;
		}
		// Finds the pair of keyframes around the current angle: with times 0, 30 and 60 and an
		// angle of 45, lower is 1 and upper is 2, so t is 0.5.
		int lowerKey = 0;
		int upperKey = 0;
		float z = transform.rotation.eulerAngles.z;
		for (int i = 0; i < worldDef.skyColors.Count - 1; i++)
		{
			upperKey++;
			if (worldDef.skyColors[i + 1].mTime > z)
			{
				break;
			}
			lowerKey++;
		}
		float lowerTime = worldDef.skyColors[lowerKey].mTime;
		float upperTime = worldDef.skyColors[upperKey].mTime;
		// Color.Lerp clamps t, so angles before the first keyframe take its colors.
		float t = (z - lowerTime) / (upperTime - lowerTime);
		Color skyColor = Color.Lerp(worldDef.skyColors[lowerKey].mSkyColor.ToColor(), worldDef.skyColors[upperKey].mSkyColor.ToColor(), t);
		// Alpha is cleared before overrides are blended and the skybox tint is set; the fog copy
		// gets alpha 1.
		skyColor.a = 0f;
		skyColor = GetCurrentSkyColor(skyColor);
		mSunLight.intensity = GetCurrentIntensity();
		mSunLight.color = GetCurrentSunlightColor(defaultSunlightColor);
		RenderSettings.skybox.SetColor("_Tint", skyColor);
		Color fogColor = skyColor;
		fogColor.a = 1f;
		RenderSettings.fogColor = fogColor;
		if (mHorizonObj)
		{
			Color horizonTint = new Color(0.95f, 0.95f, 0.95f, 1f);
			mHorizonObj.material.SetColor("_Color", fogColor * horizonTint);
		}
		else
		{
			Debug.LogWarning("Couldn't find horizon object.");
		}
		Color sunsetColor = Color.Lerp(worldDef.skyColors[lowerKey].mSunsetColor.ToColor(), worldDef.skyColors[upperKey].mSunsetColor.ToColor(), t);
		if (mSunsetSheetObj)
		{
			// A fully transparent sunset color hides the sheet instead of drawing it.
			if (sunsetColor.a == 0f)
			{
				mSunsetSheetObj.enabled = false;
				return;
			}
			mSunsetSheetObj.enabled = true;
			mSunsetSheetObj.material.SetColor("_TintColor", sunsetColor);
		}
	}

	public void ResetRound(WorldDefinition world)
	{
		worldDef = world;
		// Worlds without their own sky material fall back to the copy made in Init.
		if (worldDef.skyMaterial.material)
		{
			RenderSettings.skybox = worldDef.skyMaterial.material;
		}
		else
		{
			RenderSettings.skybox = defaultSkyboxMat;
		}
		float t = Mathf.Clamp(world.fogDensityPct, 0f, 1f);
		RenderSettings.fogDensity = Mathf.Lerp(FOG_MIN_DENSITY, FOG_MAX_DENSITY, t);
		// Overrides from the previous round are dropped, and the angle goes back to the world's
		// start.
		mLightAndColorOverrides.Clear();
		ResetTime();
		// With lastUpdateTime at now, the forced Update below runs with a deltaTime of 0, so it
		// does not advance the sun's turn or the override timers.
		lastUpdateTime = Time.time;
		forceRefresh = true;
		Update();
		horizonRoot.transform.rotation = Quaternion.Euler(0f, worldDef.sunRotationAroundUp, 0f);
	}

	public void BeginRound()
	{
		// Opens the round by easing the sun 15 degrees toward setting over 6 seconds.
		AddRotation(15f, 6f);
	}

	public void EndRound()
	{
	}

	public void ResetTime()
	{
		mBeginRotation = worldDef.sunBeginRotation;
		transform.eulerAngles = new Vector3(0f, 180f + worldDef.sunRotationAroundUp, mBeginRotation);
		targetAngles = mBeginRotation;
		lerpTimeLeft = 0f;
	}

	/// <summary>
	/// Game events turn the sun by small amounts over 3 seconds: pain powerups and glancing a
	/// building push it toward setting, and a speed boost pulls it back.
	/// </summary>
	public void HitPainPowerup()
	{
		AddRotation(2f, 3f);
	}

	public void GotSpeedBoost()
	{
		AddRotation(-2.75f, 3f);
	}

	public void GlancedBuilding()
	{
		if (!GameState.Instance().worldDef.ignoreShadows)
		{
			AddRotation(1.5f, 3f);
		}
	}

	/// <summary>
	/// Starts a new eased turn from the current angle to a target moved by deltaDegrees. The delta
	/// adds to the previous target, so calls made mid-turn stack: two calls of +2 give a target 4
	/// degrees past where the first began. Positive values move the sun toward setting and play the
	/// drop sound, and negative ones play the rise sound; playing either sound needs the player set
	/// by SetPlayer.
	/// </summary>
	public void AddRotation(float deltaDegrees, float time)
	{
		lerpStartAngles = transform.rotation.eulerAngles.z;
		targetAngles += deltaDegrees;
		lerpTimeLeft = time;
		lerpTimeTotal = time;
		if (deltaDegrees > 0f && sunDropAudio)
		{
			mPlayer.MusicGenerator().PlayOneShotFX(sunDropAudio, Camera.main.GetComponent<AudioSource>(), 1f);
		}
		if (deltaDegrees < 0f && sunRiseAudio)
		{
			mPlayer.MusicGenerator().PlayOneShotFX(sunRiseAudio, Camera.main.GetComponent<AudioSource>(), 1f);
		}
	}

	private IEnumerator DoExtraRot(float rate, float duration)
	{
		extraRotRate = rate;
		yield return new WaitForSeconds(duration);
		extraRotRate = 0f;
	}

	public void AddColorOverride(LightOverride overrideParms)
	{
		// Inserts after the last entry whose priority is not higher, so equal priorities keep
		// arrival order: adding priority 3 to 1, 3, 5 gives 1, 3, new 3, 5.
		int insertIndex = mLightAndColorOverrides.Count;
		for (int i = mLightAndColorOverrides.Count - 1; i >= 0; i--)
		{
			if (mLightAndColorOverrides[i].mOverride.mPriority <= overrideParms.mPriority)
			{
				break;
			}
			insertIndex--;
		}
		mLightAndColorOverrides.Insert(insertIndex, new LightOverrideInstance(overrideParms));
	}

	public void RemoveColorOverride(string tag)
	{
		// Searching from the end removes only the last entry in list order with the tag; other
		// entries with the same tag stay.
		for (int i = mLightAndColorOverrides.Count - 1; i >= 0; i--)
		{
			if (mLightAndColorOverrides[i].mOverride.mTag == tag)
			{
				mLightAndColorOverrides.RemoveAt(i);
				break;
			}
		}
	}

	public void UpdateColorOverrides(float deltaTime)
	{
		RaceTheSunHUD raceTheSunHUD = RaceTheSunHUD.Instance();
		for (int i = mLightAndColorOverrides.Count - 1; i >= 0; i--)
		{
			LightOverrideInstance lightOverrideInstance = mLightAndColorOverrides[i];
			float weight = 1f;
			// Each override counts down from its duration and is dropped once its time left passes
			// minus its blend-out time.
			lightOverrideInstance.mTimeLeft -= deltaTime;
			if (lightOverrideInstance.mTimeLeft < -lightOverrideInstance.mOverride.mBlendOutTime)
			{
				mLightAndColorOverrides.RemoveAt(i);
				continue;
			}
			if (lightOverrideInstance.mTimeLeft < 0f && lightOverrideInstance.mOverride.mBlendOutTime > 0f)
			{
				// Blend-out weight falls from 1 to 0 after the duration ends: with a blend-out of
				// 1 second, 0.5 seconds past the end gives 0.5.
				weight = (lightOverrideInstance.mTimeLeft + lightOverrideInstance.mOverride.mBlendOutTime) / lightOverrideInstance.mOverride.mBlendOutTime;
			}
			float timeActive = lightOverrideInstance.mOverride.mDuration - lightOverrideInstance.mTimeLeft;
			// The blend-in ramp is checked last, so it replaces the blend-out weight when both
			// apply: a 0.5 second blend-in gives weight 0.5 after 0.25 seconds.
			if (lightOverrideInstance.mOverride.mBlendInTime > 0f && timeActive < lightOverrideInstance.mOverride.mBlendInTime)
			{
				float blendInLeft = lightOverrideInstance.mOverride.mBlendInTime - timeActive;
				weight = 1f - blendInLeft / lightOverrideInstance.mOverride.mBlendInTime;
			}
			lightOverrideInstance.mCurrentWeight = weight;
			// A weighted override with a visible screen color reactivates the HUD's fade manager
			// object if it was inactive.
			if (weight > 0f && lightOverrideInstance.mOverride.mScreenColor.a > 0 && !raceTheSunHUD.fadeManager.gameObject.activeSelf)
			{
				raceTheSunHUD.fadeManager.gameObject.SetActive(true);
			}
		}
	}

	public Color GetCurrentSkyColor(Color baseColor)
	{
		// Each matching override lerps the running color toward its own by blend weight times
		// current weight, in list order, so higher-priority entries are applied last.
		for (int i = 0; i < mLightAndColorOverrides.Count; i++)
		{
			LightOverrideInstance lightOverrideInstance = mLightAndColorOverrides[i];
			if (lightOverrideInstance.mOverride.mOverrideSkyColor)
			{
				float t = lightOverrideInstance.mOverride.mBlendWeight * lightOverrideInstance.mCurrentWeight;
				baseColor = Color.Lerp(baseColor, lightOverrideInstance.mOverride.mSkyColor.ToColor(), t);
			}
		}
		return baseColor;
	}

	public Color GetCurrentScreenColor(Color baseColor)
	{
		// Blended as for the sky color, except that when the first list entry overrides the screen
		// color, it replaces the base with that color at alpha 0 before blending.
		for (int i = 0; i < mLightAndColorOverrides.Count; i++)
		{
			LightOverrideInstance lightOverrideInstance = mLightAndColorOverrides[i];
			if (lightOverrideInstance.mOverride.mOverrideScreenColor)
			{
				if (i == 0)
				{
					baseColor = lightOverrideInstance.mOverride.mScreenColor.ToColor();
					baseColor.a = 0f;
				}
				float t = lightOverrideInstance.mOverride.mBlendWeight * lightOverrideInstance.mCurrentWeight;
				baseColor = Color.Lerp(baseColor, lightOverrideInstance.mOverride.mScreenColor.ToColor(), t);
			}
		}
		return baseColor;
	}

	public Color GetCurrentAmbientColor(Color baseColor)
	{
		for (int i = 0; i < mLightAndColorOverrides.Count; i++)
		{
			LightOverrideInstance lightOverrideInstance = mLightAndColorOverrides[i];
			if (lightOverrideInstance.mOverride.mOverrideAmbientColor)
			{
				float t = lightOverrideInstance.mOverride.mBlendWeight * lightOverrideInstance.mCurrentWeight;
				baseColor = Color.Lerp(baseColor, lightOverrideInstance.mOverride.mAmbientColor.ToColor(), t);
			}
		}
		return baseColor;
	}

	public Color GetCurrentSunlightColor(Color baseColor)
	{
		for (int i = 0; i < mLightAndColorOverrides.Count; i++)
		{
			LightOverrideInstance lightOverrideInstance = mLightAndColorOverrides[i];
			if (lightOverrideInstance.mOverride.mOverrideSunColor)
			{
				float t = lightOverrideInstance.mOverride.mBlendWeight * lightOverrideInstance.mCurrentWeight;
				baseColor = Color.Lerp(baseColor, lightOverrideInstance.mOverride.mSunColor.ToColor(), t);
			}
		}
		return baseColor;
	}

	public float GetCurrentIntensity()
	{
		// Shadow halves the default, as Update sets it.
		float intensity = worldDef.sunLightDefaultIntensity * (inShadow ? 0.5f : 1f);
		// Intensity overrides lerp the same way: with blend weight 1 and current weight 0.5, an
		// override of 2 over a base of 1 gives 1.5.
		for (int i = 0; i < mLightAndColorOverrides.Count; i++)
		{
			LightOverrideInstance lightOverrideInstance = mLightAndColorOverrides[i];
			if (lightOverrideInstance.mOverride.mOverrideSunIntensity)
			{
				float t = lightOverrideInstance.mOverride.mBlendWeight * lightOverrideInstance.mCurrentWeight;
				intensity = Mathf.Lerp(intensity, lightOverrideInstance.mOverride.mSunIntensity, t);
			}
		}
		return intensity;
	}
}
