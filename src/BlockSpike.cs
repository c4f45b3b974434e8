/*
 * Damages the player while it stays in contact with this block, checking each contact point's
 * normal against the spike faces enabled on the block.
 */
using UnityEngine;

public class BlockSpike : MonoBehaviour
{
    public bool UpSpike;
    public bool DownSpike;
    public bool LeftSpike;
    public bool RightSpike;

    //Inflict damage to the player if he collide the blockspike
    void OnCollisionStay2D(Collision2D coll)
    {
        if (coll.collider.CompareTag(GameUtils.TAG_PLAYER))
        {
            PlayerController player = coll.collider.GetComponent<PlayerController>();            

            // Each contact can deal at most 1 damage: the continue statements stop one contact
            // from matching several faces. A 0.5 threshold accepts normals within about 60 degrees
            // of the face's axis. This runs on every physics step of contact, so TakeDamage may be
            // called repeatedly.
            foreach (var collisionPoint in coll.contacts)
            {
                if (UpSpike && collisionPoint.normal.y < -0.5)
                {
                    player.TakeDamage(1);
                    continue;
                }
                
                if (DownSpike && collisionPoint.normal.y > 0.5)
                {
                    player.TakeDamage(1);
                    continue;
                }
                
                if (LeftSpike && collisionPoint.normal.x > 0.5)
                {
                    player.TakeDamage(1);
                    continue;
                }

                if (RightSpike && collisionPoint.normal.x < -0.5)
                {
                    player.TakeDamage(1);
                }
            }
        }
    }
}
