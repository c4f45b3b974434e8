/*
 * Drives the Level2 boss through player placement and inputs, and checks its wake-up, dash hits,
 * red tint, death, move cycle and shots. NextShot is the helper the shot tests share: it waits for
 * a projectile that did not exist when it was called. That lets each shot test follow one shot
 * across frames while older shots are still flying.
 */
using System;
using UnityEngine;
using Xunit;

public class BossTests : GameTest
{
    /// <summary>
    /// Looked up again on each use, so it always reads the boss of the scene that is running now.
    /// </summary>
    static BossController Boss => Find<BossController>();

    static Projectile NextShot()
    {
        // Snapshot of the shots already alive; a later shot counts as new only if this array does
        // not hold it.
        var before = UnityEngine.Object.FindObjectsOfType<Projectile>();
        Projectile next = null;
        // The assignment inside the condition keeps the first new shot. If none appears within 600
        // frames, RunUntil's final assert fails the test.
        RunUntil(() => (next = Array.Find(UnityEngine.Object.FindObjectsOfType<Projectile>(), shot => Array.IndexOf(before, shot) < 0)) != null, "1", 600);
        return next;
    }

    [Fact]
    public void BossWakesNearThePlayerTakesDashesEnragesBelowFourAndItsDeathShowsTheGoal()
    {
        Play("Level2");
        var camera = Camera.main.GetComponent<CameraController>();
        // At x 37, eleven short of the boss at x 48, 50 frames are enough to switch music and
        // camera to the boss set while no goal exists yet.
        PlacePlayer(37);
        Run("50");
        Assert.Equal(new Vector3(48, 1, 0), Boss.transform.position);
        Assert.Equal("boss", Music);
        Assert.Same(Manager.bossCameraConf, camera.camConfig);
        Assert.Null(GameObject.FindGameObjectWithTag(GameUtils.TAG_GOAL));

        PlacePlayer(44);
        // A dash started rightward at x 44 must hit the boss: five frames later it has been pushed
        // left of 48 and its collider is off.
        Run("1 Action Horizontal=1");
        Run("5");
        Assert.True(Boss.transform.position.x < 48);
        Assert.False(Boss.GetComponent<BoxCollider2D>().enabled);
        Run("100");
        Assert.Equal(0.5f, PlayerAt.y, 2);
        // Back at x 5, far from the boss, music and camera return to the level set and the
        // collider comes back on.
        PlacePlayer(5);
        Run("30");
        Assert.Equal("level", Music);
        Assert.Same(Manager.levelCameraConf, camera.camConfig);
        Assert.True(Boss.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(Color.white, Boss.GetComponent<SpriteRenderer>().color);
        Boss.EnnemyHit();
        Run("60");
        Assert.Equal(new Color(159f / 255f, 0f, 0f), Boss.GetComponent<SpriteRenderer>().color);

        // Three more hits, four in all, kill the boss, play its death effect and spawn the goal.
        for (int hit = 0; hit < 3; ++hit)
        {
            Boss.EnnemyHit();
            Run("60");
        }
        Assert.True(Boss.IsDead());
        Assert.Equal("boss-death", LastEffect);
        Assert.NotNull(GameObject.FindGameObjectWithTag(GameUtils.TAG_GOAL));

        PlacePlayer(54);
        RunUntil(() => Scene == "Title", "1 Horizontal=1", 600);
    }

    [Fact]
    public void BossPatternsRunLeftThenUpThenRightThenDown()
    {
        Play("Level2");
        PlacePlayer(57);
        var moves = new System.Collections.Generic.List<Vector2>();
        // Logs only a change to a new non-zero velocity, so pauses and repeated frames drop out.
        // Because the list must match exactly, no fifth change, such as the cycle starting over,
        // may happen within 700 frames.
        for (int i = 0; i < 700; ++i)
        {
            Run("1");
            Vector2 velocity = Boss.GetComponent<Rigidbody2D>().velocity;
            if (velocity != Vector2.zero && (moves.Count == 0 || moves[moves.Count - 1] != velocity))
                moves.Add(velocity);
        }
        Assert.Equal(new[] { new Vector2(-4, 0), new Vector2(0, 1), new Vector2(2, 0), new Vector2(0, -1) }, moves);
    }

    [Fact]
    public void ShotsFlyTowardThePlayerBlinkAndVanishOnThePlayerOrPastTheirRange()
    {
        Play("Level2");
        PlacePlayer(57);
        var shot = NextShot();
        // Positive x because the player at 57 is to the right of the boss at 48.
        Assert.Equal(new Vector2(5, 0), shot.speed);
        var sprite = shot.GetComponentInChildren<SpriteRenderer>();
        Color first = sprite.color;
        float startX = shot.transform.position.x;
        Run("8");
        Assert.NotEqual(first, sprite.color);
        // 5 units per second over 8 frames giving 0.8 holds only if each frame advances 0.02 s.
        Assert.Equal(startX + 0.8f, shot.transform.position.x, 3);
        Run("8");
        Assert.Equal(first, sprite.color);

        // Three units ahead in its path, the player takes the hit. The shot then compares equal to
        // null as a destroyed object, and health drops from 3 to 2.
        PlacePlayer(shot.transform.position.x + 3);
        Run("40");
        Assert.True(shot == null);
        Assert.Equal(2, Health);
        Assert.Equal("damage", LastEffect);

        shot = NextShot();
        // A shot that hits nothing still exists 115 frames after it appeared and is gone by 125.
        Run("115");
        Assert.True(shot != null);
        Run("10");
        Assert.True(shot == null);
    }

    [Fact]
    public void ShotsTurnTowardAPlayerOnTheOtherSide()
    {
        Play("Level2");
        PlacePlayer(57);
        Run("50");
        PlacePlayer(25);
        // Moved to x 25, left of the boss, so the next shot flies at -5.
        Assert.Equal(new Vector2(-5, 0), NextShot().speed);
    }

    [Fact]
    public void DashThroughAShotDestroysItAndGivesTheDashBack()
    {
        Play("Level2");
        PlacePlayer(57);
        var shot = NextShot();
        // Three units right of the shot and at its height, so the dash left crosses it.
        PlacePlayer(shot.transform.position.x + 3, shot.transform.position.y);
        Run("1 Action Horizontal=-1");
        Run("5 Horizontal=-1");
        Assert.True(shot == null);
        // Health stays at 3 and the velocity is zero: crossing the shot ends the dash without
        // damage.
        Assert.Equal(3, Health);
        Assert.Equal(Vector2.zero, PlayerVelocity);
        // The very next dash already runs at -40, so the dash is available again.
        Run("1 Action Horizontal=-1");
        Assert.Equal(-40, PlayerVelocity.x);
    }
}
