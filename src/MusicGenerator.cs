/*
 * Plays the game's music through two AudioSources that Init adds. The first plays the menu, intro,
 * stage melody, sundown, pre-round and game-over clips; the second plays the post-stage clip as a
 * one-shot. Each source's volume is its fade target times UserMusicVolume times
 * DefaultMusicVolume, and UpdateSourceVolumes recomputes it whenever a factor changes. Fades are
 * coroutines that step a target once per frame. Once NextStageLogic has cached the spawn manager,
 * Update tracks the player's x and calls PlayerPassedGridSubdivision at each crossed subdivision,
 * which switches the stage melody when the stage number changes.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// One entry in the melody list, which is cycled by stage number.
/// </summary>
[Serializable]
public class StageMelodyInfo
{
    public AudioClip	mMusicTrack;
}

public class MusicGenerator : MonoBehaviour {

    public AudioClip    IntroTrack;
    public AudioClip    menuLoopSound;
    public AudioClip    PostStageTrack;
    public AudioClip    PreRoundTrack;

    public int NoteSequenceLength;
    /// <summary>
    /// How many equal segments each grid chunk is split into by ProcessPlayerMovement.
    /// </summary>
    public int ChunkSubdivisions;
    public int RandomNoteFrequency;
    
    public bool DebugDisplay = false;

    public float DefaultMusicVolume = 0.4f;
	public float UserMusicVolume	= 1.0f;
	public float SFXVolume			= 1.0f;

    private AudioClip[] ProceduralToneSequence;

    int CurrentStage = 0;

    private int BeatCount = 0;

    private bool initialized = false;

    // Two audio sources to play layers of music at once
    AudioSource source;
    bool source1Paused = false;
    AudioSource source2;
    bool source2Paused = false;

	/// <summary>
	/// Fade targets for the two sources, normally from 0 to 1, multiplied into the final volumes.
	/// </summary>
	float MusicVolumeTarget1						= 1.0f;
	float MusicVolumeTarget2						= 1.0f;

	WorldSpawnManager mSpawnManager	= null;
	Vector3 mLastPlayerPos;


    //stage melody info
    public StageMelodyInfo[]					allStageMelodyInfo;

	public AudioClip							mSundownMusic;
	/// <summary>
	/// Sun angle above which the sundown clip takes over. bSundownMusic latches once it starts;
	/// StartRound clears it. While it is set, jump dips, the post-stage clip, the pre-round clip
	/// and stage melody changes are skipped.
	/// </summary>
	public float								mSunDownMusicSunAngle;
	bool										bSundownMusic			= false;

    // Use this for initialization
    public void Init()
    {
        // Runs only once. Both sources ignore listener volume, so music is not scaled by
        // AudioListener.volume, which SetSfxVolume sets for effects.
        if (!initialized)
        {
			//setup audio sources
			source = gameObject.AddComponent<AudioSource>();
			source2 = gameObject.AddComponent<AudioSource>();
		
			source.priority = 0;
			source2.priority = 0;
			source.ignoreListenerVolume = true;
			source2.ignoreListenerVolume = true;

            GameOptions options = GameState.Instance().mOptions;
			SetMusicVolume(options.mMusicVolume);
			SetSfxVolume(options.mSfXVolume);

            initialized = true;
        }

    }

    public void SetGameState(CurrentGameState state)
    {
        Init();

        //we only need to start menu muzak in the menu screen.
        if (state == CurrentGameState.GS_TitleScreen)
        {
            // The menu loop starts at a target of 0, and source 1 fades up to 0.2 over 5 seconds.
            source.clip = menuLoopSound;
			MusicVolumeTarget1 = 0.0f;
			UpdateSourceVolumes();
            source.loop = true;
            source.Play();
			FadeMusic(0.2f, 5);
        }

        // This check also passes for the title screen, so it runs in that state too.
        if (state != CurrentGameState.GS_Playing && state != CurrentGameState.GS_GameOver)
        {
            FadeMusic(0.0f, 0.5f, 0);
            FadeMusic(0.0f, 0.5f, 1);
        }
    }

	public void Destroy()
    {
        StopAll();
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Also stops every coroutine on this component, which cancels running fades, stage logic and
    /// jump handling.
    /// </summary>
    public void StopAll()
    {
        if (source.isPlaying)
            source.Stop();

        if (source2.isPlaying)
            source2.Stop();

        StopAllCoroutines();
    }


	public void NotifySunAngle(float angle)
	{
		// Fires once per round, unless source 1 is already playing the sundown clip.
		if(!bSundownMusic && angle > mSunDownMusicSunAngle && (source.clip != mSundownMusic) )
		{
			bSundownMusic = true;
			StartCoroutine(TransitionToSunDown());
		}
	}

	//======================================================================================
	IEnumerator TransitionToSunDown()
	{
		// Fades both sources down, waits 1 second, then swaps source 1 to the sundown clip and
		// fades it up to full. The loop setting is left as the previous clip had it.
		FadeMusic(0.0f, 1.0f, 1);
		FadeMusic(0.0f, 1.0f, 2);
		yield return new WaitForSeconds(1.0f);
		source.clip = mSundownMusic;
		source.Play();
		FadeMusic(1.0f, 1.0f);
	}


    //======================================================================================
    // Update is called once per frame
    void Update()
    {
		if (mSpawnManager)
		{
			Player player = GameState.Instance().mPlayer;
			if (player == null)
			{
				return;
			}

			float	gridSize = SpawnPatternUtils.mGridSize;
			// Snaps the player's x down to a multiple of the grid size. Example: grid size 100 and
			// x 250 give 200.
			float gridStart = ((int)((player.transform.position.x) / gridSize)) * gridSize;
			ProcessPlayerMovement(mLastPlayerPos, player.transform.position, gridStart, gridSize);
			mLastPlayerPos = player.transform.position;
		}
    }


	void UpdateSourceVolumes()
	{
		// Example: target 0.2, user volume 1 and default 0.4 give a source volume of 0.08.
		source.volume = MusicVolumeTarget1 * UserMusicVolume * DefaultMusicVolume;
		source2.volume = MusicVolumeTarget2 * UserMusicVolume * DefaultMusicVolume;
	}


	

    /// <summary>
    /// Targets source 1 unless told otherwise. A new fade does not cancel an earlier one on the
    /// same source; each running fade writes its target every frame.
    /// </summary>
    void FadeMusic(float targetVolume, float fadeTime, int sourceIndex = 1)
    {
		StartCoroutine(FadeMusicInternal(targetVolume, fadeTime, sourceIndex));
    }

	IEnumerator FadeMusicInternal(float targetVolume, float fadeTime, int sourceIndex)
	{
		float start = MusicVolumeTarget1;
		if (sourceIndex == 2)
		{
			start = MusicVolumeTarget2;
		}

		float timeLeft = fadeTime;
		while (timeLeft > 0.0f)
		{
			timeLeft = Mathf.Max(0.0f, timeLeft - Time.deltaTime);

			// Lerps from the value at the start of the fade. Example: fadeTime 0.5 is halfway
			// after 0.25 seconds. A fadeTime of 0 skips the loop.
			float volume = Mathf.Lerp(start, targetVolume, ((fadeTime - timeLeft) / fadeTime));
			if (sourceIndex == 1)
			{
				MusicVolumeTarget1 = volume;
			}
			else
			{
				MusicVolumeTarget2 = volume;
			}
			UpdateSourceVolumes();
			yield return new WaitForEndOfFrame();
		}

		if (sourceIndex == 1)
		{
			MusicVolumeTarget1 = targetVolume;
		}
		UpdateSourceVolumes();
	}


	//======================================================================================
    public void EndStage(int stageNum)
    {
        if (stageNum == -1)
            Init();

        BeatCount = 0;

        // Started by name, as a string, with the next stage number.
        StartCoroutine("NextStageLogic", stageNum + 1);
    }

	//======================================================================================
    IEnumerator NextStageLogic(int newStage)
    {
        // Waits until play resumes, caches the spawn manager, which turns on Update's tracking,
        // and may play the post-stage clip on source 2 after fading source 1. It then polls each
        // frame until the player is close enough to the next stage that the pre-round clip can
        // finish in time, plays that clip, and starts the player's stage message with the
        // estimated time.
        WorldDefinition worldDef = WorldDef();

		//wait until it's out the game over to do stuff
		while (GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
		{
			yield return new WaitForEndOfFrame();
		}
		
		//get the spawnmanager the first time it's needed
		if (!mSpawnManager)
		{
			mSpawnManager = GameState.Instance().SpawnManager();
		}
			
		//stop the jumping music if it's running
		StopCoroutine("HandleJumpMusic");
		if (!worldDef.overrideMusic)
		{

			if (PostStageTrack != null && newStage > 0 && !bSundownMusic)
			{
				FadeMusic(0.0f, 1.0f);
				yield return new WaitForSeconds(0.5f);
				MusicVolumeTarget2 = 1.0f;
				UpdateSourceVolumes();
				source2.PlayOneShot(PostStageTrack);
			}
				
			yield return new WaitForSeconds(0.5f);			//give the player a little blank space to breath


			Player player = GameState.Instance().mPlayer;
			if (player == null)
			{
				yield break;
			}

			CharacterController charController		= player.GetComponent<CharacterController>();

			float gridSize = mSpawnManager.GridSize();

			if (PreRoundTrack != null)
			{
				float preRoundClipDuration = PreRoundTrack.length;
				while (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing && charController != null)
				{
					float velocityX = charController.velocity.x;
					float gridStart = ((int)((player.transform.position.x) / gridSize)) * gridSize;
					float playerPosInGrid = player.transform.position.x - gridStart;
					// Distance to the next stage start from the stage grid progress and the
					// player's spot in the current cell. Example: progress -3, grid size 100 and
					// 40 units into the cell give (3 - 1) * 100 + 60 = 260.
					float distanceFromNextSubgrid = (-mSpawnManager.GetStageGridProgress() - 1) * gridSize + (gridSize - playerPosInGrid);

					float timeUntilStart = distanceFromNextSubgrid / velocityX;

					if (timeUntilStart < preRoundClipDuration)
					{
						if (!bSundownMusic)
						{
							source.clip = PreRoundTrack;
							MusicVolumeTarget1 = 1.0f;
							UpdateSourceVolumes();
							source.loop = false;
							source.Play();
							UpdateSourceVolumes();
						}
						GameState.Instance().mPlayer.BeginStageMessage(timeUntilStart);
						break;
					}

					// A negative distance means the point is already behind the player, so the
					// loop stops.
					if (distanceFromNextSubgrid < 0)
					{
						break;
					}
					yield return null;
				}
			}
		}
    }
	//======================================================================================
    public void PlayerDied()
    {
        // Loops the game-over clip on source 1 at a full target; this ignores the sundown latch.
        source.clip = GameState.Instance().mAudio_GameOver;
        source.loop = true;
		MusicVolumeTarget1 = 1.0f;
		UpdateSourceVolumes();
        source.Play();
    }

    public void PlayerJumped()
    {
		if(!bSundownMusic)
		{
			// Dips source 1 to 0.3 over 0.5 seconds. HandleJumpMusic then waits for the player to
			// drop to y 10 or below and fades back to full, but only if the game is still being
			// played.
			FadeMusic(0.3f, 0.5f);
			StartCoroutine("HandleJumpMusic");
		}
    }

	IEnumerator HandleJumpMusic()
	{
		Player player = GameState.Instance().mPlayer;
		yield return new WaitForSeconds(0.5f);
        
		if (player)
		{
			while (player != null && player.transform.position.y > 10f)
			{
				yield return null;
			}

			if (GameState.Instance() != null && GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
			{
				FadeMusic(1.0f, 0.5f);
			}
		}
	}

    public void StartRound()
    {
		// Clears the sundown latch and sets the last player position to the start point, so the
		// first Update does not see a jump from the previous round's position. Intro music fades
		// source 1 up to 0.2 and source 2 down; a world with override music plays its library
		// clip, fading up to 1 over 2 seconds.
		bSundownMusic = false;

		mLastPlayerPos = GameState.Instance().mPlayerStartPoint.position;

        WorldDefinition worldDef = WorldDef();
        if (!worldDef.overrideMusic)
        {
            source.clip = IntroTrack;
			MusicVolumeTarget1 = 0.0f;
			UpdateSourceVolumes();
            source.loop = true;
            source.Play();
			FadeMusic(0.2f, 5);

			FadeMusic(0.0f, 1.0f, 2);
        }
        else
        {
			MusicVolumeTarget1 = 0.0f;
			UpdateSourceVolumes();
            source.clip = GameState.Instance().mAssetLibrary.FindMusicClip(worldDef.overrideMusicId);
            source.loop = true;
            source.Play();
            FadeMusic(1.0f, 2.0f);
        }
    }


    public void PlayerStartedSpeedPowerup()
    {
    }

    public void PlayerEndingSpeedPowerup()
    {
    }

	//======================================================================================
    public void ProcessPlayerMovement(Vector3 frameStartPos, Vector3 frameEndPos,  float chunkStartDist, float chunkSize)
    {
        float segment = chunkSize / (float)ChunkSubdivisions;
		float startDist = frameStartPos.x - chunkStartDist;
		float endDist = frameEndPos.x - chunkStartDist;

        int startDistSubdiv = (int)(startDist / segment);
        int endDistSubdiv = (int)(endDist / segment);
        if (startDistSubdiv != endDistSubdiv || (startDist < 0 && endDist > 0))
        {
            PlayerPassedGridSubdivision(endDistSubdiv);
        }
    }

	//======================================================================================
	public void SetMusicVolume(float v)
    {
		UserMusicVolume = v;
		UpdateSourceVolumes();
    }

	//======================================================================================
	public void SetSfxVolume(float v)
    {
		// Stores 75% of the value, e.g. 1.0 becomes 0.75, then applies it to the global listener
		// and to NGUI sounds.
		SFXVolume = v;
		SFXVolume *= 0.75f;
		AudioListener.volume = SFXVolume;
		NGUITools.soundVolume = SFXVolume;
    }

    //======================================================================================
    public void PlayerPassedGridSubdivision(int subDiv)
    {
        WorldDefinition worldDef = WorldDef();
        if (worldDef != null && worldDef.overrideMusic)
            return;

        // Nothing happens for worlds with override music or outside play. With non-negative
        // progress, the melody is restarted when progress is 0 and source 1 is silent, or when the
        // stage number changes.
        int currProgress = mSpawnManager.GetStageGridProgress();

		if (GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
			return;

        int currentStage = GameState.Instance().mPlayer.Stage();
        if (currProgress >= 0)
        {
           
            if ((currProgress == 0 && !source.isPlaying) || CurrentStage != currentStage)
            {
				MusicVolumeTarget1 = 1.0f;
				UpdateSourceVolumes();
                CurrentStage = currentStage;
                if ( allStageMelodyInfo.Length > 0 && !bSundownMusic)
                {
                    //cycle through the melody array on stage change
                    int melodyArrayIndex = CurrentStage % allStageMelodyInfo.Length;
                    AudioClip stageMelody = allStageMelodyInfo[melodyArrayIndex].mMusicTrack;
                    if (stageMelody != null)
                    {
                        source.GetComponent<AudioSource>().clip = stageMelody;
                        source.loop = true;
                        source.Play();
                    }
                }
            }
            
        }

        if (DebugDisplay)
            GameState.Instance().mPlayer.SetPlayerMessage("beat: " + BeatCount);
    }

    WorldDefinition WorldDef()
    {
        return GameState.Instance().worldDef;
    }





	//===========================================================================
	public void PlayOneShotFX(AudioClip clip, AudioSource source, float volume = 1.0f)
	{
		// Sets the source to volume times SFXVolume and also passes volume as the one-shot scale,
		// so the clip plays at volume squared times SFXVolume. Example: 0.5 gives 0.25 times
		// SFXVolume.
		source.volume = volume * SFXVolume;
		source.PlayOneShot(clip, volume);
	}
}
