/*
 * Moves a platform back and forth at constant speed between its start and start plus movement. It
 * steers toward whichever end it has moved a full segment away from, and exposes its current
 * velocity.
 */
using UnityEngine;

public class PlatformMovable : MonoBehaviour
{
    public float speed;
    public Vector2 movement;

    Rigidbody2D rigid;
    Vector2 startPos;
    Vector2 endPos;
    Vector2 currentMovement;

    float movementDistance;

    void Awake()
    {
        rigid = GetComponent<Rigidbody2D>();
        startPos = transform.position;
        endPos = (Vector2)transform.position + movement;
        movementDistance = Vector2.Distance(startPos, endPos);
    }

    void FixedUpdate()
    {
        if (GameManager.Instance.IsGameRunning())
        {
            // Reaching or passing the far end (distance from start at least the segment length)
            // turns it back toward the start. Reaching the start turns it toward the end. Between
            // the ends, the last direction is kept. Example: movement (4, 0) gives a segment
            // length of 4.
            if (Vector2.Distance(transform.position, startPos) > movementDistance
                || Mathf.Approximately(Vector2.Distance(transform.position, startPos), movementDistance))
                currentMovement = startPos - (Vector2)transform.position;
            else if (Vector2.Distance(transform.position, endPos) > movementDistance
                     || Mathf.Approximately(Vector2.Distance(transform.position, endPos), movementDistance))
                currentMovement = endPos - (Vector2)transform.position;

            rigid.velocity = currentMovement.normalized * speed;
        }
        else
        {
            rigid.velocity = Vector2.zero;
        }
    }

    public Vector2 GetCurrentSpeed()
    {
        // The velocity FixedUpdate applies while the game runs. It is zero before a direction has
        // been set.
        return currentMovement.normalized * speed;
    }

    public void ResetPosition()
    {
        transform.position = startPos;
        // Heads back toward the end, so motion resumes without waiting for an endpoint check.
        currentMovement = endPos - (Vector2)transform.position;
    }
}
