/*
 * Drives a boss that stays idle until the player is within 10 units, then cycles through six timed
 * movement patterns separated by pauses, shooting during some of them. FixedUpdate gates on death,
 * activation, hit-stun and game state, then calls ManageMovement. ManageMovement applies the
 * current pattern's settings, sets the velocity and picks the next pattern once the duration runs
 * out. Hits lower health and start invincibility; zero health kills the boss and can schedule
 * CreateEnnemy. Falling below 4 health recolours the boss and its shots at once, but faster
 * enraged dashes begin only at the next pattern change.
 */
using UnityEngine;

public class BossController : MonoBehaviour, IEnnemy
{
    [Header("Boss")]
    public int healthPoint = 1;
    public float speed = 2f;
    public bool canRespawn = true;
    public float respawnDelay = 5f;

    [Header("Shoot")]
    public bool automaticShooting = true;
    public float projectileSpeed = 1f;
    public Vector2 projectileDirection = Vector2.left;
    public float projectileRange = 10f;
    public int projectileDamage = 1;
    public Color projectileColor1 = Color.white;
    public Color projectileColor2 = Color.gray;
    public float shotInterval = 2f;
    /// <summary>
    /// When true, a non-lethal hit clears canMoveOnHit, which freezes the boss until
    /// StopHitInvincibility restores it.
    /// </summary>
    public bool stopMovementOnHit;

    [Header("Other")]
    public AudioClip deathSound;
    public GameObject projectilePrefab;

    //Components
    Rigidbody2D rigid;
    Animator animator;
    Collider2D bossCollider;
    SpriteRenderer spriteRenderer;
    PlayerController player;

    //Misc
    Vector3 initialPosition;
    bool isDead;
    int currentHealthPoint;
    bool isInvincible;
    bool canMove = true;
    bool canMoveOnHit = true;

    //Movement related vars
    float currentSpeed;
    /// <summary>
    /// -1 marks "no pattern timing started". The same sentinel is used for movementPauseStartTime
    /// when no pause is running.
    /// </summary>
    float movementStartTime;
    float movementPauseStartTime;
    /// <summary>
    /// ManageMovement overwrites these on each step from the current pattern. These initial values
    /// only matter before its first run.
    /// </summary>
    float movementDuration = 2f;
    float movementPauseDuration = 0.5f;
    bool movementStartLeft = true;    //If true, the boss start moving to the left
    /// <summary>
    /// Pattern index 0 to 5: 0 and 1 dash left and right, 2 and 3 move up and down, 4 and 5 sweep
    /// left and right while shooting down.
    /// </summary>
    int currentPattern;

    //Projectile related vars
    float lastShotTime;
    /// <summary>
    /// Set to 2 while enraged, doubling projectile scale.
    /// </summary>
    float projectileSizeMultiplier = 1f;

    bool isEnrage;
    /// <summary>
    /// Set as soon as health drops below 4. isEnrage copies it only when the pattern switches.
    /// </summary>
    bool mustEnrageNextPhase;
    /// <summary>
    /// Inspector colours saved in Awake, so the calm look can be restored after enrage recolours
    /// the projectiles.
    /// </summary>
    Color calmProjectileColor1;
    Color calmProjectileColor2;

    void Awake()
    {
        rigid = GetComponent<Rigidbody2D>(); //Get Rigidbody component
        animator = GetComponent<Animator>();
        bossCollider = GetComponent<Collider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        player = FindObjectOfType<PlayerController>();
        
        currentHealthPoint = healthPoint;
        initialPosition = transform.position;
        calmProjectileColor1 = projectileColor1;
        calmProjectileColor2 = projectileColor2;

        movementStartTime = -1f;
        movementPauseStartTime = -1f;
        currentSpeed = speed;

        // Overrides the field initializer, so the boss waits for the proximity check in
        // FixedUpdate.
        canMove = false;
    }

    void FixedUpdate()
    {
        if (isDead)
        {
            return;
        }
        else if (!canMove && Vector3.Distance(player.transform.position, transform.position) < 10f)
        {
            canMove = true;
        }

        if (canMove && canMoveOnHit && GameManager.Instance.IsGameRunning())
        {
            // While the pause marker is -1, the difference is Time.time + 1. Every pause duration
            // used is at most 1, so movement runs once the game has started. After a pattern ends,
            // the boss is held at zero velocity for movementPauseDuration seconds.
            if (Time.time - movementPauseStartTime > movementPauseDuration)
            {
                // First step after a pause: begin timing the next pattern and clear the pause
                // marker.
                if (movementStartTime == -1f)
                {
                    movementStartTime = Time.time;
                    movementPauseStartTime = -1f;
                }

                ManageMovement();
            }
            else
            {
                rigid.velocity = Vector2.zero;
            }

            // ManageMovement has just updated automaticShooting for the current pattern, so only
            // shooting patterns fire here, once per shotInterval.
            if (automaticShooting && Time.time - lastShotTime > shotInterval)
                ShootProjectile();

            // flipX is true when the player is to the right.
            if (player.transform.position.x > transform.position.x)
            {
                spriteRenderer.flipX = true;
            }
            else
            {
                spriteRenderer.flipX = false;
            }
        }
        else
        {
            // Also covers hit-stun and a stopped game, holding the boss in place.
            rigid.velocity = Vector2.zero;
        }
    }

    void ManageMovement()
    {
        bool mustChangePattern = false;

        //Duration have been exceeded. Use the next pattern and enter in movement pause time
        if (Time.time - movementStartTime > movementDuration)
        {
            movementPauseStartTime = Time.time;
            movementStartTime = -1f;
            mustChangePattern = true;
        }

        Vector2 velocity = rigid.velocity;

        //Check boss rage status
        if (!isEnrage && !mustEnrageNextPhase && currentHealthPoint < 4)
        {
            mustEnrageNextPhase = true;
            spriteRenderer.color = new Color(159f / 255f, 0f, 0f);
            projectileDamage += 1;
            projectileSizeMultiplier = 2f;
            projectileColor1 = new Color(251f / 255f, 35f / 255f, 35f / 255f);
            projectileColor2 = new Color(159f / 255, 0f, 0f);
        }
        else if(isEnrage && currentHealthPoint >= 4)
        {
            isEnrage = false;
            mustEnrageNextPhase = false;
            spriteRenderer.color = Color.white;
            projectileDamage -= 1;
            projectileSizeMultiplier = 1f;
            projectileColor1 = calmProjectileColor1;
            projectileColor2 = calmProjectileColor2;
        }

        // Settings depending on current pattern
        if (currentPattern == 0)
        {
            automaticShooting = false;
            currentSpeed = speed * 4;
            movementDuration = 2.5f;
            movementPauseDuration = 1f;

            if(isEnrage)
            {
                currentSpeed *= 2;
                movementDuration /= 2;
            }
        }
        else if (currentPattern == 1)
        {
            automaticShooting = false;
            currentSpeed = speed*4;
            movementDuration = 2.5f;
            movementPauseDuration = 1f;

            if (isEnrage)
            {
                currentSpeed *= 2;
                movementDuration /= 2;
            }
        }
        else if (currentPattern == 2)
        {
            // ShootProjectile later points the horizontal sign toward the player, so here only the
            // non-zero x matters.
            projectileDirection = movementStartLeft ? Vector2.right : Vector2.left;
            automaticShooting = true;
            currentSpeed = speed;
            movementDuration = 4f;
            movementPauseDuration = 0f;
        }
        else if (currentPattern == 3)
        {
            projectileDirection = movementStartLeft ? Vector2.left : Vector2.right;
            automaticShooting = true;
            currentSpeed = speed;
            movementDuration = 4f;
            movementPauseDuration = 1f;
        }
        else if (currentPattern == 4)
        {
            // Straight down has x 0, so ShootProjectile never flips these shots sideways.
            projectileDirection = Vector2.down;
            automaticShooting = true;
            currentSpeed = speed * 2;
            movementDuration = 5f;
            movementPauseDuration = 0f;
        }
        else if (currentPattern == 5)
        {
            projectileDirection = Vector2.down;
            automaticShooting = true;
            currentSpeed = speed * 2;
            movementDuration = 5f;
            movementPauseDuration = 0f;
        }

        // Set the raw velocity for the current pattern
        if(currentPattern == 0)
        {
            velocity = currentSpeed * Vector2.left;
        }
        else if(currentPattern==1)
        {
            velocity = currentSpeed * Vector2.right;
        }
        else if(currentPattern == 2)
        {
            velocity = currentSpeed * Vector2.up;
        }
        else if(currentPattern == 3)
        {
            velocity = currentSpeed * Vector2.down;
        }
        else if (currentPattern == 4)
        {
            velocity = currentSpeed * Vector2.left;
        }
        else if (currentPattern == 5)
        {
            velocity = currentSpeed * Vector2.right;
        }

        //Switch to the next pattern
        if (mustChangePattern)
        {
            // Enrage takes effect only here, at a pattern boundary.
            isEnrage = mustEnrageNextPhase;

            if (currentPattern == 0)
            {
                if (Random.value > 0.5f)
                {
                    currentPattern = 1;
                }
                else
                {
                    movementStartLeft = true;
                    currentPattern = 2;
                }
            }
            else if (currentPattern == 1)
            {

                if (Random.value > 0.5f)
                {
                    currentPattern = 0;
                }
                else
                {
                    movementStartLeft = false;
                    currentPattern = 2;
                }
            }
            else if (currentPattern == 2)
            {
                if (movementStartLeft)
                    currentPattern = 5;
                else
                    currentPattern = 4;
            }
            else if (currentPattern == 3)
            {
                if (Random.value > 0.5f)
                {
                    if (movementStartLeft)
                        currentPattern = 0;
                    else
                        currentPattern = 1;
                }
                else
                {
                    movementStartLeft = !movementStartLeft;
                    currentPattern = 2;
                }
            }
            else if (currentPattern == 4)
            {
                currentPattern = 3;
            }
            else if (currentPattern == 5)
            {
                currentPattern = 3;
            }
        }

        rigid.velocity = velocity;
    }

    //Shoot a projectile
    void ShootProjectile()
    {
        // Stamps the time for the interval check in FixedUpdate. The shot then spawns 1 unit from
        // the boss along its direction, rotated to its heading angle plus 180 degrees. Its scale
        // is the boss's lossy scale times projectileSizeMultiplier.
        lastShotTime = Time.time;

        //Instanciate the projectile
        Projectile projectile = Instantiate(projectilePrefab).GetComponent<Projectile>();

        //Set projectile settings
        projectile.speed = projectileDirection.normalized * projectileSpeed;

        // Turns the horizontal part toward the player. Example: direction (1, 0) with the player
        // on the left becomes (-1, 0).
        if (player.transform.position.x > transform.position.x && projectile.speed.x < 0)
            projectile.speed.x *= -1;
        else if (player.transform.position.x < transform.position.x && projectile.speed.x > 0)
            projectile.speed.x *= -1;

        projectile.damage = projectileDamage;
        projectile.range = projectileRange;
        projectile.color1 = projectileColor1;
        projectile.color2 = projectileColor2;

        //Set projectile positions
        projectile.transform.position = transform.position + (Vector3)projectile.speed.normalized * 1f;
        //Set projectile rotation
        projectile.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(projectile.speed.normalized.y, projectile.speed.normalized.x) * Mathf.Rad2Deg + 180f);
        //Set projectile local scale according to boss local scale
        projectile.transform.localScale = transform.lossyScale * projectileSizeMultiplier;
    }

    void DestroyEnnemy()
    {
        // isDead makes FixedUpdate return early. With the collider off, the body cannot be hit
        // while the death animation plays. A respawn, if allowed, is scheduled by method name
        // after respawnDelay seconds.
        isDead = true;
        rigid.velocity = Vector2.zero;
        canMove = false;
        bossCollider.enabled = false;
        animator.SetBool("Dead", true);
        SoundManager.Instance.PlaySoundEffect(deathSound);

        //Create a new ennemy after a certain amount of time
        if (canRespawn)
            Invoke("CreateEnnemy", respawnDelay);
    }

    /// <summary>
    /// Refills health and reopens the collider and movement right away, without waiting for player
    /// proximity. Only the sprite's alpha is reset, so any enrage tint stays until ManageMovement
    /// sees health at 4 or more.
    /// </summary>
    void CreateEnnemy()
    {
        isDead = false;
        currentHealthPoint = healthPoint;
        bossCollider.enabled = true;
        canMove = true;
        canMoveOnHit = true;

        //Set boss opacity to normal
        Color spriteColor = spriteRenderer.color;
        spriteColor.a = 1;
        spriteRenderer.color = spriteColor;
        animator.SetBool("Dead", false);
    }
    
    public void EnnemyHit()
    {
        if (isInvincible)
            return;

        // Each hit removes exactly 1 health.
        currentHealthPoint--;

        if (currentHealthPoint <= 0)
        {
            //Destroy ennemy here
            DestroyEnnemy();
        }
        else
        {            
            //Set invincibility
            isInvincible = true;
            // A surviving hit disables the collider and stops the body. Invincibility holds until
            // StopHitInvincibility runs.
            canMoveOnHit = !stopMovementOnHit;
            bossCollider.enabled = false;
            rigid.velocity = Vector2.zero;

            //Play animation
            animator.SetTrigger("Hit");
        }
    }

    /// <summary>
    /// Raised by the end of the hit animation
    /// </summary>
    public void StopHitInvincibility()
    {
        isInvincible = false;
        canMoveOnHit = true;
        bossCollider.enabled = true;
    }

    /// <summary>
    /// Puts the boss back at its spawn point and first pattern, idle until the player comes within
    /// 10 units again.
    /// </summary>
    public void Reset()
    {
        transform.position = initialPosition;
        rigid.velocity = Vector2.zero;
        currentHealthPoint = healthPoint;

        movementStartTime = -1f;
        movementPauseStartTime = -1f;
        currentSpeed = speed;
        
        canMove = false;

        currentPattern = 0;

        //Flip the boss sprite direction
        if (player.transform.position.x > transform.position.x)
        {
            spriteRenderer.flipX = true;
        }
        else
        {
            spriteRenderer.flipX = false;
        }
    }

    public bool IsDead()
    {
        return isDead;
    }
}
