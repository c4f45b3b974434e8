/*
 * Runs Title, Level1 and Level2 through whole flows: the title buttons, the fade-in and countdown,
 * time-out and death with the reset that follows, the checkpoint, level clear, pause, the camera,
 * and the post-processing profile each camera gets.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

public class LevelTests : GameTest
{
    [Fact]
    public void TitlePlaysItsMusicThenPlayLoadsTheFirstLevelAndQuitGameEnds()
    {
        Boot("Title");
        var music = Find<TitleScreenController>().GetComponent<AudioSource>();
        Assert.True(music.isPlaying);
        Assert.Equal("title", music.clip.name);
        // Scene is read right after the click, so the load has taken effect by the end of that
        // command.
        Run("click Play");
        Assert.Equal("Level1", Scene);

        Boot("Title");
        Run("click QuitGame");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void LevelFadesInWithThePlayerAtTheSpawnThenTheTimerCountsDown()
    {
        Boot("Level1");
        // After one frame the player is at the spawn with 3 health, and the transition image is
        // almost opaque.
        Run("1");
        Assert.Equal(new Vector3(0, 0.5f, 0), PlayerAt);
        Assert.Equal(3, Health);
        Assert.Equal("level", Music);
        Assert.True(Sound.isPlaying);
        Assert.Equal("100", Manager.timeLeftUI.text);
        Assert.True(Manager.transitionImage.color.a > 0.95f);

        // 46 frames in, the fade still runs and the timer has not moved. By 56 frames the image is
        // clear, and 50 frames after that the timer shows 99.
        Run("45");
        Assert.True(Manager.transitionImage.color.a > 0);
        Assert.Equal("100", Manager.timeLeftUI.text);
        Run("10");
        Assert.True(Manager.transitionImage.color.a <= 0);
        Run("50");
        Assert.Equal("99", Manager.timeLeftUI.text);
    }

    [Fact]
    public void HurryUpPlaysOnceAtTwentySecondsAndTimeOutKillsAndRestarts()
    {
        Play("Level1");
        RunUntil(() => LastEffect == "hurry-up");
        Assert.Equal("20", Manager.timeLeftUI.text);
        // After a jump and 100 more frames, jump is still the last effect, so hurry-up did not
        // play again.
        Run("1 Jump");
        Run("100");
        Assert.Equal("jump", LastEffect);

        RunUntil(() => Music == "death");
        Assert.Equal("0", Manager.timeLeftUI.text);
        Run("40");
        Assert.True(PlayerAt.y > 5);
        // 150 frames after time-out the level has restarted, with a full timer and the player at
        // the spawn.
        Run("110");
        Assert.Equal("level", Music);
        Assert.Equal("100", Manager.timeLeftUI.text);
        Assert.Equal(new Vector3(0, 0.5f, 0), PlayerAt);
    }

    [Fact]
    public void DeathAreaKillsThenTheLevelIsResetAroundThePlayerAtTheSpawn()
    {
        Play("Level1");
        // Five frames at this spot bring the death music and turn colour grading on.
        PlacePlayer(31, -4.4f);
        Run("5");
        Assert.Equal("death", Music);
        Assert.True(Profile.colorGrading.enabled);
        float fallFrom = PlayerAt.y;
        Run("20");
        Assert.True(PlayerAt.y < fallFrom - 1.5f);
        Run("75");
        // The level keeps running until the reset: the platform has left its start at x 28.
        Assert.NotEqual(28f, Find<PlatformMovable>().transform.position.x);

        // 120 frames after the death the level is reset: player, health, platform, enemy, colour
        // grading and music are all back.
        Run("20");
        Assert.Equal(new Vector3(0, 0.5f, 0), PlayerAt);
        Assert.Equal(3, Health);
        Assert.Equal(new Vector3(28, -0.25f, 0), Find<PlatformMovable>().transform.position);
        Assert.Equal(new Vector3(20, 0.5f, 0), Find<EnnemyController>().transform.position);
        Assert.False(Profile.colorGrading.enabled);
        Assert.Equal("level", Music);
    }

    [Fact]
    public void SecondDeathIsIgnored()
    {
        Play("Level1");
        int deaths = 0;
        System.Action count = () => deaths++;
        GameEvents.OnPlayerDie += count;
        try
        {
            // Two direct PlayerDie calls and a fall into the death area must raise OnPlayerDie
            // only once.
            Player.PlayerDie(true);
            Player.PlayerDie(false);
            PlacePlayer(31, -5);
            Run("5");
        }
        finally
        {
            // Removed in finally so that the counter does not stay on the event for later tests.
            GameEvents.OnPlayerDie -= count;
        }
        Assert.Equal(1, deaths);
    }

    [Fact]
    public void CheckpointIsEnabledOnceAndLaterRestartsStartThere()
    {
        Play("Level1");
        var checkpoint = Find<Checkpoint>();
        PlacePlayer(9);
        Run("15 Horizontal=1");
        Assert.True(checkpoint.GetComponent<Animator>().GetBool("Enabled"));
        Assert.True(checkpoint.GetComponentInChildren<ParticleSystem>().isPlaying);

        PlacePlayer(31, -4.4f);
        Run("130");
        // The restart after a death puts the player at the checkpoint's x 10, not at the spawn's x
        // 0.
        Assert.Equal(new Vector3(10, 0.5f, 0), PlayerAt);
    }

    [Fact]
    public void LevelClearPlaysItsMusicAndFlashThenLoadsTheNextScene()
    {
        Play("Level1");
        PlacePlayer(38);
        RunUntil(() => Music == "clear", "1 Horizontal=1", 100);
        Assert.True(Profile.bloom.enabled);
        // settings is a struct, so each read gives a copy; these asserts only read it.
        Assert.True(Profile.bloom.settings.bloom.intensity > 1.9f);
        // The bloom flash fades: it is still above zero 40 frames later and down to zero or below
        // by 60.
        Run("40");
        Assert.True(Profile.bloom.settings.bloom.intensity > 0);
        Run("20");
        Assert.True(Profile.bloom.settings.bloom.intensity <= 0);
        Run("100");
        Assert.Equal(40, PlayerAt.x, 1);
        Run("200");
        // 360 frames after the clear, Level2 is loaded with bloom intensity at 0.
        Assert.Equal("Level2", Scene);
        Assert.Equal(0, Profile.bloom.settings.bloom.intensity);
    }

    [Fact]
    public void PauseFreezesTimeUntilCancelAndItsButtonsRestartOrQuit()
    {
        Play("Level1");
        Run("1 Cancel");
        Assert.True(Manager.menu.activeSelf);
        Assert.Equal(0, Time.timeScale);
        string timer = Manager.timeLeftUI.text;
        float time = Time.time;
        // 100 frames of holding right while paused change neither the timer, Time.time nor the
        // player's x.
        Run("100 Horizontal=1");
        Assert.Equal(timer, Manager.timeLeftUI.text);
        Assert.Equal(time, Time.time);
        Assert.Equal(0, PlayerAt.x);
        Run("1 Cancel");
        Assert.False(Manager.menu.activeSelf);
        Assert.Equal(1, Time.timeScale);

        Run("1");
        Run("1 Cancel");
        var paused = Manager;
        // RestartLevel clicked while paused destroys the old manager and reloads Level1. Time
        // scale is back to 1, though it was 0 at the click.
        Run("click RestartLevel");
        Assert.True(paused == null);
        Assert.Equal("Level1", Scene);
        Assert.Equal(1, Time.timeScale);
        Assert.False(Manager.menu.activeSelf);

        Run("1 Cancel");
        Run("click QuitGame");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void CameraFollowsInXCatchesUpOutOfItsLaneAndStopsAtDeath()
    {
        Play("Level1");
        PlacePlayer(9);
        Run("1 Jump");
        Run("5 Jump");
        // Six frames into a jump from x 9, the camera sits 2 ahead of the player in x, at z -10
        // and still at y 0.5.
        Assert.Equal(PlayerAt.x + 2, CameraAt.x);
        Assert.Equal(-10, CameraAt.z);
        Assert.Equal(0.5f, CameraAt.y);
        Run("9 Jump");
        Run("14");
        Assert.True(CameraAt.y > 0.5f);

        PlacePlayer(31, -4.4f);
        Run("3");
        // Three frames after the player enters the death area the camera stops, and it stays put
        // for 30 more frames.
        Vector3 stopped = CameraAt;
        Run("30");
        Assert.Equal(stopped, CameraAt);
        Run("120");
        // After the restart the camera is at the spawn's x 0 plus the offset of 2.
        Assert.Equal(2, CameraAt.x);
    }

    [Fact]
    public void ClonedProfileTakesTheChangesAndTheSharedOneStaysAsItWas()
    {
        Play("Level2");
        // The camera's profile is a separate object from Scenes.Profile, so the colour grading a
        // death turns on shows only in the camera's profile.
        Assert.NotSame(Scenes.Profile, Profile);
        PlacePlayer(31, -4.4f);
        Run("5");
        Assert.True(Profile.colorGrading.enabled);
        Assert.False(Scenes.Profile.colorGrading.enabled);
    }

    [Fact]
    public void CameraEffectsWithoutAProfileTurnThemselvesOffQuietly()
    {
        Play("Level1");
        var errors = new System.IO.StringWriter();
        var stderr = System.Console.Error;
        System.Console.SetError(errors);
        try
        {
            // A new camera with a PostProcessingBehaviour whose profile was never set.
            var camera = new GameObject("Camera");
            camera.AddComponent<PostProcessingBehaviour>();
            Assert.False(camera.AddComponent<GoatPostProcessing>().enabled);
        }
        finally
        {
            System.Console.SetError(stderr);
        }
        // Console.Error is swapped for a writer and restored in finally; nothing may have been
        // written to it.
        Assert.Empty(errors.ToString());
    }
}
