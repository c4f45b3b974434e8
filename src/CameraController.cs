using System;
using UnityEngine;

/// <summary>
/// Only the vertical position is smoothed. Each frame x snaps to the target plus offsetX, and z
/// stays at -10.
/// </summary>
public class CameraController : MonoBehaviour
{
    public CameraConf camConfig = new CameraConf();
    
    GameObject toFollow;

    //If set to true, the camera will try to catch up the player position
    bool mustCatchUpPlayer = true;

    //Minimum camera speed
    float minSpeed = 0.5f;

    void OnEnable()
    {
        // Subscribed here and removed in OnDisable so the static events stop calling a disabled or
        // destroyed camera.
        GameEvents.OnGameStart += StartFollow;
        GameEvents.OnPlayerDie += StopFollow;
    }

    void OnDisable()
    {
        GameEvents.OnGameStart -= StartFollow;
        GameEvents.OnPlayerDie -= StopFollow;
    }

    void LateUpdate()
    {
        if (toFollow != null)
        {
            Vector3 posToReach = new Vector3(toFollow.transform.position.x + camConfig.offsetX, transform.position.y, -10f);

            //If the player go out of the camera's sight
            //The camera will catch up the player
            if (toFollow.transform.position.y > transform.position.y 
                + Mathf.Min(-camConfig.offsetY + camConfig.horizontalLaneSize / 2, 5.4f) //5.4 represent the limit of the level bounds on the top
                || toFollow.transform.position.y < transform.position.y - Mathf.Min(camConfig.offsetY + camConfig.horizontalLaneSize / 2, 5.4f))
            {
                // With the default config (lane 6, offsetY 0), catch-up starts once the target is
                // more than 3 above or below the camera. Each bound is capped at 5.4.
                mustCatchUpPlayer = true;
            }

            if(mustCatchUpPlayer)
            {
                posToReach.y = LerpCameraVerticalPosition(toFollow.transform.position.y + camConfig.offsetY);
            }

            transform.position = posToReach;
        }
    }

    /// <summary>
    /// If mustCatchUpPlayer is true then the camera will follow the player until it reach his position
    /// The speed is restricted to a minimum to prevent the camera to follow the player for too long (not reaching the vertical position at all)
    /// </summary>
    /// <param name="posToReach">posToReach represent the vertical position to reach</param>
    /// <returns></returns>
    private float LerpCameraVerticalPosition(float posToReach)
    {
        // Example: movement 2 and cameraSpeed 3 give speed 6, so the camera moves 6 * deltaTime
        // this frame. At movement 0.1 the speed is 0.3, below minSpeed, so it moves at 0.5 per
        // second instead.
        float movement = posToReach - transform.position.y;
        float speed = movement * camConfig.cameraSpeed;

        //Verify if we are not going too slow (which may result of the camera to never reach the desired position)
        if(Mathf.Abs(speed) < minSpeed)
        {
            //If we are too close to the target position, we stop following the player and return the desired position
            //Note: The ">=" is used because when the minSpeed will be lower than the distance to the target position, the camera will oscillate indefinitely
            if (minSpeed * Time.deltaTime >= Mathf.Abs(movement))
            {
                // Snapping ends catch-up. It restarts only when the target leaves the lane or the
                // config changes.
                mustCatchUpPlayer = false;
                return posToReach;
            }

            //Else, we increase the speed to reach the target position
            return transform.position.y + minSpeed * Mathf.Sign(movement) * Time.deltaTime;
        }

        //Return a lerp of the camera position from its current position to the position to reach
        return transform.position.y + movement * camConfig.cameraSpeed * Time.deltaTime;
    }

    public void ChangeCameraConf(CameraConf newConf)
    {
        camConfig = newConf;
        // Forces a re-centre so new offsets apply even while the target stays inside the lane.
        mustCatchUpPlayer = true;
    }

    void StartFollow()
    {
        // Null when no object has the player tag. LateUpdate then skips following.
        toFollow = GameObject.FindGameObjectWithTag(GameUtils.TAG_PLAYER);
    }

    void StopFollow()
    {
        toFollow = null;
    }
}

[Serializable]
public class CameraConf
{
    public float horizontalLaneSize;
    public float cameraSpeed;
    public float offsetX;
    public float offsetY;

    public CameraConf()
    {
        this.horizontalLaneSize = 6f;
        this.cameraSpeed = 3f;
        this.offsetX = 2f;
        this.offsetY = 0f;
    }

    public CameraConf(float horizontalLaneSize, float cameraSpeed, float offsetX, float offsetY)
    {
        this.horizontalLaneSize = horizontalLaneSize;
        this.cameraSpeed = cameraSpeed;
        this.offsetX = offsetX;
        this.offsetY = offsetY;
    }
}
