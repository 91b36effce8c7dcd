/*
 * Blends a ScreenOverlay effect between settings: the menu setting at start, a per-region setting
 * picked by a seeded random draw, and the last game setting when leaving menus. Each request stops
 * any running blend first, so only the latest one runs. Changing texture fades intensity to zero
 * over half the blend time, swaps the texture, then fades up over the other half.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityStandardAssets.ImageEffects;

public class ScreenOverlayManager : MonoBehaviour
{
	public ScreenOverlay m_OverlayScript;
	public ScreenOverlaySettings m_Settings;
	private float m_BlendDuration = 0.75f;

	private static ScreenOverlayManager m_Instance;
	/// <summary>
	/// Taken from the overlay's intensity in Start and used whenever a setting's override is 0.
	/// </summary>
	private static float m_DefaultIntensity;

	private float m_TargetIntensity;
	private ScreenOverlaySettings.ColorSetting m_LastGameSetting;
	
	public static ScreenOverlayManager Instance()
	{
		if(m_Instance == null)
		{
			m_Instance = GameState.Instance().primaryCamera.GetComponent<ScreenOverlayManager>();
		}
		return m_Instance;
	}

	void Start()
	{
		m_DefaultIntensity = m_OverlayScript.intensity;
		ApplySetting(m_Settings.m_MenuSetting, 0);
	}

	void ApplySetting(ScreenOverlaySettings.ColorSetting setting, float blendTime)
	{
		StopAllCoroutines();
		StartCoroutine(DoApplySetting(setting, blendTime));
	}

	float GetTargetIntensity(ScreenOverlaySettings.ColorSetting setting)
	{
		if(setting.m_Texture == null) // no texture
		{
			return 0f;
		}
		// An override of exactly 0 means the default, so zero intensity only comes from having no
		// texture.
		if(setting.m_IntensityOverride == 0)	// using default intensity
		{
			return m_DefaultIntensity;
		}
		return setting.m_IntensityOverride;
	}
	
	IEnumerator DoApplySetting(ScreenOverlaySettings.ColorSetting setting, float blendTime)
	{
		if(setting.m_Texture != m_OverlayScript.texture)
		{
			// blend out current, in new
			yield return DoBlendIntensity(0f, blendTime/2);
			m_OverlayScript.texture = setting.m_Texture;
			yield return DoBlendIntensity(GetTargetIntensity(setting), blendTime/2);	
		}
		else
		{
			// just update the intesnity
			yield return DoBlendIntensity(GetTargetIntensity(setting), blendTime);
		}
	}

	public void SetIsInMenus(bool inMenus)
	{
		if(inMenus)
		{
			ApplySetting(m_Settings.m_MenuSetting, 0.1f);
		}
		else
		{
			ApplySetting(m_LastGameSetting, 0.1f);
		}
	}
	
	public void OnPlayerEnteredRegion(int region)
	{
		if(region >= m_Settings.m_MinRegion && !GameState.Instance().inPortalWorld)
		{
			// randomly select a setting
			GameRandom.Init(GameState.Instance().GetDateSeed() + region);
			int randIndex = GameRandom.Range(0, m_Settings.m_AllRandomOptions.Length);
			var setting = m_Settings.m_AllRandomOptions[randIndex];
			m_LastGameSetting = setting;
			
			ApplySetting(setting, m_Settings.m_BlendTimeBetweenRegions);
		}
		else
		{
			// no effect in 1st region
			var noEffect = default(ScreenOverlaySettings.ColorSetting);
			ApplySetting(noEffect, 0);
			m_LastGameSetting = noEffect;
		}
	}
	
	IEnumerator DoBlendIntensity(float target, float blendTime)
	{
		float start = m_OverlayScript.intensity;
		float t = 0f;
		while(t < blendTime)
		{
			// Unscaled time keeps blends moving when Time.timeScale is 0 or reduced.
			t += Time.unscaledDeltaTime;
			m_OverlayScript.intensity = Mathf.SmoothStep(start, target, t/blendTime);
			yield return null;
		}
		// Lands exactly on the target, and handles a blend time of 0, where the loop never runs.
		m_OverlayScript.intensity = target;
	}
}
