using UnityEngine;

/// <summary>
/// Sits on a ship trail prefab: its glow colours, and the colour and twist of its renderers.
/// </summary>
public class TrailData : MonoBehaviour
{
	public Color mNormalGlowColor = Color.white;
	public Color mBoostedGlowColor = Color.white;

	public void Initialize(Vector3 startPos)
	{
		transform.position = startPos;
	}

	public void UpdateTrailColor(bool boosted)
	{
		Color color = boosted ? mBoostedGlowColor : mNormalGlowColor;
		foreach (Renderer trailRenderer in GetComponentsInChildren<Renderer>())
		{
			trailRenderer.material.color = color;
		}
	}

	public void UpdateTrailTwist(float twist)
	{
		foreach (TrailTwist twister in GetComponentsInChildren<TrailTwist>())
		{
			twister.twistValue = twist;
		}
	}
}
