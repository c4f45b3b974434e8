/*
 * Covers the moving platform, the patrolling enemy, the example wheel and the material cache, each
 * read back from live objects after running frames.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

public class WorldTests : GameTest
{
    [Fact]
    public void PlatformGoesToItsEndAndBackCarriesThePlayerAndIsResetAfterARestart()
    {
        Play("Level1");
        var platform = Find<PlatformMovable>().transform;
        float farthest = 0;
        for (int i = 0; i < 150; ++i)
        {
            Run("1");
            // Tracks the farthest x over 150 frames. Starting from 28, it must reach between 32
            // and 32.1 and be heading back by the end.
            farthest = Mathf.Max(farthest, platform.position.x);
        }
        Assert.InRange(farthest, 32f, 32.1f);
        Assert.True(platform.position.x < farthest);

        // Placed on the platform, the player moves with it for 60 frames, matching its x to one
        // decimal and resting at y 0.5.
        PlacePlayer(platform.position.x);
        Run("60");
        Assert.Equal(platform.position.x, PlayerAt.x, 1);
        Assert.Equal(0.5f, PlayerAt.y, 2);

        PlacePlayer(31, -4.4f);
        Run("130");
        Assert.Equal(new Vector3(28, -0.25f, 0), platform.position);
    }

    [Fact]
    public void EnemyPatrolsBetweenWallsOrCeilingAndFloorHurtsOnContactDiesToADashAndComesBack()
    {
        Play("Level2");
        var enemy = Find<EnnemyController>();
        // The lowest and highest the enemy gets on one axis over some frames.
        (float, float) Reach(int frames, System.Func<Vector3, float> axis)
        {
            // The starting position counts, so least and most are defined even when frames is 0.
            float least = axis(enemy.transform.position), most = least;
            for (int i = 0; i < frames; ++i)
            {
                Run("1");
                least = Mathf.Min(least, axis(enemy.transform.position));
                most = Mathf.Max(most, axis(enemy.transform.position));
            }
            return (least, most);
        }

        var (least, most) = Reach(300, position => position.x);
        Assert.Equal(17, least, 1);
        Assert.Equal(23, most, 1);

        PlacePlayer(17);
        RunUntil(() => Health < 3, "1", 300);
        Assert.Equal("damage", LastEffect);

        Run("60");
        // Waits until the enemy is less than 2.5 to the player's right and moving left, so a dash
        // right meets it head-on.
        RunUntil(() => enemy.transform.position.x - PlayerAt.x < 2.5f && enemy.GetComponent<Rigidbody2D>().velocity.x < 0, "1", 500);
        Run("1 Action Horizontal=1");
        Run("3");
        Assert.False(enemy.GetComponent<BoxCollider2D>().enabled);
        Assert.True(enemy.GetComponent<Animator>().GetBool("Dead"));
        Assert.Equal("enemy-death", LastEffect);
        // The kill ends the dash and leaves the player at zero velocity; 150 frames later the
        // enemy is alive again.
        Assert.Equal(Vector2.zero, PlayerVelocity);
        Run("150");
        Assert.True(enemy.GetComponent<BoxCollider2D>().enabled);
        Assert.False(enemy.GetComponent<Animator>().GetBool("Dead"));

        enemy.verticalMovement = true;
        // Switched to vertical movement at (5, 1.5), the enemy then runs between 0.5 and 2.5.
        enemy.transform.position = new Vector3(5, 1.5f, 0);
        (least, most) = Reach(75, position => position.y);
        Assert.Equal(0.5f, least, 1);
        Assert.Equal(2.5f, most, 1);
    }

    [Fact]
    public void WheelSpinsWithTheArrowsAndItsMotionAmountIsClamped()
    {
        Boot("Wheel");
        var wheel = Find<ExampleWheelController>();
        var material = wheel.motionVectorRenderer.material;
        int motion = Shader.PropertyToID("_MotionAmount");
        Run("10 UpArrow");
        // 10 frames of UpArrow give an angular x velocity of -10 and a motion amount of 0.1. At
        // that rate 30 frames would pass 0.25, so an exact 0.25 shows the clamp.
        Assert.Equal(-10, wheel.GetComponent<Rigidbody>().angularVelocity.x, 3);
        Assert.Equal(0.1f, material.GetFloat(motion), 3);
        Run("20 UpArrow");
        Assert.Equal(0.25f, material.GetFloat(motion));
        Run("50 DownArrow");
        Assert.Equal(-0.2f, material.GetFloat(motion), 3);
    }

    [Fact]
    public void MaterialFactoryKeepsOneMaterialPerShaderAndDisposeDestroysThem()
    {
        Shader.Add("Hidden/Post FX/Uber Shader");
        var factory = new MaterialFactory();
        // Hidden/Post FX/Uber Shader gives the name PostFX - Uber Shader, and a second Get returns
        // the same material.
        var material = factory.Get("Hidden/Post FX/Uber Shader");
        Assert.Equal("PostFX - Uber Shader", material.name);
        Assert.Equal(HideFlags.DontSave, material.hideFlags);
        Assert.Same(material, factory.Get("Hidden/Post FX/Uber Shader"));

        // An unregistered shader name throws. The failure is not kept: once the name is
        // registered, Get works.
        Assert.Throws<System.ArgumentException>(() => factory.Get("Hidden/Post FX/Later"));
        Shader.Add("Hidden/Post FX/Later");
        Assert.Equal("PostFX - Later", factory.Get("Hidden/Post FX/Later").name);

        factory.Dispose();
        Assert.True(material == null);
        // Dispose destroys the cached material, and a Get afterwards returns a new one.
        Assert.NotSame(material, factory.Get("Hidden/Post FX/Uber Shader"));
    }
}
