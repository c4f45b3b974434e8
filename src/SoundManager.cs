/*
 * Plays level, boss, death and level-clear music on one AudioSource, switching tracks in response
 * to GameEvents and public calls. One-shot effects play on the same source on top of the music.
 * Instance looks up the scene's SoundManager the first time it is needed and caches it.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    // Documentation: https://docs.unity3d.com/ScriptReference/

    // Components
    private AudioSource musicAudioSource; // https://docs.unity3d.com/ScriptReference/AudioSource.html

    // Misc variables
    private static SoundManager instance;

    [Header("Music Sounds")]
    public AudioClip levelMusic;
    public AudioClip bossMusic;
    public AudioClip playerDieMusic;
    public AudioClip hurryUpSound;
    public AudioClip levelClearMusic;

    private void Awake()
    {
        musicAudioSource = GetComponent<AudioSource>();
    }

    private void OnEnable()
    {
        GameEvents.OnGameStart += OnGameStart;
        GameEvents.OnPlayerDie += OnPlayerDie;
        GameEvents.OnLevelClear += OnLevelClear;
    }

    private void OnDisable()
    {
        GameEvents.OnGameStart -= OnGameStart;
        GameEvents.OnPlayerDie -= OnPlayerDie;
        GameEvents.OnLevelClear -= OnLevelClear;
    }

    public void OnHurryUp()
    {
        PlaySoundEffect(hurryUpSound);
    }

    public void OnGameStart()
    {
        PlayAudioClip(levelMusic);
    }

    /// <summary>
    /// The death and level-clear tracks are set to play once instead of looping.
    /// </summary>
    public void OnPlayerDie()
    {
        PlayAudioClip(playerDieMusic);
        musicAudioSource.loop = false;
    }

    public void OnLevelClear()
    {
        PlayAudioClip(levelClearMusic);
        musicAudioSource.loop = false;
    }

    public void StartBossBattle()
    {
        PlayAudioClip(bossMusic);
    }

    public void StopBossBattle()
    {
        PlayAudioClip(levelMusic);
    }

    /// <summary>
    /// The instance of the SoundManager
    /// </summary>
    public static SoundManager Instance
    {
        get
        {
            // Caches the first SoundManager found in the scene, and returns null if there is none.
            if (instance == null)
                instance = FindObjectOfType<SoundManager>();
            return instance;
        }
    }

    public void PlaySoundEffect(AudioClip clip, float soundLevel = 1f)
    {
        // One-shot clips play over the current music without replacing it.
        musicAudioSource.PlayOneShot(clip, soundLevel);
    }

    private void PlayAudioClip(AudioClip clip)
    {
        // Stops the current track before swapping clips, so the new clip starts from its
        // beginning.
        musicAudioSource.Stop();
        musicAudioSource.clip = clip;
        musicAudioSource.Play();
    }
}
