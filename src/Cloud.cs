using UnityEngine;
using System.Collections;

public class Cloud : SpawnObjectScriptBase
{
	/// <summary>
	/// Dynamic so the spawn system treats clouds as moving objects.
	/// </summary>
	public override bool IsDynamic()
	{
		return true;
	}

	bool hit = false;
	WaitForSeconds resetCollisionTime = new WaitForSeconds(3.0f);
	void OnTriggerEnter(Collider other) {
		Player p = GameState.Instance().mPlayer;

		// The hit flag keeps one pass through the cloud from reporting several hits.
		if (!hit && other == p.GetComponent<Collider>()) {
			hit = true;
			GameState.Instance().mPlayer.NotifyHitCloud();
		}

		StartCoroutine( ResetCloudCollision() );
    }

	IEnumerator ResetCloudCollision()
	{
		// Cloud disappears when hit, so we need to move it out of the way and reset the collision after a bit
		yield return resetCollisionTime;
		hit = false;
	}

	/// <summary>
	/// Pooled clouds re-enable with collision armed again.
	/// </summary>
	void OnDisable()
	{
		hit = false;
	}
}
