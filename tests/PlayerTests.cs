/*
 * Checks the player's movement: walk and run speeds, jump height, the dash and its
 * once-per-landing rule, the gravity flip, spikes and the life pickup. Peak is the helper that
 * samples the highest y after a jump input.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    static SpriteRenderer Sprite => Player.GetComponent<SpriteRenderer>();

    [Fact]
    public void WalkAndRunAccelerateToTheirSpeedAndLettingGoOrTurningBrakes()
    {
        Play("Level1");
        var particles = Player.GetComponentInChildren<ParticleSystem>();
        // 30 frames of right input reach the walk speed of 4, with the sprite unflipped and no
        // particles. Adding Run reaches 7 and starts the particles.
        Run("30 Horizontal=1");
        Assert.Equal(4, PlayerVelocity.x, 3);
        Assert.False(Sprite.flipX);
        Assert.True(particles.isStopped);
        Run("30 Horizontal=1 Run");
        Assert.Equal(7, PlayerVelocity.x, 3);
        Assert.True(particles.isPlaying);

        // One frame of left input at speed 7 leaves 6, a brake rather than a reversal, and flips
        // the sprite at once.
        Run("1 Horizontal=-1");
        Assert.Equal(6, PlayerVelocity.x, 3);
        Assert.True(Sprite.flipX);
        Run("30");
        Assert.Equal(0, PlayerVelocity.x);
        Assert.True(particles.isStopped);
    }

    static float Peak(string hold)
    {
        // Starts from the current y and samples only the 60 frames after the hold, not the frames
        // during it.
        float peak = PlayerAt.y;
        Run(hold);
        for (int i = 0; i < 60; ++i)
        {
            Run("1");
            peak = Mathf.Max(peak, PlayerAt.y);
        }
        return peak;
    }

    [Fact]
    public void JumpRisesHigherTheLongerItIsHeldButNotFromTheAirNorThroughTheCeiling()
    {
        Play("Level1");
        PlacePlayer(9);
        Run("1 Jump");
        Assert.Equal(8, PlayerVelocity.y);
        Assert.Equal("jump", LastEffect);
        Run("5");
        // Jump pressed again 6 frames after take-off does not restore the speed of 8, so there is
        // no air jump.
        Run("1 Jump");
        Assert.True(PlayerVelocity.y < 8);
        Run("60");

        float tap = Peak("1 Jump");
        float held = Peak("20 Jump");
        // A jump held for 20 frames must peak more than 1.5 higher than a one-frame tap.
        Assert.True(held > tap + 1.5f);

        PlacePlayer(0);
        // From the spawn, with jump held for 16 frames, the player is already falling and never
        // got above y 2.5, where the flipped player stands in the gravity test.
        Run("16 Jump");
        Assert.True(PlayerVelocity.y < 0);
        Assert.True(PlayerAt.y <= 2.5f);
    }

    [Fact]
    public void DashCoversExactlyItsDistanceOnceUntilLandingAndAWallOrADeathEndsIt()
    {
        Play("Level2");
        Run("2 Action");
        Assert.Equal("dash", LastEffect);
        Assert.Contains(Object.FindObjectsOfType<SpriteRenderer>(), image => image.gameObject.name == "PersistentImage");
        Run("20");
        // Exactly 4 units after one dash; the upward dash below, from y 0.5 to 4.5, covers the
        // same 4.
        Assert.Equal(4, PlayerAt.x);
        Run("20");
        Assert.DoesNotContain(Object.FindObjectsOfType<SpriteRenderer>(), image => image.gameObject.name == "PersistentImage");

        PlacePlayer(10);
        Run("1 Action Vertical=1");
        Run("8 Vertical=1");
        Assert.Equal(4.5f, PlayerAt.y);
        Run("1 Action Horizontal=-1");
        // A second dash before landing is refused: the x velocity stays above -5.
        Assert.True(PlayerVelocity.x > -5);
        Run("60");

        PlacePlayer(14.2f);
        Run("1 Action Horizontal=1");
        Run("20");
        // The dash right from 14.2 stops at 15 with zero velocity.
        Assert.Equal(15, PlayerAt.x, 2);
        Assert.Equal(Vector2.zero, PlayerVelocity);

        PlacePlayer(6);
        Run("1 Action Horizontal=-1");
        Run("3");
        // Dying 3 frames into a dash ends it: 200 frames later the player is at (10, 0.5), not
        // further along the dash.
        Player.PlayerDie();
        Run("200");
        Assert.Equal(new Vector3(10, 0.5f, 0), PlayerAt);
    }

    [Fact]
    public void ActionOnTheGroundFlipsGravityAndTheSpriteButNotInTheAir()
    {
        Play("Level1");
        Run("1 Action");
        Run("30");
        // Action on the ground at the spawn flips gravity: the player ends at y 2.5 upside down,
        // and a second Action brings it back.
        Assert.Equal(2.5f, PlayerAt.y, 3);
        Assert.Equal(180, Sprite.transform.eulerAngles.z);
        Run("1 Action");
        Run("40");
        Assert.Equal(0.5f, PlayerAt.y, 3);
        Assert.Equal(0, Sprite.transform.eulerAngles.z);

        Run("1 Jump");
        Run("3");
        // Action three frames after a jump, while in the air, changes nothing.
        Run("1 Action");
        Run("60");
        Assert.Equal(0.5f, PlayerAt.y, 3);
        Assert.Equal(0, Sprite.transform.eulerAngles.z);

        Run("1 Action");
        Run("30");
        // With the dash turned on and the player on the ceiling, Action with a direction dashes
        // into the enemy instead of flipping, and the sprite stays turned.
        Player.dashEnabled = true;
        PlacePlayer(9, 4);
        Find<EnnemyController>().transform.position = new Vector3(11, 4, 0);
        Run("1 Action Horizontal=1");
        Assert.Equal(180, Sprite.transform.eulerAngles.z);
        Run("40");
        Assert.Equal("enemy-death", LastEffect);
        Assert.Equal(180, Sprite.transform.eulerAngles.z);
    }

    [Fact]
    public void SpikesHurtUntilTheHitEndsAndTheLastHealthPointKills()
    {
        Play("Level1");
        PlacePlayer(11.5f);
        Run("20 Horizontal=1");
        // The first touch costs one point. The next 30 frames against the spikes cost nothing, and
        // only the later frames take the second and third points.
        Assert.Equal(2, Health);
        Assert.Equal("damage", LastEffect);
        Run("30 Horizontal=1");
        Assert.Equal(2, Health);
        Run("30 Horizontal=1");
        Assert.Equal(1, Health);
        Run("50 Horizontal=1");
        Assert.Equal(0, Health);
        Assert.Equal("death", Music);
    }

    [Fact]
    public void OnlyArmedSpikeFacesHurt()
    {
        Play("Level1");
        var spikes = Find<BlockSpike>();
        // With the top face unarmed, standing on it for 30 frames leaves health at 3; arming it
        // costs a point within 2 frames.
        spikes.UpSpike = false;
        PlacePlayer(13, 1.6f);
        Run("30");
        Assert.Equal(3, Health);
        spikes.UpSpike = true;
        Run("2");
        Assert.Equal(2, Health);

        PlacePlayer(14.5f);
        spikes.RightSpike = false;
        Run("80 Horizontal=-1");
        Assert.Equal(2, Health);
    }

    [Fact]
    public void LifePickupAddsAnIconAndComesBackAfterARestart()
    {
        Play("Level1");
        var life = GameObject.FindGameObjectWithTag(GameUtils.TAG_LIFE);
        PlacePlayer(3);
        Run("20 Jump");
        Assert.Equal(4, Health);
        Assert.Equal("life", LastEffect);
        // The pickup is hidden and its collider turned off rather than destroyed, so the restart
        // can show it again.
        Assert.False(life.GetComponent<BoxCollider2D>().enabled);
        Assert.False(life.GetComponent<SpriteRenderer>().enabled);

        PlacePlayer(31, -4.4f);
        Run("130");
        Assert.Equal(3, Health);
        Assert.True(life.GetComponent<BoxCollider2D>().enabled);
        Assert.True(life.GetComponent<SpriteRenderer>().enabled);
    }
}
