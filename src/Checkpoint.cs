/*
 * Activates a checkpoint the first time the player enters its trigger: it registers with
 * GameManager, switches the animation and starts particles.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
    Animator anim;
    ParticleSystem particle;
    bool checkpointEnabled;

    void Awake()
    {
        anim = GetComponent<Animator>();
        particle = GetComponentInChildren<ParticleSystem>();
    }

    public void EnableCheckpoint()
    {
        // Guard keeps repeat calls from registering the checkpoint or replaying effects again.
        if (checkpointEnabled)
            return;

        GameManager.Instance.SetCheckpoint(gameObject);
        anim.SetBool("Enabled", true);
        checkpointEnabled = true;
        particle.Play();
    }

    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.CompareTag(GameUtils.TAG_PLAYER) && !checkpointEnabled)
            EnableCheckpoint();
    }
}
