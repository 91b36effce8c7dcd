/*
 * Shows a score as floating text beside the player, placed ahead or behind along x by how far the
 * player still is from that score. Initialize sets the text and the pass callback. Update then
 * recomputes the offset each frame and fires OnPassedText when the player overtakes the score. It
 * also fades the text in while in range and eases toward the target position. UpdateScore re-runs
 * Initialize with the stored data.
 */
using UnityEngine;

public class FloatingScoreText : MonoBehaviour 
{
	private Player player;
	private long score;
	private TextMesh textMesh;
	private MeshRenderer myRenderer;
	private float prevOffset = 0;

	public bool IsLocalUser { get; private set; }
	public bool Daily { get; private set; }


	private const float HEIGHT = 100;
	/// <summary>
	/// Measured along x only; beyond this distance the renderer is hidden and the fade timer
	/// pauses.
	/// </summary>
	private const float DIST_TO_APPEAR = 5000;
	private const float FADE_TIME = 1.5f;
	private float timer;
	private FloatingScoreData cachedData;

	private void Awake()
	{
		textMesh = GetComponentInChildren<TextMesh>();
		myRenderer = GetComponent<MeshRenderer>();
	    transform.localScale = Vector3.one * 7;
	}

	private float lerpSpeed = 5;

	public void Initialize(FloatingScoreData data)
	{
		score = data.score;
		// n0 formats with group separators and no decimals, e.g. 12000 as 12,000 in an English
		// culture.
		textMesh.text = data.displayText +  score.ToString("n0");
		if (data.onPass != null)
		{
			OnPassedText = data.onPass;
		}

		transform.rotation = Quaternion.Euler(0, 90, 0);
		IsLocalUser = data.isLocalUser;
        cachedData = data;
	}

    /// <summary>
    /// Default no-op lets Update call it without a null check; Initialize replaces it only with a
    /// non-null callback.
    /// </summary>
    public System.Action OnPassedText = () => { };

	private void Update()
	{
		Player player = GameState.Instance().mPlayer;
		if (player != null)
		{
			float offset = 0;
			offset = CalculatePositionOffset(player);
			if(offset != prevOffset)
			{
				// Fires only on a frame where the offset goes from zero or positive to negative,
				// so each overtaking fires once. Falling behind and overtaking again fires again.
				if(offset < 0 && prevOffset >= 0)
				{
					OnPassedText();
				}
			}

			Vector3 pos = GameState.Instance().mPlayerStartPoint.position;

			if( Mathf.Abs(transform.position.x - player.transform.position.x) < DIST_TO_APPEAR)
			{
				timer += Time.deltaTime;
				myRenderer.enabled = true;
			}
			else 
			{
				myRenderer.enabled = false;
			}
			// The timer only grows while in range, so alpha reaches full after 1.5 s of visible
			// time, and Lerp clamps it there.
			textMesh.color = Color.Lerp(Color.clear, Color.white, timer / FADE_TIME);
			pos.z = player.transform.position.z;
			pos.y = HEIGHT;
			pos.x = player.transform.position.x + offset;
			// Each frame moves a lerpSpeed * deltaTime fraction of the remaining distance, easing
			// rather than snapping.
			transform.position = Vector3.Lerp(transform.position, pos, lerpSpeed * Time.deltaTime);
			prevOffset = offset;
		}

	}

	/// <summary>
	/// Converts the score gap into world distance. Example: marker score 12000, player score 10000,
	/// 2 points per distance and both multipliers 1 give 2000 / 2 = 1000 units ahead. Once the
	/// player passes 12000, the result turns negative.
	/// </summary>
	private float CalculatePositionOffset(Player player)
	{
		long scoreDiff = score - player.Score();
		float pointsPerUnit = player.mPointsPerDistance * player.StatsLogic().GetScoreMultiplier(player.Stats()) * player.roundStats.multiplier;


		return scoreDiff / pointsPerUnit;
	}

    public void UpdateScore(long newScore)
    {
        cachedData.score = newScore;
        Initialize(cachedData);
    }

}
