/*
 * Blits each rendered frame through the effect material with its _Color set to color, tinting the
 * image.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Color Adjustments/Color Overlay")]
public class ColorOverlay : UnityStandardAssets.ImageEffects.ImageEffectBase
{
	public Color color;
    void OnRenderImage (RenderTexture source, RenderTexture destination) {
		material.SetColor("_Color", color);
		Graphics.Blit(source, destination, material);
	}
}
