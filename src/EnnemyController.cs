/*
 * Drives a patrolling enemy that sets its velocity on one axis every physics step and faces the
 * player. Hits lower its health: a surviving hit freezes it in an invincible state until
 * StopHitInvincibility runs, and a lethal hit disables it and can schedule a respawn. Reset puts
 * it back at its start, alive.
 */
using UnityEngine;

/// <summary>
/// Patrols along one axis at constant speed and reverses when a contact normal points mostly
/// along that axis.
/// </summary>
public class EnnemyController : MonoBehaviour, IEnnemy
{
    public int healthPoint = 1;
    public float speed = 2f;
    public bool canRespawn = true;
    public float respawnDelay = 5f;
    public bool verticalMovement;
    public AudioClip deathSound;

    //Components
    Rigidbody2D rigid;
    Animator animator;
    BoxCollider2D boxCollider;
    SpriteRenderer spriteRenderer;

    //Misc
    Vector3 initialPosition;
    bool canMove = true;
    int currentHealthPoint;
    /// <summary>
    /// Sign of travel along the patrol axis: 1 toward positive, -1 toward negative. It is
    /// multiplied by speed.
    /// </summary>
    int movementWay = 1;
    bool isInvincible;

    void Awake()
    {
        rigid = GetComponent<Rigidbody2D>(); //Get Rigidbody component
        animator = GetComponent<Animator>();
        boxCollider = GetComponent<BoxCollider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        currentHealthPoint = healthPoint;
        initialPosition = transform.position;
    }

    void FixedUpdate()
    {
        if (canMove && GameManager.Instance.IsGameRunning())
        {
            // Only the patrol axis is overwritten, so the other component, such as gravity-driven
            // fall, keeps its physics value.
            Vector2 velocity = rigid.velocity;

            if (verticalMovement)
            {
                velocity.y = speed * movementWay;
            }
            else
            {
                velocity.x = speed * movementWay;
            }

            rigid.velocity = velocity;
            // flipX is true when the player is to the right.
            spriteRenderer.flipX = GameManager.Instance.GetPlayer().transform.position.x > transform.position.x;
        }
        else
        {
            rigid.velocity = Vector2.zero;
        }
    }

    /// <summary>
    /// The body stops and the collider is disabled, so it cannot be hit again. canMove stays false
    /// until CreateEnnemy or Reset runs.
    /// </summary>
    void DestroyEnnemy()
    {
        rigid.velocity = Vector2.zero;
        canMove = false;
        boxCollider.enabled = false;
        animator.SetBool("Dead", true);
        SoundManager.Instance.PlaySoundEffect(deathSound);

        //Invoke respawn after X seconds
        if (canRespawn)
            Invoke("CreateEnnemy", respawnDelay);
    }

    void CreateEnnemy()
    {
        currentHealthPoint = healthPoint;
        boxCollider.enabled = true;
        canMove = true;

        //Set opacity to normal
        Color spriteColor = spriteRenderer.color;
        spriteColor.a = 1;
        spriteRenderer.color = spriteColor;
        animator.SetBool("Dead", false);

        // Faces the player on revival, since FixedUpdate sets the flip only while moving.
        spriteRenderer.flipX = GameManager.Instance.GetPlayer().transform.position.x > transform.position.x;
    }

    public void EnnemyHit()
    {
        if (isInvincible)
            return;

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
            // A surviving hit stops motion and disables the collider until StopHitInvincibility
            // restores both.
            canMove = false;
            boxCollider.enabled = false;
            rigid.velocity = Vector2.zero;

            //Play animation
            animator.SetTrigger("Hit");
        }
    }

    public void StopHitInvincibility()
    {
        isInvincible = false;
        canMove = true;
        boxCollider.enabled = true;
    }

    /// <summary>
    /// Restores the start position and positive direction, then revives through CreateEnnemy.
    /// </summary>
    public void Reset()
    {
        transform.position = initialPosition;
        rigid.velocity = Vector2.zero;
        movementWay = 1;

        CreateEnnemy();
        // Cancels a respawn still pending from an earlier death, so it does not fire after the
        // reset.
        CancelInvoke("CreateEnnemy");
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        foreach (var collisionPoint in coll.contacts)
        {
            // Only the normal's part along the patrol axis counts, and the 0.9 threshold ignores
            // slopes. When several contacts match, the last one decides the direction.
            float normal = verticalMovement ? collisionPoint.normal.y : collisionPoint.normal.x;
            if (normal > 0.9)
            {
                movementWay = 1;
            }
            else if (normal < -0.9)
            {
                movementWay = -1;
            }
        }
    }
}
