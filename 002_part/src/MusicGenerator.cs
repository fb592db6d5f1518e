/*
 * Plays the game's background music through two AudioSources that Init adds once: the first
 * carries looping or timed tracks (intro, stage melody, pre-round, sundown, game over), and the
 * second plays post-stage one-shots. Each source's volume is its fade target times the user music
 * volume times DefaultMusicVolume; FadeMusic coroutines move the fade targets frame by frame and
 * UpdateSourceVolumes applies them. Callers drive it through game state changes, stage ends,
 * jumps, death and sun angle updates, while Update turns the player's x position into grid
 * subdivision crossings that can switch the stage melody. Init must run before other members touch
 * the sources; SetGameState and EndStage(-1) call it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Serializable lets the allStageMelodyInfo array be edited in the Unity inspector.
/// </summary>
[System.Serializable]
public class StageMelodyInfo
{
    public AudioClip mMusicTrack;
}

public class MusicGenerator : MonoBehaviour
{
    public AudioClip IntroTrack;
    public AudioClip PostStageTrack;
    public AudioClip PreRoundTrack;
    public int NoteSequenceLength;
    /// <summary>
    /// Number of equal slices each grid cell is cut into; ProcessPlayerMovement divides the cell
    /// size by it.
    /// </summary>
    public int ChunkSubdivisions;
    public int RandomNoteFrequency;
    public bool DebugDisplay;

    AudioClip[] ProceduralToneSequence;
    private int CurrentStage = 0;
    /// <summary>
    /// Reset by EndStage and shown when DebugDisplay is on.
    /// </summary>
    private int BeatCount = 0;
    /// <summary>
    /// Guards Init so the two AudioSources are added only once, however often Init is called.
    /// </summary>
    private bool initialized = false;
    private AudioSource source;
    /// <summary>
    /// The paused flags record which sources SetPaused actually paused, so unpausing resumes only
    /// those.
    /// </summary>
    private bool source1Paused;
    private AudioSource source2;
    private bool source2Paused;
	public float DefaultMusicVolume = 0.5f;
	public float UserMusicVolume = 1.0f;
	/// <summary>
	/// Mirrored into AudioListener.volume; the music sources ignore the listener volume, so this
	/// scales only other sounds.
	/// </summary>
	public float SFXVolume = 1.0f;

    private WorldSpawnManager mSpawnManager;
    /// <summary>
    /// Set by StartRound and passed by Update as the frame start position.
    /// </summary>
    private Vector3 mLastPlayerPos;

    /// <summary>
    /// Indexed by stage modulo its length, so with 3 entries stage 4 reuses entry 1.
    /// </summary>
    public StageMelodyInfo[] allStageMelodyInfo;
    public AudioClip mSundownMusic;
    /// <summary>
    /// Once the reported sun angle exceeds this, the sundown track replaces the stage music.
    /// </summary>
    public float mSunDownMusicSunAngle;


    /// <summary>
    /// Fade multipliers for the first and second source, moved between 0 and 1 by the fade
    /// coroutines.
    /// </summary>
    private float MusicVolumeTarget1 = 1.0f;
    private float MusicVolumeTarget2 = 1.0f;

    /// <summary>
    /// Set only in NotifySunAngle and never cleared in this class; while true, stage logic, jump
    /// dips and melody switches do nothing.
    /// </summary>
    private bool bSundownMusic = false;


    public void Init()
    {
        if( !initialized )
        {
            // Update does nothing until this is cached.
            mSpawnManager = GameState.Instance().SpawnManager();
            source = gameObject.AddComponent<AudioSource>();
            source2 = gameObject.AddComponent<AudioSource>();
            // Ignoring listener volume keeps SetSfxVolume's AudioListener.volume from scaling the
            // music.
            source.ignoreListenerVolume = true;
            source2.ignoreListenerVolume = true;

            GameOptions options = GameState.Instance().mOptions;
            SetMusicVolume( options.mMusicVolume );
            SetSfxVolume( options.mSfXVolume );

            initialized = true;
        }       
    }

    public void SetGameState( CurrentGameState state )
    {
        Init();
        if( state == CurrentGameState.GS_IntroScreen )
        {
            // The intro starts at fade target 0 and rises to 0.2 over 5 seconds; with user volume
            // 1 and default 0.5 it ends at 0.1.
            source.clip = IntroTrack;
            MusicVolumeTarget1 = 0;
            UpdateSourceVolumes();
            source.loop = true;
            source.Play();
            FadeMusic( 0.2f, 5.0f );
        }
        if( state == CurrentGameState.GS_Playing )
        {
            // Silences the music on entering play; stage melodies are started later by
            // PlayerPassedGridSubdivision.
            FadeMusic( 0.0f, 1.0f );
        }
        if( state == CurrentGameState.GS_GameOver )
        {
            FadeMusic( 0.0f, 0.5f );
        }
    }

    public void SetPaused( bool bPaused )
    {
        if( bPaused )
        {
            // Cleared first so a pause from an earlier call does not resume a source that was
            // stopped since.
            source1Paused = false;
            source2Paused = false;

            if( source.isPlaying )
            {
                source.Pause();
                source1Paused = true;
            }

            if( source2.isPlaying )
            {
                source2.Pause();
                source2Paused = true;
            }

        }
        else
        {
            if( source1Paused )
            {
                source.Play();
            }
            if( source2Paused )
            {
                source2.Play();
            }
        }
    }

    public void Destroy()
    {
        if( source.isPlaying )
        {
            source.Stop();
        }
        if( source2.isPlaying )
        {
            source2.Stop();
        }
        // Both sources are stopped before the object is destroyed 0.1 seconds later.
        Destroy( gameObject, 0.1f );
    }

    public void NotifySunAngle( float angle )
    {
        if( bSundownMusic == false && angle > mSunDownMusicSunAngle )
        {
            // The clip check and the flag together make the switch happen once.
            if( source.clip != mSundownMusic )
            {
                bSundownMusic = true;
                // Works because EndStage starts NextStageLogic by name; a coroutine started by
                // IEnumerator cannot be stopped this way.
                StopCoroutine( "NextStageLogic" );
                StartCoroutine( TransitionToSunDown() );
            }
        }
    }

    IEnumerator TransitionToSunDown()
    {
        // Both sources fade to 0 over 0.5 seconds, the wait matches that fade, then the sundown
        // clip loops and fades back in.
        FadeMusic( 0.0f, 0.5f );
        FadeMusic( 0.0f, 0.5f, 2 );
        yield return new WaitForSeconds( 0.5f );
        source.clip = mSundownMusic;
        source.loop = true;
        source.Play();
        FadeMusic( 1.0f, 0.5f );        
    }

    void Update()
    {
        if (mSpawnManager)
        {
            Player player = GameState.Instance().mPlayer;
            float gridSize = mSpawnManager.mGridSize;
            // Example with gridSize 100: x 250 gives chunk 2, chunkStart 200, distance 50; x -250
            // truncates to chunk -2, chunkStart -200, distance -50.
            int currentChunk = (int)(player.transform.position.x / gridSize);
            float chunkStart = currentChunk * gridSize;
            ProcessPlayerMovement(mLastPlayerPos, player.transform.position, player.transform.position.x - chunkStart, gridSize);           
        }

    }

    void UpdateSourceVolumes()
    {
        // Example: fade target 1, user volume 1 and default 0.5 give 0.5.
        source.volume = MusicVolumeTarget1 * UserMusicVolume * DefaultMusicVolume;
        source2.volume = MusicVolumeTarget2 * UserMusicVolume * DefaultMusicVolume;
    }

    private void FadeMusic( float targetVolume, float fadeTime, int sourceIndex = 1 )
    {
        StartCoroutine( FadeMusicInternal( targetVolume, fadeTime, sourceIndex ) );
    }

    /// <summary>
    /// Two fades on the same source run side by side and both write the same target each frame.
    /// Example: fading from 1 to 0.3 over 0.5 seconds, after 0.1 seconds the fraction is 0.2 and
    /// the target is 0.86.
    /// </summary>
    private IEnumerator FadeMusicInternal( float targetVolume, float fadeTime, int sourceIndex )
    {
        float start = MusicVolumeTarget1;
        if( sourceIndex == 2 )
        {
            start = MusicVolumeTarget2;
        }
        float timeLeft = fadeTime;
        // A fadeTime of 0 skips the loop entirely.
        while( timeLeft > 0 )
        {
            // Clamping at 0 makes the last step's fraction exactly 1.
            timeLeft = Mathf.Max( 0, timeLeft - Time.deltaTime );
            float volume = Mathf.Lerp( start, targetVolume, ( fadeTime - timeLeft ) / fadeTime );

            if( sourceIndex == 1 )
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
        if( sourceIndex == 1 )
        {
            MusicVolumeTarget1 = targetVolume;
        }
        UpdateSourceVolumes();
    
    }

    public void EndStage( int stageNum )
    {
        // -1 marks play before the first stage, so newStage becomes 0 and no post-stage track
        // plays.
        if( stageNum == -1 )
        {
            Init();
        }
        BeatCount = 0;
        StartCoroutine( "NextStageLogic", stageNum + 1 );
    }

    private IEnumerator NextStageLogic( int newStage )
    {
        // Waits until play begins before choosing any music.
        while( GameState.Instance().mCurrentState != CurrentGameState.GS_Playing )
        {
            yield return new WaitForEndOfFrame();
        }

        // Sundown may have started during the wait.
        if( bSundownMusic )
        {
            yield break;
        }

        // Only after a finished stage: the first source fades out over 1 second, and halfway
        // through the post-stage one-shot starts on the second source at full fade target.
        if( PostStageTrack && newStage > 0 )
        {
            FadeMusic( 0.0f, 1.0f );
            yield return new WaitForSeconds( 0.5f );
            if( PostStageTrack )
            {
                MusicVolumeTarget2 = 1.0f;
                UpdateSourceVolumes();
                source2.PlayOneShot( PostStageTrack );
            }
        }

        Player player = GameState.Instance().mPlayer;
        CharacterController controller = player.GetComponent<CharacterController>();

        float gridSize = mSpawnManager.mGridSize;
        if( PreRoundTrack )
        {
            float trackLength = PreRoundTrack.length;
            while( GameState.Instance().mCurrentState == CurrentGameState.GS_Playing )
            {
                float velocity = controller.velocity.x;
                int currentChunk = (int)( player.transform.position.x / gridSize );
                float chunkStart = currentChunk * gridSize;
                float distIntoChunk = player.transform.position.x - chunkStart;
                // The negated stage grid progress is used as the number of chunks left to the
                // stage start.
                int ChunksToStageStart = -mSpawnManager.GetStageGridProgress();
                // Example: gridSize 100, 3 chunks left and 40 into the current chunk give 2 * 100
                // + 60 = 260; at velocity 20 that is 13 seconds.
                float distToStageStart = ( ChunksToStageStart - 1 ) * gridSize + ( gridSize - distIntoChunk );
                // Zero velocity gives infinity and waits; a negative time (moving away, or the start
                // passed) waits too.
                float timeToStageStart = distToStageStart / velocity;
                // Starts the pre-round track once the stage start is no further away in time than
                // the track's length, and tells the player how long remains.
                if( timeToStageStart >= 0 && timeToStageStart < trackLength )
                {                    
				    source.clip = PreRoundTrack;
                    MusicVolumeTarget1 = 1.0f;
                    UpdateSourceVolumes();
                    source.loop = false;
                    source.Play();
                    UpdateSourceVolumes();
                    GameState.Instance().mPlayer.BeginStageMessage( timeToStageStart );
					break;
                }

                // Polling ends once the stage start is behind the player.
                if( distToStageStart < 0 )
                {
                    break;
                }
                yield return new WaitForEndOfFrame();
            }
        }
    }

    public void PlayerDied()
    {        
        // The game over clip loops at full fade target on the first source.
        source.clip = GameState.Instance().mAudio_GameOver;
        source.loop = true;
        MusicVolumeTarget1 = 1.0f;
        UpdateSourceVolumes();
        source.Play();            
    }

    public void PlayerJumped()
    {
        if( bSundownMusic == false )
        {
            // Jumps dip the music to 0.3 over 0.5 seconds; HandleJumpMusic raises it again.
            FadeMusic( 0.3f, 0.5f );
            StartCoroutine( HandleJumpMusic() );
        }
    }

    private IEnumerator HandleJumpMusic()
    {
        Player player = GameState.Instance().mPlayer;
        // Waits 0.5 seconds, then until the player is at or below height 10, and restores full
        // volume only if still playing.
        yield return new WaitForSeconds( 0.5f );
        while ( player.transform.position.y > 10 )
        {
            yield return new WaitForEndOfFrame();
        }
        if (GameState.Instance().mCurrentState == CurrentGameState.GS_Playing)
        {
            FadeMusic(1.0f, 0.5f);
        }
    }

    public void StartRound()
    {
        Player player = GameState.Instance().mPlayer;
        // Baseline frame start position for subdivision crossing checks.
        mLastPlayerPos = player.transform.position;
    }

    public void PlayerStartedSpeedPowerup()
    {
    }

    public void PlayerEndingSpeedPowerup()
    {
    }

    public void ProcessPlayerMovement( Vector3 frameStartPos, Vector3 frameEndPos, float chunkStartDist, float chunkSize )
    {
        // Example with chunkSize 100 and 4 subdivisions: slices are 25 wide, so 30 gives slice 1
        // and 55 gives slice 2, and the change triggers a call.
        float subdivSize = chunkSize / ChunkSubdivisions;
        float subdivFrameStart = -frameStartPos.x - chunkStartDist;
        float subdivFrameEnd = -frameEndPos.x - chunkStartDist;
        int subdivStart = (int)(subdivFrameStart / subdivSize);
        int subdivEnd = (int)(subdivFrameEnd / subdivSize);

        // The sign test is needed because the int cast truncates toward zero: with slices 25 wide,
        // -10 and 10 both give slice 0.
        if (subdivStart != subdivEnd || ( subdivFrameStart < 0 && subdivFrameEnd > 0 ) )
        {
            PlayerPassedGridSubdivision(subdivEnd );
        }
    }

    public void SetMusicVolume(float v)
    {
        UserMusicVolume = v;
        UpdateSourceVolumes();
    }

    public void SetSfxVolume(float v)
    {
        SFXVolume = v;
        // Sources that do not ignore listener volume are scaled by this, which excludes the two
        // music sources.
        AudioListener.volume = v;
    }

    public void PlayerPassedGridSubdivision( int subDiv )
    {
        // Read before the state checks, which only decide whether it is used.
        int subdivProgress = mSpawnManager.GetStageGridProgress();

        if (GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
        {
            return;
        }

        if (bSundownMusic)
        {
            return;
        }

        int playerStage = GameState.Instance().mPlayer.Stage();
            
        // Negative progress means the stage start is still ahead, so the melody is left alone.
        if( subdivProgress >= 0 )
        {
            // Restarts at the stage boundary if nothing plays, or whenever the player's stage
            // differs from the last one used.
            if ((subdivProgress == 0 && !source.isPlaying) || CurrentStage != playerStage )
            {
                MusicVolumeTarget1 = 1.0f;
                UpdateSourceVolumes();
                CurrentStage = playerStage;
                if ( allStageMelodyInfo.Length > 0)
                {
                    int stageIndex = CurrentStage % allStageMelodyInfo.Length;
                    StageMelodyInfo info = allStageMelodyInfo[stageIndex];
                    // An entry with no clip leaves whatever is already playing.
                    if ( info.mMusicTrack )
                    {
                        source.audio.clip = info.mMusicTrack;
                        source.loop = true;
                        source.Play();
                    }
                }
            }
        }


        if (DebugDisplay)
        {
            // Shows the beat counter as a player message.
            GameState.Instance().mPlayer.SetPlayerMessage("beat: " + BeatCount, -1, 0, false);
        }
    }

    /// <summary>
    /// The source parameter shadows the field, so this sets the volume of the source passed in,
    /// and the shot plays at that volume.
    /// </summary>
    public void PlayOneShotFX( AudioClip clip, AudioSource source, float volume = 1.0f )
    {
        source.volume = volume;
        source.PlayOneShot( clip );
    }

}
