/*
 * Base for the game tests. It boots a registered scene with a fixed random seed, runs commands
 * through Program.Execute, and reads the player, sound, camera and scene back from the live
 * objects. Parallel runs are turned off because the engine keeps its state in static fields, such
 * as SceneManager's, which every test shares.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts a scene of the example and types commands into it, as the start does.</summary>
public abstract class GameTest
{
    protected static void Boot(string scene)
    {
        Scenes.Register();
        // Seed 1 makes each boot replay the same random sequence, so the tests' exact frame counts
        // stay valid.
        Random.InitState(1);
        Engine.Boot(scene);
    }

    /// <summary>A level once its fade-in has ended and the countdown runs.</summary>
    protected static void Play(string scene)
    {
        Boot(scene);
        // 60 frames get past the fade-in, which the fade test shows to be clear by frame 56.
        Run("60");
    }

    protected static void Run(string command)
    {
        // Any entry that Execute returns fails the test.
        Assert.Empty(Program.Execute(command));
    }

    /// <summary>Runs the command until done holds, failing after most frames.</summary>
    protected static void RunUntil(System.Func<bool> done, string command = "1", int most = 6000)
    {
        // done is checked before each command, so nothing runs if it already holds.
        for (int frame = 0; frame < most && !done(); ++frame)
            Run(command);
        Assert.True(done());
    }

    protected static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    protected static PlayerController Player => Find<PlayerController>();

    protected static Vector3 PlayerAt => Player.transform.position;

    protected static Vector2 PlayerVelocity => Player.GetComponent<Rigidbody2D>().velocity;

    protected static void PlacePlayer(float x, float y = 0.5f)
    {
        Player.transform.position = new Vector3(x, y, 0);
    }

    /// <summary>
    /// One child icon per health point.
    /// </summary>
    protected static int Health => Player.healthPanel.transform.childCount;

    protected static AudioSource Sound => SoundManager.Instance.GetComponent<AudioSource>();

    protected static string Music => Sound.clip.name;

    /// <summary>
    /// Null until some one-shot has played.
    /// </summary>
    protected static string LastEffect => Sound.lastOneShot == null ? null : Sound.lastOneShot.name;

    protected static GameManager Manager => Find<GameManager>();

    protected static Vector3 CameraAt => Camera.main.transform.position;

    protected static PostProcessingProfile Profile => Camera.main.GetComponent<PostProcessingBehaviour>().profile;

    protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
}
