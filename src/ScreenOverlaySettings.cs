using UnityEngine;
using System;

/// <summary>
/// The screen overlay looks that ScreenOverlayManager blends between: one for the menus, and a
/// random pick per region from m_MinRegion on.
/// </summary>
[Serializable]
public class ScreenOverlaySettings
{
	[Serializable]
	public struct ColorSetting
	{
		public Texture2D m_Texture;
		// 0 uses the overlay's default intensity.
		public float m_IntensityOverride;
	}

	public ColorSetting m_MenuSetting;
	public int m_MinRegion;
	public ColorSetting[] m_AllRandomOptions;
	public float m_BlendTimeBetweenRegions;
}
