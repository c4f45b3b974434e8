/*
 * Builds each scene in code. Register hands every builder in BuildOrder to SceneManager, which
 * calls it when that scene loads. The builders place objects through small helpers (Make, Block,
 * Trigger, Ui, Button) and set the scripts' fields as an inspector would. Level builds both
 * levels, with bossLevel adding the boss and its projectile template, enabling dash, disabling
 * gravity and setting cloneProfile. Each builder first empties Buttons, which Program.Click
 * searches, so only the new scene's buttons can be pressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's scenes in build order, built in code with the values a designer sets in the editor:
/// 0 Title, 1 Level1, 2 Level2, 3 Wheel.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Block puts every block on this layer, and the player's groundMask is 1 &lt;&lt; 8 = 256, a
    /// mask that selects exactly this layer.
    /// </summary>
    public const int GroundLayer = 8;

    /// <summary>The post-processing profile asset that the levels' cameras share.</summary>
    public static readonly PostProcessingProfile Profile = new PostProcessingProfile { name = "LevelProfile" };

    /// <summary>The current scene's buttons and the method each one calls.</summary>
    public static readonly List<(GameObject button, Action press)> Buttons = new List<(GameObject, Action)>();

    /// <summary>Each scene's name and builder, in build order.</summary>
    public static readonly (string name, Action build)[] BuildOrder =
    {
        ("Title", Title),
        ("Level1", () => Level(false, "Level2")),
        ("Level2", () => Level(true, "")),
        ("Wheel", Wheel),
    };

    /// <summary>
    /// Program calls this before Engine.Boot, which loads its first scene by name.
    /// </summary>
    public static void Register()
    {
        foreach (var (name, build) in BuildOrder)
            SceneManager.Register(name, build);
    }

    /// <summary>
    /// The position is set after SetParent, so x and y are world coordinates even for a child. The
    /// scale stays local: width and height stretch the unit-sized object.
    /// </summary>
    static GameObject Make(string name, float x, float y, Transform parent = null, float width = 1, float height = 1)
    {
        var obj = new GameObject(name);
        obj.transform.SetParent(parent);
        obj.transform.position = new Vector3(x, y, 0);
        obj.transform.localScale = new Vector3(width, height, 1);
        return obj;
    }

    static T Add<T>(GameObject obj) where T : Component => obj.AddComponent<T>();

    /// <summary>
    /// A solid box on the ground layer, centred at (x, y) and spanning width by height.
    /// </summary>
    static GameObject Block(string name, float x, float y, float width, float height)
    {
        var block = Make(name, x, y, null, width, height);
        block.layer = GroundLayer;
        Add<BoxCollider2D>(block);
        return block;
    }

    /// <summary>
    /// Sets the tag before adding the collider and marks the collider as a trigger, so it detects
    /// overlaps instead of blocking.
    /// </summary>
    static GameObject Trigger(string name, string tag, float x, float y, float width = 1, float height = 1)
    {
        var obj = Make(name, x, y, null, width, height);
        obj.tag = tag;
        Add<BoxCollider2D>(obj).isTrigger = true;
        return obj;
    }

    /// <summary>
    /// A named placeholder clip; the status line shows this name for the music and sfx.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name };

    /// <summary>
    /// Makes the "Hit" trigger send StopHitInvincibility to the object's scripts hitLength seconds
    /// after SetTrigger("Hit"): 0.5 s for the enemy, 1 s for the player and the boss.
    /// </summary>
    static Animator Animated(GameObject obj, float hitLength)
    {
        var animator = Add<Animator>(obj);
        animator.AddEvent("Hit", hitLength, "StopHitInvincibility");
        return animator;
    }

    /// <summary>
    /// UI objects get a RectTransform at creation; with no parent they stay at the root.
    /// </summary>
    static GameObject Ui(string name, Transform parent = null)
    {
        var obj = new GameObject(name, typeof(RectTransform));
        obj.transform.SetParent(parent);
        return obj;
    }

    /// <summary>
    /// No button component is added: Click invokes the stored press action directly, and the object
    /// only supplies the name and the active state.
    /// </summary>
    static void Button(string name, Transform parent, Action press)
    {
        Buttons.Add((Ui(name, parent), press));
    }

    static void Title()
    {
        // Empties the list so that buttons from the previous scene, whose objects are gone, cannot
        // be pressed.
        Buttons.Clear();
        var title = new GameObject("Title");
        Add<AudioSource>(title).loop = true;
        var controller = Add<TitleScreenController>(title);
        controller.music = Clip("title");
        controller.firstLevel = "Level1";
        var canvas = Ui("Canvas");
        // The method groups bind to this controller instance, so each press calls the title
        // controller built here.
        Button("Play", canvas.transform, controller.Play);
        Button("QuitGame", canvas.transform, controller.QuitGame);
    }

    /// <summary>
    /// Ground top at y 0 from x -3 to 27 and from 35 to 61, a ceiling (bottom y 3) over x -3..8,
    /// spawn 0, life pickup 3 (in the air), checkpoint 10, spikes 13, enemy 20 between walls at 16
    /// and 24, moving platform 28..32 over the gap with a death area below, then the goal at 40
    /// (Level1), or the boss at 48 and the goal at 56 (Level2).
    /// </summary>
    static void Level(bool bossLevel, string nextScene)
    {
        // Empties the list so that only this level's buttons remain.
        Buttons.Clear();
        var prefabs = new GameObject("Prefabs");
        // Templates go under this inactive object, which keeps them out of the active hierarchy
        // while scripts still hold references to them.
        prefabs.SetActive(false);

        // A block covers x ± width/2 and y ± height/2: for example, centre 12 and width 30 give x
        // -3..27, and centre -0.5 and height 1 give y -1..0.
        Block("GroundA", 12, -0.5f, 30, 1);
        Block("GroundB", 48, -0.5f, 26, 1);
        Block("Ceiling", 2.5f, 3.5f, 11, 1);
        // The walls cover x -4..-3 and 61..62 and y -1..11, closing both ends of the level.
        Block("WallLeft", -3.5f, 5, 1, 12);
        Block("WallRight", 61.5f, 5, 1, 12);
        // Each enemy wall is one unit standing on the ground (y 0..1), at x 15.5..16.5 and
        // 23.5..24.5.
        Block("EnemyWallLeft", 16, 0.5f, 1, 1);
        Block("EnemyWallRight", 24, 0.5f, 1, 1);
        // Spikes on the top, left and right sides, but none underneath, on the ground at x
        // 12.5..13.5.
        var spikes = Add<BlockSpike>(Block("Spikes", 13, 0.5f, 1, 1));
        spikes.UpSpike = true;
        spikes.LeftSpike = true;
        spikes.RightSpike = true;

        // A y of 0.5 rests a unit-high body on the ground top at 0; the player starts at the same
        // point.
        var spawn = Make("Spawn", 0, 0.5f);
        spawn.tag = GameUtils.TAG_SPAWN;
        // The goal's x is picked by bossLevel; it gets a tag but no collider.
        Make("Goal", bossLevel ? 56 : 40, 0.5f).tag = GameUtils.TAG_GOAL;
        // Centre (31, -6) with size 10×2 covers x 26..36 and y -7..-5, below the gap from 27 to
        // 35.
        Trigger("DeathArea", GameUtils.TAG_DEATH_AREA, 31, -6, 10, 2);
        // Occupies y 1.5..2.5, so it floats below the ceiling's bottom at 3.
        Add<SpriteRenderer>(Trigger("Life", GameUtils.TAG_LIFE, 3, 2)).sprite = new Sprite { name = "life" };

        // Tagged Untagged, so this object is found by its Checkpoint component, not by a tag;
        // Status reads this Animator's "Enabled" bool.
        var checkpoint = Trigger("Checkpoint", "Untagged", 10, 0.5f);
        Add<Animator>(checkpoint);
        Add<ParticleSystem>(Make("CheckpointParticles", 10, 0.5f, checkpoint.transform));
        Add<Checkpoint>(checkpoint);

        // Centre y -0.25 and height 0.5 put the top at 0, level with the ground, and x 27..29
        // starts where GroundA ends.
        var platform = Block("Platform", 28, -0.25f, 2, 0.5f);
        // A kinematic body is not pulled by gravity; PlatformMovable moves it.
        Add<Rigidbody2D>(platform).bodyType = RigidbodyType2D.Kinematic;
        var movable = Add<PlatformMovable>(platform);
        movable.speed = 2;
        movable.movement = new Vector2(4, 0);

        var enemy = Make("Enemy", 20, 0.5f);
        enemy.tag = GameUtils.TAG_ENNEMY;
        // With gravityScale 0, the enemy does not fall.
        Add<Rigidbody2D>(enemy).gravityScale = 0;
        Add<BoxCollider2D>(enemy);
        Add<SpriteRenderer>(enemy);
        Animated(enemy, 0.5f);
        var ennemyController = Add<EnnemyController>(enemy);
        // The enemy comes back 3 s after dying; the boss below sets canRespawn false instead.
        ennemyController.respawnDelay = 3;
        ennemyController.deathSound = Clip("enemy-death");

        // UI
        var canvas = Ui("Canvas");
        // The timer's Text component is added later, where the GameManager is given it as
        // timeLeftUI.
        var timer = Ui("Timer", canvas.transform);
        var fade = Ui("Fade", canvas.transform);
        // A black image; Status prints its alpha as the fade value.
        Add<Image>(fade).color = Color.black;
        var healthPanel = Ui("HealthPanel", canvas.transform);
        // The health icon template lives under Prefabs, and the player gets it as
        // healthPointPrefab.
        var healthIcon = Ui("HealthIcon", prefabs.transform);
        Add<Image>(healthIcon);
        var menu = Ui("PauseMenu", canvas.transform);

        var player = Make("Player", 0, 0.5f);
        player.tag = GameUtils.TAG_PLAYER;
        Add<Rigidbody2D>(player);
        Add<BoxCollider2D>(player);
        Add<SpriteRenderer>(player).sprite = new Sprite { name = "player" };
        Animated(player, 1);
        Add<ParticleSystem>(Make("RunParticles", 0, 0, player.transform));
        var controller = Add<PlayerController>(player);
        controller.healthPanel = healthPanel;
        controller.healthPointPrefab = healthIcon;
        // Three health points at the start.
        controller.healthPoint = 3;
        controller.gravity = 3;
        controller.walkSpeed = 4;
        controller.runSpeed = 7;
        controller.walkAcceleration = 20;
        controller.runAcceleration = 30;
        controller.reverseDeceleration = 30;
        controller.jumpPower = 8;
        controller.maxJumpDuration = 0.3f;
        controller.maxFallingSpeed = 15;
        controller.dashDistance = 4;
        controller.dashDuration = 0.2f;
        controller.dashComboWaitingTime = 0.6f;
        controller.dashImageDuration = 0.3f;
        controller.dashImageIntervalDistance = 0.5f;
        controller.dashComboInput = true;
        controller.groundMask = 1 << GroundLayer;
        controller.jumpEnabled = true;
        controller.runEnabled = true;
        // Level2 turns dash on and gravity off for the player; Level1 does the reverse.
        controller.dashEnabled = bossLevel;
        controller.gravityEnabled = !bossLevel;
        controller.damageSound = Clip("damage");
        controller.jumpSound = Clip("jump");
        controller.dashSound = Clip("dash");
        controller.lifeSound = Clip("life");

        if (bossLevel)
        {
            // Built with new GameObject so it has no size or position of its own; its trigger
            // collider is 0.5 by 0.5.
            var projectile = new GameObject("Projectile");
            projectile.transform.SetParent(prefabs.transform);
            projectile.tag = GameUtils.TAG_PROJECTILE;
            var projectileCollider = Add<BoxCollider2D>(projectile);
            projectileCollider.isTrigger = true;
            projectileCollider.size = new Vector2(0.5f, 0.5f);
            Add<Projectile>(projectile);
            Add<SpriteRenderer>(Make("Sprite", 0, 0, projectile.transform));

            // Centre (48, 1) with size 2 puts the boss on the ground top, over x 47..49.
            var boss = Make("Boss", 48, 1, null, 2, 2);
            boss.tag = GameUtils.TAG_ENNEMY;
            Add<Rigidbody2D>(boss).bodyType = RigidbodyType2D.Kinematic;
            Add<BoxCollider2D>(boss);
            Add<SpriteRenderer>(boss);
            Animated(boss, 1);
            var bossController = Add<BossController>(boss);
            bossController.healthPoint = 5;
            bossController.speed = 1;
            bossController.canRespawn = false;
            bossController.projectileSpeed = 5;
            bossController.projectileRange = 12;
            bossController.shotInterval = 1;
            bossController.stopMovementOnHit = true;
            // Colour channels are fractions of 255, so for example 234/255 ≈ 0.92.
            bossController.projectileColor1 = new Color(234f / 255, 92f / 255, 0f);
            bossController.projectileColor2 = new Color(249f / 255, 120f / 255, 37f / 255);
            bossController.deathSound = Clip("boss-death");
            bossController.projectilePrefab = projectile;
        }

        // The GameManager is added after the player, boss and UI scripts, so in the engine's
        // creation order its Awake and OnEnable come after theirs.
        var manager = Add<GameManager>(new GameObject("GameManager"));
        manager.time = 100;
        manager.menu = menu;
        manager.timeLeftUI = Add<Text>(timer);
        manager.transitionImage = fade.GetComponent<Image>();
        manager.nextSceneName = nextScene;
        manager.bossLevel = bossLevel;
        manager.levelCameraConf = new CameraConf();
        manager.bossCameraConf = new CameraConf(8, 2, 0, 1);
        // These buttons are children of the pause menu, so Click finds them only while the menu is
        // active.
        Button("RestartLevel", menu.transform, manager.RestartLevel);
        Button("QuitGame", menu.transform, manager.QuitGame);

        var sound = new GameObject("SoundManager");
        Add<AudioSource>(sound).loop = true;
        var soundManager = Add<SoundManager>(sound);
        soundManager.levelMusic = Clip("level");
        soundManager.bossMusic = Clip("boss");
        soundManager.playerDieMusic = Clip("death");
        soundManager.hurryUpSound = Clip("hurry-up");
        soundManager.levelClearMusic = Clip("clear");

        // Make always places objects at z 0, so the position is then set again to put the camera
        // at z -10, in front of the plane it looks at.
        var camera = Make("Main Camera", 2, 0.5f);
        camera.transform.position = new Vector3(2, 0.5f, -10);
        // The tag lets Camera.main find this camera, which Status reads.
        camera.tag = "MainCamera";
        Add<Camera>(camera);
        Add<CameraController>(camera);
        // Both levels share the one static Profile, so a change made to it directly shows in both.
        Add<PostProcessingBehaviour>(camera).profile = Profile;
        // Only Level2 sets cloneProfile.
        Add<GoatPostProcessing>(camera).cloneProfile = bossLevel;
    }

    static void Wheel()
    {
        // Removes the previous scene's buttons; this scene adds none of its own.
        Buttons.Clear();
        var wheel = new GameObject("Wheel");
        Add<Rigidbody>(wheel);
        var motionVectors = Make("MotionVectors", 0, 0, wheel.transform);
        // Shader.Add makes the shader findable by name through Shader.Find.
        Add<Renderer>(motionVectors).material = new Material(Shader.Add("Hidden/MotionVectors"));
        var controller = Add<ExampleWheelController>(wheel);
        controller.acceleration = 50;
        // The controller gets the child's renderer, whose material Status reads _MotionAmount
        // from.
        controller.motionVectorRenderer = motionVectors.GetComponent<Renderer>();
    }
}
