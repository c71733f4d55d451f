/*
 * Plays the game's music through two AudioSources that Init adds at runtime. The first source
 * carries the menu, intro, stage, sundown, pre-round and game-over tracks, and the second plays
 * the post-stage clip once. Each source's volume is its fade multiplier times the user volume
 * times DefaultMusicVolume, and FadeMusic coroutines change the multiplier over time. After
 * NextStageLogic caches the spawn manager, Update follows the player across grid chunks and
 * PlayerPassedGridSubdivision switches to the stage melody when the stage changes. Once the
 * sundown track starts, most of these switches are skipped until StartRound clears the flag.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class StageMelodyInfo
{
    public AudioClip mMusicTrack;
}

public class MusicGenerator : MonoBehaviour
{
    private const float PLAYER_HOVER_HEIGHT = 10f;

    public float DefaultMusicVolume = 0.4f;

    // Sound Sources
    public AudioClip IntroTrack;
    public StageMelodyInfo[] allStageMelodyInfo;
    public AudioClip menuLoopSound = null;
    public AudioClip PostStageTrack;
    public AudioClip PreRoundTrack;
    public AudioClip mSundownMusic;
    public float mSunDownMusicSunAngle;

    /// <summary>
    /// Set by NotifySunAngle and cleared only by StartRound; while set, stage melodies, the
    /// pre-round and post-stage tracks and the jump duck are skipped.
    /// </summary>
    private bool bSundownMusic;

    public int NoteSequenceLength;
    public int ChunkSubdivisions;
    public int RandomNoteFrequency;

    // Debug
    public bool DebugDisplay;

    // Internal State
    private AudioClip[] ProceduralToneSequence;
    private int CurrentStage;
    private int BeatCount;


    // track transitions
    public float UserMusicVolume = 1f;
    public float SFXVolume = 1f;
    /// <summary>
    /// Fade multipliers in 0..1 for the first and second source, combined in UpdateSourceVolumes;
    /// for example 0.2 × user 1 × default 0.4 gives a source volume of 0.08.
    /// </summary>
    private float MusicVolumeTarget1 = 1f;
    private float MusicVolumeTarget2 = 1f;


    private bool initialized = false;


    // Sources
    private AudioSource source;
    private bool source1Paused;
    private AudioSource source2;
    private bool source2Paused;

    // Grid calc usage
    private WorldSpawnManager mSpawnManager;
    private Vector3 mLastPlayerPos;

    /// <summary>
    /// Deferred initialization. Call when GameState is ready.
    /// </summary>
    public void Init()
    {
        // Makes repeated calls harmless, since SetGameState calls this every time and EndStage(-1)
        // calls it too; methods such as StopAll and PlayerDied use the sources directly and need
        // Init to have run first.
        if (!initialized)
        {
            source = gameObject.AddComponent<AudioSource>();
            source2 = gameObject.AddComponent<AudioSource>();

            source.priority = 0;
            source2.priority = 0;

            // SetSfxVolume drives AudioListener.volume, so the music sources opt out of it and are
            // scaled only by their own volume.
            source.ignoreListenerVolume = true;
            source2.ignoreListenerVolume = true;

			GameOptions options = GameState.Instance ().mOptions;
            SetMusicVolume(options.mMusicVolume);
            SetSfxVolume(options.mSfXVolume);

            initialized = true;
        }
    }

    public void SetGameState(CurrentGameState state)
    {
        Init();

        if (state == CurrentGameState.GS_LaunchScreen)
        {
            // The menu loop starts silent and fades up to 0.2 over five seconds.
            source.clip = menuLoopSound;
            MusicVolumeTarget1 = 0;
            UpdateSourceVolumes();
            source.loop = true;
            source.Play();
            FadeMusic(.2f, 5f);
        }

        if (state == CurrentGameState.GS_Playing)
        {

        }

        // In any state other than playing or game over, both sources fade to zero over half a
        // second.
        if(state != CurrentGameState.GS_Playing && state != CurrentGameState.GS_GameOver)
        {
            FadeMusic(0f, .5f, 2);
            FadeMusic(0f, .5f, 1);
        }
    }

    public void Destroy()
    {
        StopAll();
        Object.Destroy(gameObject);
    }

    public void StopAll()
    {
        if(source.isPlaying)
            source.Stop();

        if (source2.isPlaying)
            source2.Stop();

        StopAllCoroutines();
    }

    public void NotifySunAngle(float angle)
    {
        // The sundown track starts only once per round, the first time the angle passes the
        // threshold.
        if(!bSundownMusic && angle > mSunDownMusicSunAngle && source.clip != mSundownMusic)
        {
            bSundownMusic = true;
            StartCoroutine(TransitionToSunDown());
        }
    }

    private IEnumerator TransitionToSunDown()
    {
        // Both sources fade out over one second before the clip is swapped, and the new clip then
        // fades back in over one second.
        FadeMusic(0f, 1, 1);
        FadeMusic(0f, 1, 2);

        yield return new WaitForSeconds(1);

        source.clip = mSundownMusic;
        source.Play();
        FadeMusic(1f, 1);
    }

    void Update()
    {
        if (mSpawnManager)
        {
            // Chunk progress calc
            Player player = GameState.Instance().mPlayer;
            if (!player)
                return;

            float chunkSize = SpawnPatternUtils.mGridSize;
            // Truncating the x position finds the chunk; with a grid size of 100 and x = 250 this
            // gives chunk 2, a chunk start of 200 and 50 units into the chunk.
            int currentChunk = (int)((player.transform.position.x / chunkSize));
            float chunkStart = (currentChunk*chunkSize);

            ProcessPlayerMovement(mLastPlayerPos, player.transform.position, player.transform.position.x-chunkStart, chunkSize);
            mLastPlayerPos = player.transform.position;
        }
    }

    void UpdateSourceVolumes()
    {
        source.volume = MusicVolumeTarget1 * UserMusicVolume * DefaultMusicVolume;
        source2.volume = MusicVolumeTarget2 * UserMusicVolume * DefaultMusicVolume;
    }
    
    void FadeMusic(float targetVolume, float fadeTime, int sourceIndex = 1)
    {
        StartCoroutine(FadeMusicInternal(targetVolume, fadeTime, sourceIndex));
    }

    /// <summary>
    /// The fade starts from the multiplier's value when the coroutine begins and moves linearly,
    /// one step per frame. Fading from 1 to 0.3 over 0.5 s reaches 0.65 after 0.25 s. A newer fade
    /// does not cancel an older one on the same source, so fades that overlap each write the
    /// multiplier every frame.
    /// </summary>
    IEnumerator FadeMusicInternal(float targetVolume, float fadeTime, int sourceIndex)
    {
        float start = MusicVolumeTarget1;

        if (sourceIndex == 2)
        {
            start = MusicVolumeTarget2;
        }

        float timeLeft = fadeTime;

        while (timeLeft > 0)
        {
            timeLeft = Mathf.Max(0, timeLeft - Time.deltaTime);
            float volume = Mathf.Lerp(start, targetVolume, (fadeTime - timeLeft) / fadeTime);
            if (sourceIndex == 1)
            {
                MusicVolumeTarget1 = volume;
            }
            else
                MusicVolumeTarget2 = volume;

            UpdateSourceVolumes();
            

            yield return new WaitForEndOfFrame();
        }

        // The last loop step already reaches targetVolume, so this matters only when fadeTime is
        // zero or less and the loop never runs; in that case only source 1 is set.
        if (sourceIndex == 1)
        {
            MusicVolumeTarget1 = targetVolume;
        }

        UpdateSourceVolumes();
        yield break;
    }

    public void EndStage(int stageNum)
    {
        if (stageNum == -1)
        {
            Init();
        }

        BeatCount = 0;
        // Started by name, so it can be stopped by name.
        StartCoroutine("NextStageLogic", stageNum + 1);
	}

    IEnumerator NextStageLogic(int newStage)
    {
        WorldDefinition worldDef = WorldDef();
        // Waits each frame until the game is in the playing state.
        while (GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
        {
            yield return new WaitForEndOfFrame();
        }

		//	Cache Grid System
        if (!mSpawnManager)
        {
            mSpawnManager = GameState.Instance().SpawnManager();
        }

        // Cancels a pending jump fade-back; this works because PlayerJumped also starts
        // HandleJumpMusic by name.
        StopCoroutine("HandleJumpMusic");
        
        if (!worldDef.overrideMusic)
        {
            // After the first stage, source 1 fades out while, half a second later, the post-stage
            // clip plays once on source 2 at full fade.
            if (PostStageTrack && newStage > 0 && !bSundownMusic)
            {
                FadeMusic(0f, 1f);
                yield return new WaitForSeconds(0.5f);
                MusicVolumeTarget2 = 1f;
                UpdateSourceVolumes();
                source2.PlayOneShot(PostStageTrack);	 // play one shot so it doesn't last
            }


            yield return new WaitForSeconds(.5f);
			Player p = GameState.Instance().mPlayer;
            if (!p)
                yield break;

            CharacterController c = p.GetComponent<CharacterController>();

            float gridSize = mSpawnManager.GridSize();
            if (PreRoundTrack)
            {
                float length = PreRoundTrack.length;
                while (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing && c != null)
                {
                    float vel = c.velocity.x;

					int currentChunk = (int)((p.transform.position.x / gridSize));
					float chunkStart = (currentChunk*gridSize);
					float distIntoChunk = (p.transform.position.x-chunkStart);

                    // The stage progress is negative before the stage starts, so negating it gives
                    // the chunks left. With grid size 100, progress -3 and 40 units into the
                    // chunk, the distance is 2·100 + 60 = 260; at 20 units/s that is 13 s, so a 15
                    // s pre-round clip would start now.
                    int ChunksToStageStart = -mSpawnManager.GetStageGridProgress();
                    float distToStageStart = ((ChunksToStageStart - 1) * gridSize) + (gridSize - distIntoChunk);
                    float timeToStageStart = distToStageStart / vel;

                    if (timeToStageStart < length)
                    {
                        if (!bSundownMusic)
                        {
                            source.clip = PreRoundTrack;
                            MusicVolumeTarget1 = 1f;
                            UpdateSourceVolumes();
                            source.loop = false;
                            source.Play();
                            UpdateSourceVolumes();
                        }

						// The player is given the estimated seconds left until the stage starts.
						GameState.Instance().mPlayer.BeginStageMessage (timeToStageStart);
                        break;
                    }
                    else if (distToStageStart < 0)
                    {
                        break;
                    }

                    yield return null;
                }
            }
        }
    }

    public void PlayerDied()
    {
		// The game-over clip replaces whatever source 1 was playing and loops at full fade.
		source.clip = GameState.Instance().mAudio_GameOver;
        source.loop = true;
        MusicVolumeTarget1 = 1f;
        UpdateSourceVolumes();
        source.Play();
    }

    public void PlayerJumped()
    {
        if (!bSundownMusic)
        {
            FadeMusic(.3f, .5f, 1);
            StartCoroutine("HandleJumpMusic");
        }
    }
    
    IEnumerator HandleJumpMusic()
    {
        // After a jump ducks the music to 0.3, this waits at least half a second, then each frame
        // until the player drops to the hover height, and restores full volume only if play is
        // still going on.
        Player p = GameState.Instance().mPlayer;
        yield return new WaitForSeconds(0.5f);
        while (p.transform.position.y > PLAYER_HOVER_HEIGHT)
        {
            yield return null;
        }

		if (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
            FadeMusic(1f, .5f, 1);
    }

    public void StartRound()
    {
        bSundownMusic = false;
        // Resetting the last position makes the first movement delta start from the spawn point.
        mLastPlayerPos = GameState.Instance().mPlayerStartPoint.position;
        WorldDefinition worldDef = WorldDef();

        if (!worldDef.overrideMusic)
        {
            // The intro loop fades from silence to 0.2 over five seconds while source 2 fades out;
            // worlds that override the music instead fade their library clip up to 1 over two
            // seconds.
            source.clip = IntroTrack;
            MusicVolumeTarget1 = 0;
            UpdateSourceVolumes();
            source.loop = true;
            source.Play();
            FadeMusic(.2f, 5f);
            FadeMusic(0, 1, 2);
        }
        else
        {
            MusicVolumeTarget1 = 0;
            UpdateSourceVolumes();
            source.clip = GameState.Instance().mAssetLibrary.FindMusicClip(worldDef.overrideMusicId);
            source.loop = true;
            source.Play();
            FadeMusic(1, 2f);
        }
    }

    public void PlayerStartedSpeedPowerup()
    {
    }

    public void PlayerEndingSpeedPowerup()
    {
    }


    public void ProcessPlayerMovement(Vector3 frameStartPos, Vector3 frameEndPos, float chunkStartDist, float chunkSize)
    {
        float subdivisionLength = chunkSize / ChunkSubdivisions;

        // Positions are negated and shifted by chunkStartDist, and then subdivision indices are
        // truncated toward zero. With a subdivision length of 25 and chunkStartDist 26, going from
        // x 223 to 226 gives -249 → -9 and -252 → -10, so a crossing is reported.
        float startPos = -frameStartPos.x - chunkStartDist;
        float endPos = -frameEndPos.x - chunkStartDist;
        int startSubDivision = (int)(startPos / subdivisionLength);
        int endSubDivision = (int)(endPos / subdivisionLength);

        if (startSubDivision != endSubDivision || (startPos < 0 && endPos > 0))
        {
            PlayerPassedGridSubdivision(endSubDivision);
        }
    }


    public void SetMusicVolume(float v)
    {
        UserMusicVolume = v;
        UpdateSourceVolumes();
    }

    public void SetSfxVolume(float v)
    {
        // A slider value of 1 gives 0.75, which is applied to both the listener and NGUI.
        SFXVolume = v * 0.75f;	// this volume is so overpowering because there are so many SFX 
        
        AudioListener.volume = SFXVolume;
        NGUITools.soundVolume = SFXVolume;
    }

    public void PlayerPassedGridSubdivision(int subDiv)
    {
        WorldDefinition worldDef = WorldDef();
        if (worldDef != null && worldDef.overrideMusic)
        {
            return;
        }

        int stageChunkProgress = mSpawnManager.GetStageGridProgress();

        if (GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
        {
            return;
        }

		int currentStage = GameState.Instance().mPlayer.Stage();

        // The melody changes only at or after the stage start, either on the stage's first chunk
        // when nothing is playing or when the player's stage number differs from the cached one.
        // The fade multiplier is set to 1 even when sundown blocks the clip change.
        if (stageChunkProgress >= 0 && ((stageChunkProgress == 0 && !source.isPlaying) || CurrentStage != currentStage))
        {
            MusicVolumeTarget1 = 1f;
            UpdateSourceVolumes();
            CurrentStage = currentStage;

            if (allStageMelodyInfo.Length > 0 && !bSundownMusic)
            {
                // The melody index wraps around, so stage 5 with three entries plays entry 2.
                int index = CurrentStage % allStageMelodyInfo.Length;

                StageMelodyInfo info = allStageMelodyInfo[index];

                AudioClip stageMusic = info.mMusicTrack;

                if (stageMusic)
                {
                    source.GetComponent<AudioSource>().clip = stageMusic;
                    source.loop = true;
                    source.Play();
                }
            }
        }

        if (DebugDisplay)
        {
            // Shows BeatCount, which EndStage resets to zero.
            GameState.Instance().mPlayer.SetPlayerMessage("beat: " + BeatCount, -1);
        }
    }

    private WorldDefinition WorldDef()
    {
        WorldDefinition worldDef = GameState.Instance().worldDef;
        return worldDef;
    }
    public void PlayOneShotFX(AudioClip clip, AudioSource source, float volume = 1.0f)
    {
        // The volume is applied twice, once on the source and once as the one-shot scale. For
        // example, volume 0.5 with SFXVolume 0.75 sets the source to 0.375 and plays the clip at
        // half of that.
        source.volume = volume * SFXVolume;
        source.PlayOneShot(clip, volume);
    }
}
