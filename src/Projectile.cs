/*
 * Moves a projectile in a straight line at a fixed velocity, blinks it between two colours, and
 * destroys it after it travels its range or, when configured, after hitting the player.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public Vector2 speed = Vector2.left;
    public float range = 10f;
    public int damage = 1;
    public Color color1 = Color.white;
    public Color color2 = Color.gray;
    public bool mustBeDestroyedOnHit = true;

    public float SwitchColorInterval = 0.16f;

    SpriteRenderer spriteRenderer;
    Vector3 initialPos;
    
    bool destroyed;

    void Start()
    {
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        initialPos = transform.position;
        spriteRenderer.color = color1;

        // BlinkColor swaps colours every SwitchColorInterval seconds until the object is
        // destroyed.
        InvokeRepeating("BlinkColor", 0f, SwitchColorInterval);
    }

    void Update()
    {
        if (!destroyed)
        {
            // Range is measured from the spawn point captured in Start. Example: range 10 at speed
            // (-1, 0) ends the projectile after about 10 seconds.
            if (Vector3.Distance(initialPos, transform.position) >= range)
            {
                DestroyProjectile();
                return;
            }

            transform.position += (Vector3)speed * Time.deltaTime;
        }
    }

    void BlinkColor()
    {
        if (spriteRenderer.color == color1)
        {
            spriteRenderer.color = color2;
        }
        else
        {
            spriteRenderer.color = color1;
        }
    }

    public void DestroyProjectile()
    {
        // Destroy takes effect at the end of the frame, so the flag stops Update from moving the
        // projectile meanwhile.
        destroyed = true;
        Destroy(gameObject);
    }

    public void OnPlayerHit()
    {
        if (mustBeDestroyedOnHit)
            DestroyProjectile();
    }
}
