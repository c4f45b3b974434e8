/*
 * Drives camera post-processing from game events: a player death turns color grading on, a level
 * clear flashes bloom to intensity 2 and fades it to zero, and game start or disabling turns both
 * off again. Awake picks the profile, cloning it when cloneProfile is set. OnEnable subscribes to
 * GameEvents, and the handlers run the effects as restartable coroutines.
 */
using UnityEngine.PostProcessing;
using UnityEngine;
using System.Collections;

public class GoatPostProcessing : MonoBehaviour
{
    // Public

    public bool cloneProfile;

    // Private

    private PostProcessingProfile postProcessProfile;

    // MonoBehaviour

    void Awake()
    {
        PostProcessingBehaviour profileComponent = GetComponent<PostProcessingBehaviour>();
        if (cloneProfile && profileComponent.profile != null)
        {
            // Instantiate copies the profile asset, so the edits below change only this camera's
            // copy.
            postProcessProfile = Instantiate(profileComponent.profile);
            profileComponent.profile = postProcessProfile;
        }
        else
        {
            postProcessProfile = profileComponent.profile;
        }
    }

    void OnEnable()
    {
        GameEvents.OnGameStart += OnGameStart;
        GameEvents.OnPlayerDie += OnPlayerDie;
        GameEvents.OnLevelClear += OnLevelClear;

        // If there is no profile, setting enabled to false makes Unity call OnDisable, which
        // removes the subscriptions added just above.
        if (postProcessProfile == null)
        {
            enabled = false;
            return;
        }
    }

    void OnDisable()
    {
        GameEvents.OnGameStart -= OnGameStart;
        GameEvents.OnPlayerDie -= OnPlayerDie;
        GameEvents.OnLevelClear -= OnLevelClear;

        // OnEnable turns a component without a profile off, and then there is nothing to reset.
        if (postProcessProfile != null)
            ResetCameraEffects();
    }

    // Messages handling

    void OnGameStart()
    { 
        ResetCameraEffects(); 
    }

    void ResetCameraEffects()
    {
        postProcessProfile.colorGrading.enabled = false;

        // The settings are copied out, changed, and written back for the change to take effect.
        BloomModel.Settings bloom = postProcessProfile.bloom.settings;
        bloom.bloom.intensity = 0;
        postProcessProfile.bloom.settings = bloom;
        postProcessProfile.bloom.enabled = false;
    }

    void OnPlayerDie()
    {
        // Stopping the coroutine by name first means a repeated event restarts the effect instead
        // of running two at once.
        StopCoroutine("PlayerDieEffect");
        StartCoroutine("PlayerDieEffect");
    }

    IEnumerator PlayerDieEffect()
    {
        postProcessProfile.colorGrading.enabled = true;
        yield return null;
    }

    void OnLevelClear()
    {
        StopCoroutine("LevelClearEffect");
        StartCoroutine("LevelClearEffect");
    }

    IEnumerator LevelClearEffect()
    {
        postProcessProfile.bloom.enabled = true;
        BloomModel.Settings bloom = postProcessProfile.bloom.settings;
        bloom.bloom.intensity = 2;
        postProcessProfile.bloom.settings = bloom;

        while (bloom.bloom.intensity > 0)
        {
            // The intensity drops by 2 per second, so starting from 2 it reaches zero in about one
            // second, and the last step can end slightly below zero.
            bloom.bloom.intensity -= 2 * Time.deltaTime;
            postProcessProfile.bloom.settings = bloom;
            yield return null;
        }
    }
}
