/*
 * Drives a 2D platformer character. Each Update runs ground detection, horizontal movement, jump,
 * dash and gravity reversal in that order, with each step reading and writing the shared
 * Rigidbody2D velocity, and then clamps fall speed and toggles the run particles. LateUpdate adds
 * a moving platform's speed on top, and the next ground check subtracts it again, so platform
 * motion does not build up in the velocity. Collision and trigger callbacks feed damage, pickups,
 * enemy and projectile hits and dash cancels back into the same shared flags. Health is shown as a
 * row of UI icons, and game start and level clear arrive through GameEvents subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    // Documentation: https://docs.unity3d.com/ScriptReference/

    // Components
    private Rigidbody2D rigid; // https://docs.unity3d.com/ScriptReference/Rigidbody2D.html
    private BoxCollider2D boxCollider; // https://docs.unity3d.com/ScriptReference/BoxCollider2D.html
    private SpriteRenderer spriteRenderer; // https://docs.unity3d.com/ScriptReference/SpriteRenderer.html
    private Animator animator; // https://docs.unity3d.com/ScriptReference/Animator.html
    /// <summary>
    /// Limits ground casts to groundMask. It is built once in Awake from the inspector value.
    /// </summary>
    private ContactFilter2D filter; // https://docs.unity3d.com/ScriptReference/ContactFilter2D.html

    /// <summary>
    /// Reused buffer for the ground cast, so no array is allocated each frame. At most 10 hits are
    /// seen. It is cleared before every cast because stale entries would otherwise still count as
    /// ground.
    /// </summary>
    private RaycastHit2D[] hitResults = new RaycastHit2D[10]; // https://docs.unity3d.com/ScriptReference/RaycastHit2D.html
    
    // Misc variables
    private ParticleSystem particle; // https://docs.unity3d.com/ScriptReference/ParticleSystem.html
    /// <summary>
    /// One icon per current health point, spaced 60 units apart. TakeDamage removes icons from the
    /// end and TakeLife appends them, so list order matches x position.
    /// </summary>
    private List<GameObject> healthPointsUI;

    [Header("Health")]
    public GameObject healthPanel; // https://docs.unity3d.com/ScriptReference/GameObject.html
    public GameObject healthPointPrefab; // https://docs.unity3d.com/ScriptReference/GameObject.html
    /// <summary>
    /// Starting health, and the number of icons built at each game start.
    /// </summary>
    public int healthPoint;

    // Run variables
    private PlatformMovable platform;
    /// <summary>
    /// Set in LateUpdate when a platform's speed was added to the velocity, so the next
    /// ManageGroundDetection can subtract exactly that amount.
    /// </summary>
    private bool wasOnPlatformLastFrame;
    private Vector2 platformVeloLastFrame;
    private int currentHealthPoint;
    private bool isDead;
    /// <summary>
    /// Set by a hit that does not kill and cleared only by StopHitInvincibility, which this class
    /// does not call itself.
    /// </summary>
    private bool isInvincible;

    // Jump variables
    private bool isJumping;
    private bool isOnGround;
    /// <summary>
    /// Kept equal to gravity &lt; 0. It decides the ground cast direction, the jump sign, the fall
    /// clamp side and the sprite flip.
    /// </summary>
    private bool isGravityReversed;
    
    // Dash variables
    private bool isDashing;
    /// <summary>
    /// Signed average dash speed (distance over duration). Its sign is the dash direction along the
    /// dash axis.
    /// </summary>
    private float dashSpeedMoy;
    private float dashStartTime;
    /// <summary>
    /// Position along the dash axis only (y when isVerticalDash, otherwise x) when the dash began.
    /// </summary>
    private float dashStartPos;
    /// <summary>
    /// Allows one dash until it is refilled. Landing refills it while not dashing, and so does
    /// hitting an enemy or projectile mid-dash.
    /// </summary>
    private bool dashUsed;
    private bool isVerticalDash;
    /// <summary>
    /// Window after a dash hits an enemy or projectile in which another dash can be chained. During
    /// it, movement input is ignored and gravity stays off until ManageDash closes the window.
    /// </summary>
    private bool chainDashWaiting;
    private float chainDashWaitingStartTime;
    /// <summary>
    /// Dash-axis position of the last afterimage. Each dash resets it to -1000 so the first dashing
    /// frame is far enough away to spawn one.
    /// </summary>
    private float lastPersistentImagePos;

    // Others
    private float jumpStartTime;
    /// <summary>
    /// Jump velocity signed for the gravity direction at takeoff. It is re-applied each frame while
    /// the button is held.
    /// </summary>
    private float computedJumpPower;
    /// <summary>
    /// Speed cap and acceleration used on the ground. They switch between walk and run values only
    /// when runEnabled is set.
    /// </summary>
    private float currentMaxSpeed;
    private float currentAcceleration;

    [Header("Physic")]
    public float gravity;
    public float walkSpeed; // En tuiles/sec
    public float runSpeed; // En tuiles/sec
    public float walkAcceleration;
    public float runAcceleration;
    public float reverseDeceleration; // En tuiles/sec²
    public float jumpPower;
    public float maxJumpDuration;
    public float maxFallingSpeed;
    public float dashDistance;
    public float dashDuration;
    [Tooltip("Dash Combo Waiting Time")]
    public float dashComboWaitingTime;
    [Tooltip("Dash Image Duration")]
    public float dashImageDuration;
    [Tooltip("Dash Image Interval Distance")]
    public float dashImageIntervalDistance;
    /// <summary>
    /// When true, a fresh Horizontal or Vertical press during chainDashWaiting starts another dash
    /// without pressing Action.
    /// </summary>
    public bool dashComboInput;
    public LayerMask groundMask; // https://docs.unity3d.com/ScriptReference/LayerMask.html

    [Header("Capability")]
    public bool jumpEnabled;
    public bool runEnabled;
    public bool dashEnabled;
    public bool gravityEnabled;

    [Header("Sounds")]
    public AudioClip damageSound;
    public AudioClip jumpSound;
    public AudioClip dashSound;
    public AudioClip lifeSound;

    private void Awake()
    {
        rigid = GetComponent<Rigidbody2D>();
        boxCollider = GetComponent<BoxCollider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponentInChildren<Animator>();
        particle = GetComponentInChildren<ParticleSystem>();
        
        filter = new ContactFilter2D();
        // The mask is read here once, so changing groundMask later does not change what the ground
        // cast hits.
        filter.SetLayerMask(groundMask);

        // Walk values until ManageMovement selects run values. Without runEnabled they stay at
        // walk.
        currentMaxSpeed = walkSpeed;
        currentAcceleration = walkAcceleration;
    }

    private void OnEnable()
    {
        // Paired with OnDisable, so a disabled player receives no game events.
        GameEvents.OnGameStart += OnGameStart;
        GameEvents.OnLevelClear += OnLevelClear;
    }

    private void OnDisable()
    {
        GameEvents.OnGameStart -= OnGameStart;
        GameEvents.OnLevelClear -= OnLevelClear;
    }

    private void OnGameStart()
    {
        // The first start builds the icons. Later starts destroy the old ones first, so restarts
        // do not stack rows. Either way icon i sits at x = 60 * i, so 3 points give x = 0, 60 and
        // 120.
        if (healthPointsUI == null)
        {
            healthPointsUI = new List<GameObject>();
            for (int i = 0; i < healthPoint; ++i)
            {
                GameObject healthPointObject = Instantiate(healthPointPrefab, healthPanel.transform);
                healthPointObject.GetComponent<RectTransform>().localPosition = new Vector3(60 * i, 0, 0);
                healthPointsUI.Add(healthPointObject);
            }
        }
        else
        {
            healthPointsUI.ForEach((elem) =>
            {
                Destroy(elem);
            });
            healthPointsUI.Clear();

            for (int i = 0; i < healthPoint; ++i)
            {
                GameObject healthPointObject = Instantiate(healthPointPrefab, healthPanel.transform);
                healthPointObject.GetComponent<RectTransform>().localPosition = new Vector3(60 * i, 0, 0);
                healthPointsUI.Add(healthPointObject);
            }
        }

        currentHealthPoint = healthPoint;
        
        // Reset the particles orientation
        ParticleSystem.MainModule particleModule = particle.main;
        // Zero undoes the target rotation that ReversePlayer sets in radians.
        particleModule.startRotationMultiplier = 0;

        // Reset of player properties
        boxCollider.enabled = true;
        // PlayerDie made the body Static and disabled the collider, and both must be restored
        // before physics can move the player again.
        rigid.bodyType = RigidbodyType2D.Dynamic;
        rigid.velocity = Vector2.zero;
        spriteRenderer.flipX = false;
        spriteRenderer.transform.eulerAngles = Vector3.zero;
        // A gravity flip leaves gravity negative, so it is forced positive here, and gravityScale
        // and isGravityReversed follow it.
        gravity = Mathf.Abs(gravity);
        rigid.gravityScale = gravity;
        isDead = false;
        isGravityReversed = false;
        // A death during a dash leaves it unfinished; ManageDash would otherwise end it from the
        // old start position.
        isDashing = false;

        // Clearing platform state stops LateUpdate and the next ground check from adding or
        // subtracting a stale platform speed.
        platform = null;
        wasOnPlatformLastFrame = false;

        // Reset of animator
        animator.SetBool("Dead", false);
        animator.SetBool("Walk", false);
        animator.SetBool("Jump", false);
        animator.SetBool("Dash", false);
    }

    private void Update()
    {
        // Nothing runs while dead, after a level clear (which sets isDead), or while the
        // GameManager reports the game as not running.
        if (isDead || !GameManager.Instance.IsGameRunning())
            return;

        ManageGroundDetection();

        // Landing refills the dash, but not mid-dash. Leaving the ground fires the jump trigger
        // once, guarded by the Jump bool.
        if (isOnGround)
        {
            animator.SetBool("Jump", false);
            if (!isDashing) dashUsed = false;
        }
        else if (!animator.GetBool("Jump"))
        {
            animator.SetTrigger("JumpTrigger");
            animator.SetBool("Jump", true);
        }

        // Order matters because each step reads rigid.velocity as the previous one left it. A dash
        // started this frame overwrites the velocity ManageJump just set.
        ManageMovement();
        ManageJump();
        ManageDash();
        ManageGravity();

        // Walk animation
        if (Mathf.Abs(rigid.velocity.x) > 0) animator.SetBool("Walk", true);
        else animator.SetBool("Walk", false);
        // MovementSpeed is half the horizontal speed, so 4 units per second plays the walk at
        // speed 2.
        animator.SetFloat("MovementSpeed", Mathf.Abs(rigid.velocity.x) / 2);

        Vector2 computedVelo = rigid.velocity;
        // Bound of falling speed (that also take in consideration linear dash)
        if (!isDashing)
            computedVelo.y = (isGravityReversed) ? Mathf.Min(maxFallingSpeed, computedVelo.y) : Mathf.Max(-maxFallingSpeed, computedVelo.y);

        // Manage of particles
        if (Mathf.Abs(computedVelo.x) <= walkSpeed || !isOnGround)
        {
            if (particle.isPlaying)
                particle.Stop();
        }
        else
        {
            if (particle.isStopped)
                particle.Play();
        }

        rigid.velocity = computedVelo;
    }

    /// <summary>
    /// Runs after Update's velocity writes. It adds the platform speed on top so the player rides
    /// along, and remembers that speed so ManageGroundDetection can remove it next frame before the
    /// movement code sees the velocity.
    /// </summary>
    private void LateUpdate()
    {
        if (isDead || !GameManager.Instance.IsGameRunning())
            return;

        // Animation of platform velocity
        if (platform != null)
        {
            wasOnPlatformLastFrame = true;
            platformVeloLastFrame = platform.GetCurrentSpeed();
            rigid.velocity += platform.GetCurrentSpeed();
        }
        else
        {
            wasOnPlatformLastFrame = false;
        }
    }

    /// <summary>
    /// Method to manage the detection of the ground.
    /// </summary>
    private void ManageGroundDetection()
    {
        // Recomputed on every call. A jump or an empty cast leaves it null, so LateUpdate stops
        // adding platform speed.
        platform = null;

        // While isJumping is set the cast is skipped and the player counts as airborne, so the
        // surface left at takeoff does not register as ground.
        if (isJumping)
        {
            isOnGround = false;
            return;
        }

        Array.Clear(hitResults, 0, hitResults.Length);
        // Casts the collider 0.05 units toward the current gravity side. Any hit within that gap
        // counts as ground.
        boxCollider.Cast((isGravityReversed) ? Vector2.up : Vector2.down, filter, hitResults, 0.05f);
        // Only the first non-null hit is used, because the method returns after handling it.
        foreach (RaycastHit2D result in hitResults)
        {
            if (result.collider != null)
            {
                isOnGround = true;
                platform = result.collider.GetComponent<PlatformMovable>();

                // Animation of platform velocity
                if (platform != null)
                {
                    // Removes the speed LateUpdate added last frame, leaving only the player's own
                    // velocity for the movement code.
                    if (wasOnPlatformLastFrame)
                    {
                        rigid.velocity -= platformVeloLastFrame;
                    }
                    else
                    {
                        // On first contact, any velocity component moving the same way as the
                        // platform is reduced by the platform's speed, never past zero. Landing
                        // with x = 5 on a platform moving at x = 2 leaves x = 3, and landing with
                        // x = 1 leaves 0. Components with opposite signs are left unchanged.
                        Vector2 platformSpeed = platform.GetCurrentSpeed();
                        if (rigid.velocity.x > 0 && platformSpeed.x > 0)
                        {
                            rigid.velocity = new Vector2(Mathf.Max(0, rigid.velocity.x - platformSpeed.x), rigid.velocity.y);
                        }
                        else if (rigid.velocity.x < 0 && platformSpeed.x < 0)
                        {
                            rigid.velocity = new Vector2(Mathf.Min(0, rigid.velocity.x - platformSpeed.x), rigid.velocity.y);
                        }
                        if (rigid.velocity.y > 0 && platformSpeed.y > 0)
                        {
                            rigid.velocity = new Vector2(rigid.velocity.x, Mathf.Max(0, rigid.velocity.y - platformSpeed.y));
                        }
                        else if (rigid.velocity.y < 0 && platformSpeed.y < 0)
                        {
                            rigid.velocity = new Vector2(rigid.velocity.x, Mathf.Min(0, rigid.velocity.y - platformSpeed.y));
                        }
                    }
                }
                return;
            }
        }

        // No ground hit: the transform is unparented and the player is marked airborne.
        transform.SetParent(null);
        isOnGround = false;
    }
    
    /// <summary>
    /// Method to manage the horizontal movement.
    /// </summary>
    private void ManageMovement()
    {
        // Dashes and the chain window control the velocity, so horizontal input is ignored during
        // them.
        if (isDashing || chainDashWaiting)
            return;

        Vector2 computedVelo = rigid.velocity;

        // Without runEnabled, the cap and acceleration keep their last values, which are the walk
        // values from Awake.
        if (runEnabled)
        {
            if (Input.GetAxis("Run") > 0)
            {
                currentMaxSpeed = runSpeed;
                currentAcceleration = runAcceleration;
            }
            else
            {
                currentMaxSpeed = walkSpeed;
                currentAcceleration = walkAcceleration;
            }
        }

        if (Input.GetAxis("Horizontal") < 0)
        {
            // Moving left first brakes at reverseDeceleration if the player still moves right or
            // is above the cap. It then accelerates left by at most acceleration * deltaTime,
            // never past the cap. With cap 6, velocity -5, acceleration 20 and deltaTime 0.1, the
            // step is min(max(6 - 5, 0), 2) = 1, giving -6. In the air the cap is walkSpeed even
            // while running.
            if (computedVelo.x > 0 || Mathf.Abs(computedVelo.x) > currentMaxSpeed)
            {
                computedVelo.x = DecelerateVelocity(computedVelo.x, reverseDeceleration);
            }
            if (isOnGround)
                computedVelo.x -= Mathf.Min(Mathf.Max(currentMaxSpeed + computedVelo.x, 0), 1f * currentAcceleration * Time.deltaTime);
            else
                computedVelo.x -= Mathf.Min(Mathf.Max(walkSpeed + computedVelo.x, 0), 1f * currentAcceleration * Time.deltaTime);
            // Under reversed gravity the sprite is rotated 180 degrees, which already mirrors it,
            // so the flag is inverted to keep the visible facing.
            spriteRenderer.flipX = !isGravityReversed;
        }
        else if (Input.GetAxis("Horizontal") > 0)
        {
            // Mirror of the left-input branch with the signs swapped.
            if (computedVelo.x < 0 || Mathf.Abs(computedVelo.x) > currentMaxSpeed)
            {
                computedVelo.x = DecelerateVelocity(computedVelo.x, reverseDeceleration);
            }
            if (isOnGround)
                computedVelo.x += Mathf.Min(Mathf.Max(currentMaxSpeed - computedVelo.x, 0), 1f * currentAcceleration * Time.deltaTime);
            else
                computedVelo.x += Mathf.Min(Mathf.Max(walkSpeed - computedVelo.x, 0), 1f * currentAcceleration * Time.deltaTime);
            spriteRenderer.flipX = isGravityReversed;
        }
        else if (isOnGround)
        {
            computedVelo.x = DecelerateVelocity(computedVelo.x, reverseDeceleration);
        }

        rigid.velocity = computedVelo;
    }

    /// <summary>
    /// Method to manage the jumping elements.
    /// </summary>
    private void ManageJump()
    {
        if (isDashing || !jumpEnabled)
            return;

        Vector2 computedVelo = rigid.velocity;
        // Jump Logic used in Celeste (Based on Input time since start of jump)
        if (Input.GetButtonDown("Jump") && isOnGround && !isJumping)
        {
            // A press while grounded sets the vertical speed to jumpPower, negated under reversed
            // gravity.
            isJumping = true;
            jumpStartTime = Time.time;
            computedJumpPower = (isGravityReversed) ? -jumpPower : jumpPower;
            computedVelo.y = computedJumpPower;
            SoundManager.Instance.PlaySoundEffect(jumpSound);
        }
        else if (isJumping && Input.GetButton("Jump") && Time.time - jumpStartTime < maxJumpDuration)
        {
            // Holding the button re-applies the same speed each frame for up to maxJumpDuration
            // seconds, so jump height grows with hold time. Releasing the button or running out of
            // time ends the jump and leaves the rest to gravity.
            computedVelo.y = computedJumpPower;
        }
        else if (isJumping) isJumping = false;

        rigid.velocity = computedVelo;
    }

    /// <summary>
    /// Method to manage the gravity reversal.
    /// </summary>
    private void ManageGravity()
    {
        if (!gravityEnabled)
            return;

        // A flip is allowed only on the ground. gravityScale and gravity are negated together, so
        // code that later restores gravityScale = gravity restores the flipped sign.
        if (Input.GetButtonDown("Action") && isOnGround)
        {
            rigid.gravityScale *= -1;
            gravity *= -1;
            isGravityReversed = gravity < 0;
            // Stops a rotation still in progress, so the new one starts from the current angle.
            StopCoroutine("ReversePlayer");
            StartCoroutine("ReversePlayer", (isGravityReversed) ? 180 : 0);
        }
    }

    /// <summary>
    /// Coroutine Method to reverse the player along with ParticleSystem. It is a Coroutine
    /// </summary>
    /// <param name="angleToReach">The destination angle in degrees</param>
    /// <returns></returns>
    private IEnumerator ReversePlayer(float angleToReach)
    {
        ParticleSystem.MainModule main = particle.main;
        // The particles' start rotation is set in radians to the target angle, so particles turn
        // with the sprite.
        main.startRotationMultiplier = Mathf.Deg2Rad * angleToReach;

        // Animation of the player reversing his gravity
        float dist = angleToReach - spriteRenderer.transform.eulerAngles.z;
        Vector3 computedEulerAngles = spriteRenderer.transform.eulerAngles;
        // Rotates toward the target at 540 degrees per second in the direction given by dist's
        // sign, so 0 to 180 takes about a third of a second. The final assignment then snaps to
        // the exact angle, removing any overshoot.
        while ((angleToReach - computedEulerAngles.z) * Mathf.Sign(dist) > 0)
        {
            computedEulerAngles.z = computedEulerAngles.z + Mathf.Sign(dist) * 540f * Time.deltaTime;
            spriteRenderer.transform.eulerAngles = computedEulerAngles;
            yield return null;
        }
        computedEulerAngles.z = angleToReach;
        spriteRenderer.transform.eulerAngles = computedEulerAngles;
    }

    /// <summary>
    /// Method to manage the dash.
    /// </summary>
    private void ManageDash()
    {
        if (!dashEnabled)
            return;

        Vector2 computedVelo = rigid.velocity;

        // The chain window closes after dashComboWaitingTime, and gravity, which has been off
        // since the dash began, is restored.
        if (chainDashWaiting && Time.time - chainDashWaitingStartTime > dashComboWaitingTime)
        {
            rigid.gravityScale = gravity;
            chainDashWaiting = false;
        }

        // A dash starts on Action if the dash is unused. With dashComboInput, a fresh direction
        // press during the chain window also starts one.
        if ((Input.GetButtonDown("Action") && !dashUsed)
            || (dashComboInput && (Input.GetButtonDown("Horizontal") || Input.GetButtonDown("Vertical")) && chainDashWaiting))
        {
            // Cuts any barrel roll short, resets the player's rotation to its rest angle and
            // re-enables the collider the roll had disabled.
            StopCoroutine("DoABarrelRoll");
            transform.eulerAngles = new Vector3(0, 0, (isGravityReversed) ? 180 : 0);
            
            boxCollider.enabled = true;
            isDashing = true;
            dashUsed = true;
            chainDashWaiting = false;
            animator.SetTrigger("DashTrigger");
            animator.SetBool("Dash", true);
            SoundManager.Instance.PlaySoundEffect(dashSound);
            // dashSpeedMoy is the average speed needed to cover dashDistance in dashDuration. The
            // dash starts at twice that speed and eases down. Distance 3 over 0.2 seconds gives
            // 15, so the start speed is 30.
            dashSpeedMoy = dashDistance / dashDuration;
            dashStartTime = Time.time;
            computedVelo.x = 0f;
            computedVelo.y = 0f;
            rigid.gravityScale = 0f;
            lastPersistentImagePos = -1000;
            // The axis with the larger input wins, and horizontal wins ties. With no horizontal
            // input (including no input at all), the sign comes from flipX: a flipped sprite
            // dashes toward negative x.
            if (Mathf.Abs(Input.GetAxis("Horizontal")) >= Mathf.Abs(Input.GetAxis("Vertical")))
            {
                if (Input.GetAxis("Horizontal") < 0)
                {
                    dashSpeedMoy = -dashSpeedMoy;
                    isVerticalDash = false;
                    dashStartPos = transform.position.x;
                    computedVelo.x = dashSpeedMoy * 2f;
                }
                else if (Input.GetAxis("Horizontal") > 0)
                {
                    isVerticalDash = false;
                    dashStartPos = transform.position.x;
                    computedVelo.x = dashSpeedMoy * 2f;
                }
                else
                {
                    dashSpeedMoy = dashSpeedMoy * (spriteRenderer.flipX ? -1 : 1);
                    isVerticalDash = false;
                    dashStartPos = transform.position.x;
                    computedVelo.x = dashSpeedMoy * 2f;
                }
            }
            else
            {
                if (Input.GetAxis("Vertical") < 0)
                {
                    dashSpeedMoy = -dashSpeedMoy;
                    isVerticalDash = true;
                    dashStartPos = transform.position.y;
                    computedVelo.y = dashSpeedMoy * 2f;
                }
                else if (Input.GetAxis("Vertical") > 0)
                {
                    isVerticalDash = true;
                    dashStartPos = transform.position.y;
                    computedVelo.y = dashSpeedMoy * 2f;
                }
            }
        }
        else if (isDashing)
        {
            if (isVerticalDash)
            {
                // An afterimage spawns whenever the player has moved more than
                // dashImageIntervalDistance along the dash axis since the last one.
                if (Mathf.Abs(transform.position.y - lastPersistentImagePos) > dashImageIntervalDistance)
                    StartCoroutine("CreatePersistentImage");

                // Speed falls linearly from twice the average at the start to zero at
                // dashDuration, so the triangle covers 2v * T / 2 = v * T, which equals
                // dashDistance. The 10% floor keeps the player moving if the distance is not
                // reached in time.
                computedVelo.y = 2f * dashSpeedMoy * Mathf.Max(Mathf.Clamp01(1 - (Time.time - dashStartTime) / dashDuration), 0.1f);
                // Once dashDistance is covered the speed drops to zero. The branch below then
                // snaps the position to exactly dashDistance from the start, removing the last
                // frame's overshoot, and restores gravity.
                if (Mathf.Abs(transform.position.y - dashStartPos) >= dashDistance)
                {
                    computedVelo.y = 0;
                }

                if (Mathf.Abs(computedVelo.y) <= 0f)
                {
                    transform.position = new Vector3(transform.position.x, dashStartPos + dashDistance * Mathf.Sign(dashSpeedMoy), transform.position.z);
                    isDashing = false;
                    animator.SetBool("Dash", false);
                    rigid.gravityScale = gravity;
                }
            }
            else
            {
                // Horizontal counterpart of the vertical branch above, measured along x.
                if (Mathf.Abs(transform.position.x - lastPersistentImagePos) > dashImageIntervalDistance)
                    StartCoroutine("CreatePersistentImage");

                computedVelo.x = 2f * dashSpeedMoy * Mathf.Max(Mathf.Clamp01(1 - (Time.time - dashStartTime) / dashDuration), 0.1f);
                if (Mathf.Abs(transform.position.x - dashStartPos) >= dashDistance)
                {
                    computedVelo.x = 0;
                }

                if (Mathf.Abs(computedVelo.x) <= 0f)
                {
                    transform.position = new Vector3(dashStartPos + dashDistance * Mathf.Sign(dashSpeedMoy), transform.position.y, transform.position.z);
                    isDashing = false;
                    animator.SetBool("Dash", false);
                    rigid.gravityScale = gravity;
                }
            }
        }

        rigid.velocity = computedVelo;
    }

    /// <summary>
    /// Coroutine Method to generate player silhouettes at high dash time. It is a Coroutine
    /// </summary>
    private IEnumerator CreatePersistentImage()
    {
        // Recorded first, so ManageDash measures the next spawn distance from this position.
        lastPersistentImagePos = isVerticalDash ? transform.position.y : transform.position.x;

        // The afterimage is a plain copy of the current sprite frame at the sprite's world scale,
        // position and rotation. It is drawn one sorting order behind the player.
        GameObject image = new GameObject("PersistentImage");
        image.transform.localScale = spriteRenderer.transform.lossyScale;
        image.transform.position = spriteRenderer.transform.position;
        image.transform.eulerAngles = spriteRenderer.transform.eulerAngles;
        SpriteRenderer imageSprite = image.AddComponent<SpriteRenderer>();
        imageSprite.flipX = spriteRenderer.flipX;
        imageSprite.sortingLayerID = spriteRenderer.sortingLayerID;
        imageSprite.sortingOrder = spriteRenderer.sortingOrder-1;
        imageSprite.sprite = spriteRenderer.sprite;
        imageSprite.color = spriteRenderer.color;

        Color col = imageSprite.color;
        // Alpha drops by deltaTime / dashImageDuration each frame, so an opaque copy fades out
        // over about dashImageDuration seconds. The object is then destroyed.
        while (imageSprite.color.a > 0)
        {
            col.a -= Time.deltaTime / dashImageDuration;
            imageSprite.color = col;
            yield return null;
        }
        Destroy(image);
    }

    /// <summary>
    /// Coroutine Method to visualize the player's animation in case of a dash hitting an enemy or a projectile. It is a Coroutine
    /// </summary>
    private IEnumerator DoABarrelRoll()
    {
        // The collider is disabled for the whole roll, so no further collisions register until it
        // ends or a new dash cuts it short.
        boxCollider.enabled = false;
        // Finds how far the sprite is past a full turn from its resting angle (180 with gravity
        // reversed), so the roll ends back at rest at 720 degrees per second.
        float distFromUpstanding = spriteRenderer.transform.eulerAngles.z - ((isGravityReversed) ? 180 : 0);
        while (distFromUpstanding > 0)
        {
            distFromUpstanding -= 360;
        }
        // At rest with normal gravity (0), the loop is skipped and the target is 360, one full
        // turn in half a second. Starting from 90, the remainder becomes -270 and the target is 90
        // + 360 + 270 = 720.
        float angleToReach = spriteRenderer.transform.eulerAngles.z + 360 - distFromUpstanding;

        Vector3 computedEulerAngles = spriteRenderer.transform.eulerAngles;
        while (computedEulerAngles.z < angleToReach)
        {
            // Yields before each step, so rotation begins on the next frame.
            yield return null;
            computedEulerAngles.z = computedEulerAngles.z + 720f * Time.deltaTime;
            spriteRenderer.transform.eulerAngles = computedEulerAngles;
        }
        // Snaps to the rest angle, because the last step may overshoot the target.
        computedEulerAngles.z = (isGravityReversed) ? 180 : 0;
        spriteRenderer.transform.eulerAngles = computedEulerAngles;
        boxCollider.enabled = true;
    }

    /// <summary>
    /// Method to slow down the velocity of the player during the run.
    /// </summary>
    private float DecelerateVelocity(float velo, float deceleration)
    {
        // Reduces the magnitude by deceleration * deltaTime, stopping at zero without reversing
        // sign. With deceleration 10 and deltaTime 0.1, a velocity of -3 gives -2, and a velocity
        // of 0.5 gives 0.
        return Mathf.Sign(velo) * Mathf.Max(Mathf.Abs(velo) - deceleration * Time.deltaTime, 0f); 
    }

    /// <summary>
    /// Public Method to destroy points from the UI Panel. Only used when player is not dying
    /// </summary>
    /// <param name="numDamage">The number of points to remove</param>
    public void TakeDamage(int numDamage)
    {
        // Invincibility from an earlier hit, or death, blocks all damage.
        if (isInvincible || isDead)
            return;
        // Removes up to numDamage icons from the end of the row. The Count check stops removal
        // once no icons remain, while currentHealthPoint still drops by the full amount.
        for (int i = 0; i < numDamage; ++i)
        {
            if (healthPointsUI.Count - 1 >= 0)
            {
                Destroy(healthPointsUI[healthPointsUI.Count - 1]);
                healthPointsUI.RemoveAt(healthPointsUI.Count - 1);
            }
        }

        currentHealthPoint -= numDamage;
        // A hit the player survives starts invincibility and fires the Hit trigger.
        if (currentHealthPoint <= 0)
            PlayerDie();
        else
        {
            isInvincible = true;
            animator.SetTrigger("Hit");
            SoundManager.Instance.PlaySoundEffect(damageSound);
        }
    }

    /// <summary>
    /// Method to add points to the UI Panel.
    /// </summary>
    /// <param name="numLife">The number of points to add</param>
    private void TakeLife(int numLife)
    {
        for (int i = 0; i < numLife; ++i)
        {
            GameObject healthPointObject = Instantiate(healthPointPrefab, healthPanel.transform);
            // New icons continue the row after the current count, so with 2 points the next icon
            // goes at x = 120.
            healthPointObject.GetComponent<RectTransform>().localPosition = new Vector3(60 * (currentHealthPoint + i), 0, 0);
            healthPointsUI.Add(healthPointObject);
        }

        currentHealthPoint += numLife;
        SoundManager.Instance.PlaySoundEffect(lifeSound);
    }

    /// <summary>
    /// Public Method to stop the invincibility frame
    /// </summary>
    public void StopHitInvincibility()
    {
        isInvincible = false;
    }

    /// <summary>
    /// Public Method to simulate player's death. Can launch falling or old school dying animation.
    /// </summary>
    /// <param name="falling">Choose between old school dying (false) or falling (true).</param>
    public void PlayerDie(bool falling = false)
    {
        // Guarded so that several hazards in one frame raise the death event only once.
        if (isDead) return;

        // The event is raised before the state changes. SoundManager switches to the death music
        // on it.
        GameEvents.PlayerDie();
        isDead = true;
        animator.SetBool("Dead", true);
        boxCollider.enabled = false;
        // A Static body is not moved by physics, so the death coroutines move the transform
        // directly.
        rigid.bodyType = RigidbodyType2D.Static;
        if (falling)
            StartCoroutine("PlayerDieFallingAnimation");
        else
            StartCoroutine("PlayerDieAnimation");
    }
    
    /// <summary>
    /// Coroutine Method to show falling animation before game over. It is a Coroutine.
    /// </summary>
    private IEnumerator PlayerDieFallingAnimation()
    {
        Vector3 initialPos = transform.position;
        
        // Sinks 5 units at 5 units per second (about one second) toward the current gravity side:
        // upward when reversed, downward otherwise.
        if (isGravityReversed)
        {
            while (transform.position.y < initialPos.y + 5f)
            {
                transform.position = transform.position + new Vector3(0, 5f * Time.deltaTime, 0);
                yield return null;
            }
        }
        else
        {
            while (transform.position.y > initialPos.y - 5f)
            {
                transform.position = transform.position + new Vector3(0, -5f * Time.deltaTime, 0);
                yield return null;
            }
        }
    }
    
    /// <summary>
    /// Coroutine Method to show the player agonizing before game over.. It is a Coroutine.
    /// </summary>
    private IEnumerator PlayerDieAnimation()
    {
        // After a half-second pause, flies up and left at 20 units per second on each axis while
        // spinning at 3600 degrees per second. It stops once 20 units above the start, about one
        // second later.
        yield return new WaitForSeconds(0.5f);

        // New player physics with vertical and rotation movement to simulate an "explosion"
        Vector3 initialPos = transform.position;
        while (transform.position.y < initialPos.y + 20f)
        {
            transform.position = transform.position + new Vector3(-20f * Time.deltaTime, 20f * Time.deltaTime, 0);
            spriteRenderer.transform.eulerAngles = spriteRenderer.transform.eulerAngles + new Vector3(0,0,3600f * Time.deltaTime);
            yield return null;
        }
    }

    private void OnLevelClear()
    {
        // Setting isDead stops Update, LateUpdate and damage, so only the walk-to-goal coroutine
        // drives the velocity.
        isDead = true;

        StartCoroutine("LevelClearAnimation");
    }

    private IEnumerator LevelClearAnimation()
    {
        float posToReach = GameManager.Instance.GetGoal().transform.position.x;
        float dist = posToReach - transform.position.x;
        animator.SetBool("Walk", true);
        // Walks at 0.25 units per second toward the goal's x, re-measuring after each frame, until
        // within 0.02. It then stops and fires the victory trigger.
        while (Mathf.Abs(dist) > 0.02f)
        {
            rigid.velocity = new Vector2(0.25f * Mathf.Sign(dist), 0);
            yield return null;
            dist = posToReach - transform.position.x;
        }

        rigid.velocity = Vector2.zero;
        animator.SetTrigger("VictoryTrigger");
    }

    /// <summary>
    /// Method used by Unity to manage trigger collisions
    /// </summary>
    /// <param name="coll">The collider entering the trigger</param>
    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.CompareTag(GameUtils.TAG_DEATH_AREA) && !isDead)
        {
            PlayerDie(true);
        }
        else if (coll.CompareTag(GameUtils.TAG_LIFE))
        {
            // The pickup's collider and sprite are disabled, so it cannot trigger again.
            coll.enabled = false;
            coll.GetComponent<SpriteRenderer>().enabled = false;
            TakeLife(1);
        }
        else if (coll.CompareTag(GameUtils.TAG_PROJECTILE))
        {
            Projectile proj = coll.gameObject.GetComponent<Projectile>();
            // A dashing player destroys the projectile, refills the dash and opens the chain
            // window with a barrel roll. Otherwise the player takes the projectile's damage.
            if (isDashing)
            {
                dashUsed = false;
                isDashing = false;
                chainDashWaiting = true;
                chainDashWaitingStartTime = Time.time;
                animator.SetBool("Dash", false);
                rigid.velocity = Vector2.zero;
                proj.DestroyProjectile();
                StopCoroutine("DoABarrelRoll");
                StartCoroutine("DoABarrelRoll");
            }
            else
            {
                TakeDamage(proj.damage);
                proj.OnPlayerHit();
            }
        }
        else if (coll.CompareTag(GameUtils.TAG_ENNEMY) && !isDead)
            CheckEnnemyCollision(coll.GetComponentInParent<IEnnemy>());
    }

    /// <summary>
    /// Method used by Unity to manage physical collisions
    /// </summary>
    /// <param name="coll">The collision currently happening</param>
    private void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.collider.CompareTag(GameUtils.TAG_ENNEMY) && !isDead)
        {
            CheckEnnemyCollision(coll.collider.GetComponentInParent<IEnnemy>());
        }
        if (isDashing)
        {
            CheckDashCollision(coll);
        }

        // A contact whose normal points against gravity (a ceiling above, or below under reversed
        // gravity) ends the jump, so holding the button stops pushing into it.
        foreach (var contact in coll.contacts)
        {
            if ((!isGravityReversed && contact.normal.y < -0.5) ||
                (isGravityReversed && contact.normal.y > 0.5))
            {
                isJumping = false;
            }
        }
    }

    /// <summary>
    /// Method used by Unity to manage continous physical collisions
    /// </summary>
    /// <param name="coll">The collision currently happening</param>
    private void OnCollisionStay2D(Collision2D coll)
    {
        if (coll.collider.CompareTag(GameUtils.TAG_ENNEMY) && !isDead)
        {
            CheckEnnemyCollision(coll.collider.GetComponentInParent<IEnnemy>());
        }
        if (isDashing)
        {
            CheckDashCollision(coll);
        }
    }

    /// <summary>
    /// Method to check if the player hit an ennemy or if he is dashing so the player is not damaged
    /// </summary>
    /// <param name="ennemy">The enemy hit</param>
    private void CheckEnnemyCollision(IEnnemy ennemy)
    {
        // While dashing or in the chain window, touching an enemy hits the enemy instead of the
        // player. The window start time is set only when entering the window, so continued contact
        // through OnCollisionStay2D does not keep renewing it.
        if (isDashing || chainDashWaiting)
        {
            if (!chainDashWaiting)
                chainDashWaitingStartTime = Time.time;

            dashUsed = false;
            isDashing = false;
            chainDashWaiting = true;
            animator.SetBool("Dash", false);
            rigid.velocity = Vector2.zero;
            ennemy.EnnemyHit();
            StopCoroutine("DoABarrelRoll");
            StartCoroutine("DoABarrelRoll");
        }
        else
        {
            // Outside a dash, contact costs one point. Repeated Stay calls then do nothing while
            // isInvincible is set.
            TakeDamage(1);
        }
    }

    /// <summary>
    /// Method to end a dash if it hit something
    /// </summary>
    /// <param name="coll">The right collision (with dash direction)</param>
    private void CheckDashCollision(Collision2D coll)
    {
        // Ends the dash on a contact whose normal opposes the dash direction, meaning a surface in
        // front of the player. A rightward dash (positive dashSpeedMoy) stops on a normal with x
        // below -0.5. Gravity is restored, but unlike ManageDash the position is not snapped.
        foreach (var contact in coll.contacts)
        {
            if ((isVerticalDash && Mathf.Sign(dashSpeedMoy) >= 0 && contact.normal.y < -0.5) ||
                (isVerticalDash && Mathf.Sign(dashSpeedMoy) < 0 && contact.normal.y > 0.5) ||
                (!isVerticalDash && Mathf.Sign(dashSpeedMoy) >= 0 && contact.normal.x < -0.5) ||
                (!isVerticalDash && Mathf.Sign(dashSpeedMoy) < 0 && contact.normal.x > 0.5))
            {
                isDashing = false;
                animator.SetBool("Dash", false);
                rigid.velocity = Vector2.zero;
                rigid.gravityScale = gravity;
            }
        }
    }
}
