using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rotates the sun about the player, darkens light in shadow and blends sky, fog, horizon and
/// sunlight colours from angle keys plus prioritized overrides.
/// </summary>
public class SunPivot : MonoBehaviour
{
	public static float FOG_MIN_DENSITY = 0.001f;

	public static float FOG_MAX_DENSITY = 0.01f;

	public GameObject mSun;

	public Light mSunLight;

	public float rotRate = 5f;

	public float mBeginRotation = 60f;

	public float mLineRendererStretchScale = 1f;

	public float mLightLevel = 1f;

	public MeshRenderer mHorizonObj;

	public Vector3 mHorizonRootObjOffset;

	public MeshRenderer mSunsetSheetObj;

	private Player mPlayer;

	private float extraRotRate;

	public float SunsetScaleFactor = 2f;

	public SkyColorMoment[] mSkyColors;

	public List<LightOverrideInstance> mLightAndColorOverrides = new List<LightOverrideInstance>();

	public Color defaultScreenFadeColor = new Color(1f, 1f, 1f, 0f);

	private bool inShadow;

	private float lerpTimeLeft;

	private float lerpTimeTotal;

	private float lerpStartAngles;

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

	private bool forceRefresh;

	public void Init()
	{
		defaultSkyboxMat = Object.Instantiate(RenderSettings.skybox);
		RenderSettings.skybox = defaultSkyboxMat;
		mSunLight = GameObject.FindGameObjectWithTag("sunlight").GetComponent<Light>();
		if (mSunLight == null)
		{
			Debug.LogError("sunlight object doesn't have an actual light on it!");
		}
		defaultSunlightColor = mSunLight.color;
		mSunLight.color = defaultSunlightColor;
		GameObject gameObject = GameObject.Find("Horizon");
		if ((bool)gameObject)
		{
			mHorizonObj = gameObject.GetComponent<MeshRenderer>();
		}
		gameObject = GameObject.Find("SunsetGlow");
		if ((bool)gameObject)
		{
			mSunsetSheetObj = gameObject.GetComponent<MeshRenderer>();
		}
		mBlurTrailRenderer = mSun.GetComponent<LineRenderer>();
		horizonRoot = GameObject.Find("HorizonObjRoot");
		mHorizonRootObjOffset = horizonRoot.transform.position - base.transform.position;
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
		return base.transform.eulerAngles.z >= GameState.Instance().mMaxSunAngle;
	}

	private void Update()
	{
		if (Time.timeScale <= 0f && !forceRefresh)
		{
			return;
		}
		// Runs on even frames only (or once when ResetRound forces it); num is measured from the
		// last run, so it spans both frames.
		if (Time.frameCount % 2 != 0 && !forceRefresh)
		{
			return;
		}
		forceRefresh = false;
		float num = Time.time - lastUpdateTime;
		lastUpdateTime = Time.time;
		if (GameState.Instance().sunPivot != this)
		{
			Debug.LogError("Uh oh, looks like there's an extra sunPivot!");
		}
		else
		{
			UpdateColorOverrides(num);
			// While shielded or in a portal, overrides still advance but the sun neither moves nor
			// relights.
			if ((bool)mPlayer && mPlayer.InShieldOrPortalEvent)
			{
				return;
			}
			bool flag2 = GameState.Instance().mCurrentState == CurrentGameState.GS_EditMode;
			if (GameState.Instance().mCurrentState != CurrentGameState.GS_Playing && !flag2)
			{
				return;
			}
			if (flag2)
			{
				worldDef = GameState.Instance().editor.worldDef;
				if (worldDef == null)
				{
					return;
				}
				float sunSliderPct = GameState.Instance().editor.sunSliderPct;
				// In edit mode the slider maps 0..1 from the world's start angle to 95 degrees.
				float z = Mathf.Lerp(worldDef.sunBeginRotation, 95f, sunSliderPct);
				base.transform.rotation = Quaternion.Euler(0f, 180f + worldDef.sunRotationAroundUp, z);
			}
			float num2 = 0f;
			float num3 = 0f;
			Color color = worldDef.ambientLightColorDefault.ToColor();
			if ((bool)mPlayer)
			{
				base.transform.position = mPlayer.transform.position;
				int layerMask = (1 << GameState.LAYER_CLOUDS) | (1 << GameState.LAYER_BUILDINGS);
				RaycastHit hitInfo = default(RaycastHit);
				Vector3 vector = mSun.transform.position - Camera.main.transform.position;
				float maxDistance = vector.magnitude;
				mPlayer.mRayToSun = new Ray(GameState.Instance().primaryCamera.transform.position, vector.normalized);
				// Edit mode is always treated as shadowed; otherwise shadow means buildings or
				// clouds block the camera-to-sun ray.
				if ((!GameState.Instance().worldDef.ignoreShadows && Physics.Raycast(GameState.Instance().primaryCamera.transform.position, vector.normalized, out hitInfo, maxDistance, layerMask)) || GameState.Instance().mCurrentState == CurrentGameState.GS_EditMode)
				{
					color *= 0.5f;
					mSunLight.intensity = worldDef.sunLightDefaultIntensity * 0.5f;
					inShadow = true;
					// A set sun gives zero light even outside shadow.
					mLightLevel = (SunIsSet() ? 0f : 0.01f);
					mPlayer.CurrentLightLevel = mLightLevel;
					// An extra 0.75 degrees per second is added only when energy is empty and no
					// timed extra rate is active.
					if (mPlayer.SolarEnergyDepleted() && extraRotRate == 0f)
					{
						num2 = 0.75f;
					}
				}
				else
				{
					mSunLight.intensity = worldDef.sunLightDefaultIntensity;
					inShadow = false;
					mLightLevel = (SunIsSet() ? 0f : 1f);
					mPlayer.CurrentLightLevel = mLightLevel;
					num2 = 0f;
				}
			}
			color = GetCurrentAmbientColor(color);
			RenderSettings.ambientSkyColor = color;
			UpdateSunColor();
			if (InRound())
			{
				float z2 = base.transform.rotation.eulerAngles.z;
				if (lerpTimeLeft > 0f)
				{
					lerpTimeLeft = Mathf.Max(lerpTimeLeft - num, 0f);
					// Square root eases out: halfway through the time the sun has covered about
					// 71% of the change.
					float num4 = (lerpTimeTotal - lerpTimeLeft) / lerpTimeTotal;
					num4 = Mathf.Sqrt(num4);
					float z3 = Mathf.Lerp(lerpStartAngles, targetAngles, num4);
					base.transform.rotation = Quaternion.Euler(0f, 180f + worldDef.sunRotationAroundUp, z3);
				}
				else
				{
					// With no lerp running, targetAngles follows the current angle so the next
					// AddRotation adds to it.
					targetAngles = base.transform.eulerAngles.z;
				}
				float num5 = worldDef.sunRotationRate + num3 + num2;
				num5 += extraRotRate;
				base.transform.Rotate(0f, 0f, num5 * num);
				float t = Mathf.Clamp(GameState.Instance().GetRotationPct(), 0f, 1f);
				t *= t;
				// Scale grows quadratically with progress: at 50% progress and factor 2 it is 1.25
				// times the start scale.
				float num6 = Mathf.Lerp(startScale, startScale * SunsetScaleFactor, t) / startScale;
				mSun.transform.localScale = Vector3.one * startScale * num6;
				if (num > 0f)
				{
					// Degrees per second, positive when the angle falls; smoothed with weight
					// 5*num, so about 0.17 at 30 runs per second.
					float num7 = (z2 - base.transform.rotation.eulerAngles.z) / num;
					float num8 = 5f * num;
					rotRateSmoothed = num7 * num8 + rotRateSmoothed * (1f - num8);
					if ((bool)mBlurTrailRenderer)
					{
						float num9 = -1f * rotRateSmoothed * mLineRendererStretchScale;
						float y = -1f * Mathf.Sign(num9);
						mBlurTrailRenderer.SetPosition(0, new Vector3(y, 0f, 0f));
						mBlurTrailRenderer.SetPosition(1, new Vector3(num9, 0f, 0f));
						float num10 = Mathf.Min(1f, Mathf.Abs(rotRateSmoothed / 2f));
						num10 = Mathf.Sqrt(num10);
						// Trail width follows the square root of speed, saturating at 2 degrees
						// per second, kept between 800 and 1300.
						float num11 = Mathf.Clamp(1300f * num10 * num6, 800f, 1300f);
						mBlurTrailRenderer.SetWidth(num11, num11);
					}
				}
				if ((bool)mPlayer)
				{
					mPlayer.MusicGenerator().NotifySunAngle(base.transform.rotation.eulerAngles.z);
				}
			}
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
		int num = 0;
		int num2 = 0;
		float z = base.transform.rotation.eulerAngles.z;
		// Finds the pair of keys around angle z; below the first key or above the last, both
		// indices can equal the same key or t extrapolates outside 0..1.
		for (int i = 0; i < worldDef.skyColors.Count - 1; i++)
		{
			num2++;
			if (worldDef.skyColors[i + 1].mTime > z)
			{
				break;
			}
			num++;
		}
		float mTime = worldDef.skyColors[num].mTime;
		float mTime2 = worldDef.skyColors[num2].mTime;
		// Two keys with equal mTime give a zero divisor here.
		float t = (z - mTime) / (mTime2 - mTime);
		Color color = Color.Lerp(worldDef.skyColors[num].mSkyColor.ToColor(), worldDef.skyColors[num2].mSkyColor.ToColor(), t);
		color.a = 0f;
		color = GetCurrentSkyColor(color);
		mSunLight.intensity = GetCurrentIntensity();
		Color currentSunlightColor = GetCurrentSunlightColor(defaultSunlightColor);
		mSunLight.color = currentSunlightColor;
		RenderSettings.skybox.SetColor("_Tint", color);
		Color fogColor = color;
		fogColor.a = 1f;
		RenderSettings.fogColor = fogColor;
		if ((bool)mHorizonObj)
		{
			Color color2 = new Color(0.95f, 0.95f, 0.95f, 1f);
			mHorizonObj.material.SetColor("_Color", fogColor * color2);
		}
		else
		{
			Debug.LogWarning("Couldn't find horizon object.");
		}
		Color color3 = Color.Lerp(worldDef.skyColors[num].mSunsetColor.ToColor(), worldDef.skyColors[num2].mSunsetColor.ToColor(), t);
		if ((bool)mSunsetSheetObj)
		{
			// Zero sunset alpha disables the sheet instead of drawing an invisible one.
			if (color3.a == 0f)
			{
				mSunsetSheetObj.enabled = false;
				return;
			}
			mSunsetSheetObj.enabled = true;
			mSunsetSheetObj.material.SetColor("_TintColor", color3);
		}
	}

	public void ResetRound(WorldDefinition world)
	{
		worldDef = world;
		if ((bool)worldDef.skyMaterial.material)
		{
			RenderSettings.skybox = worldDef.skyMaterial.material;
		}
		else
		{
			RenderSettings.skybox = defaultSkyboxMat;
		}
		float t = Mathf.Clamp(world.fogDensityPct, 0f, 1f);
		RenderSettings.fogDensity = Mathf.Lerp(FOG_MIN_DENSITY, FOG_MAX_DENSITY, t);
		mLightAndColorOverrides.Clear();
		ResetTime();
		lastUpdateTime = Time.time;
		// Forces one immediate refresh so lighting matches the new world before the first frame.
		forceRefresh = true;
		Update();
		horizonRoot.transform.rotation = Quaternion.Euler(0f, worldDef.sunRotationAroundUp, 0f);
	}

	public void BeginRound()
	{
		AddRotation(15f, 6f);
	}

	public void EndRound()
	{
	}

	public void ResetTime()
	{
		mBeginRotation = worldDef.sunBeginRotation;
		base.transform.eulerAngles = new Vector3(0f, 180f + worldDef.sunRotationAroundUp, mBeginRotation);
		targetAngles = mBeginRotation;
		lerpTimeLeft = 0f;
	}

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
	/// Eases toward targetAngles over time seconds; positive degrees lower the sun (sun-drop
	/// sound), negative raise it. Requires a player for the sounds.
	/// </summary>
	public void AddRotation(float deltaDegrees, float time)
	{
		lerpStartAngles = base.transform.rotation.eulerAngles.z;
		targetAngles += deltaDegrees;
		lerpTimeLeft = time;
		lerpTimeTotal = time;
		if (deltaDegrees > 0f && (bool)sunDropAudio)
		{
			mPlayer.MusicGenerator().PlayOneShotFX(sunDropAudio, Camera.main.GetComponent<AudioSource>(), 1f);
		}
		if (deltaDegrees < 0f && (bool)sunRiseAudio)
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

	/// <summary>
	/// Inserts after the last entry of equal or lower priority, keeping the list sorted ascending
	/// and equal priorities in arrival order.
	/// </summary>
	public void AddColorOverride(LightOverride overrideParms)
	{
		int i = mLightAndColorOverrides.Count;
		for (int num = mLightAndColorOverrides.Count - 1; num >= 0; num--)
		{
			if (mLightAndColorOverrides[num].mOverride.mPriority <= overrideParms.mPriority)
			{
				break;
			}
			i--;
		}
		mLightAndColorOverrides.Insert(i, new LightOverrideInstance(overrideParms));
	}

	/// <summary>
	/// Removes only the newest entry with this tag.
	/// </summary>
	public void RemoveColorOverride(string tag)
	{
		for (int num = mLightAndColorOverrides.Count - 1; num >= 0; num--)
		{
			if (mLightAndColorOverrides[num].mOverride.mTag == tag)
			{
				mLightAndColorOverrides.RemoveAt(num);
				break;
			}
		}
	}

	/// <summary>
	/// Weight ramps 0 to 1 over blend-in, holds at 1, then falls 1 to 0 over blend-out after
	/// duration ends. Example: blend-out 2 and 1 second past the end gives 0.5.
	/// </summary>
	public void UpdateColorOverrides(float deltaTime)
	{
		RaceTheSunHUD raceTheSunHUD = RaceTheSunHUD.Instance();
		for (int num = mLightAndColorOverrides.Count - 1; num >= 0; num--)
		{
			LightOverrideInstance lightOverrideInstance = mLightAndColorOverrides[num];
			float num2 = 1f;
			lightOverrideInstance.mTimeLeft -= deltaTime;
			if (lightOverrideInstance.mTimeLeft < 0f - lightOverrideInstance.mOverride.mBlendOutTime)
			{
				mLightAndColorOverrides.RemoveAt(num);
				continue;
			}
			if (lightOverrideInstance.mTimeLeft < 0f && lightOverrideInstance.mOverride.mBlendOutTime > 0f)
			{
				num2 = (lightOverrideInstance.mTimeLeft - (0f - lightOverrideInstance.mOverride.mBlendOutTime)) / lightOverrideInstance.mOverride.mBlendOutTime;
			}
			float num3 = lightOverrideInstance.mOverride.mDuration - lightOverrideInstance.mTimeLeft;
			if (lightOverrideInstance.mOverride.mBlendInTime > 0f && num3 < lightOverrideInstance.mOverride.mBlendInTime)
			{
				float num4 = lightOverrideInstance.mOverride.mBlendInTime - num3;
				num2 = 1f - num4 / lightOverrideInstance.mOverride.mBlendInTime;
			}
			lightOverrideInstance.mCurrentWeight = num2;
			// Turns the fade overlay on whenever a visible screen colour override has weight.
			if (num2 > 0f && lightOverrideInstance.mOverride.mScreenColor.a > 0 && !raceTheSunHUD.fadeManager.gameObject.activeSelf)
			{
				raceTheSunHUD.fadeManager.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Later, higher-priority overrides lerp on top of earlier ones, so they dominate.
	/// </summary>
	public Color GetCurrentSkyColor(Color baseColor)
	{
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
		for (int i = 0; i < mLightAndColorOverrides.Count; i++)
		{
			LightOverrideInstance lightOverrideInstance = mLightAndColorOverrides[i];
			if (lightOverrideInstance.mOverride.mOverrideScreenColor)
			{
				// When the lowest-priority override sets a screen colour, its own colour with zero
				// alpha replaces the base so it fades in from clear.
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
		float num = worldDef.sunLightDefaultIntensity * (inShadow ? 0.5f : 1f);
		for (int i = 0; i < mLightAndColorOverrides.Count; i++)
		{
			LightOverrideInstance lightOverrideInstance = mLightAndColorOverrides[i];
			if (lightOverrideInstance.mOverride.mOverrideSunIntensity)
			{
				float t = lightOverrideInstance.mOverride.mBlendWeight * lightOverrideInstance.mCurrentWeight;
				num = Mathf.Lerp(num, lightOverrideInstance.mOverride.mSunIntensity, t);
			}
		}
		return num;
	}
}
