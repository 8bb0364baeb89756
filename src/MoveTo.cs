using UnityEngine;

/// <summary>
/// Eases its transform's world position toward moveToTargetPosition while moved in, and toward
/// moveBackPosition otherwise. A new MoveTo is not moved in, so it heads for moveBackPosition.
/// </summary>
public class MoveTo : MonoBehaviour
{
    public Vector3 moveToTargetPosition;
    /// <summary>
    /// Starts as the position the object had in Awake.
    /// </summary>
    public Vector3 moveBackPosition;
    /// <summary>
    /// Each frame covers rate * Time.deltaTime of the remaining distance, so a higher rate arrives
    /// sooner; at 5 about nine tenths of the way is done in half a second.
    /// </summary>
    public float rate = 5;

    bool isMovedIn = false;
    /// <summary>
    /// Time.time at which a timed MoveIn heads back; negative while it stays.
    /// </summary>
    float moveBackTime = -1;

    void Awake()
    {
        moveBackPosition = transform.position;
    }

    void Update()
    {
        if (isMovedIn && moveBackTime >= 0 && Time.time >= moveBackTime)
        {
            MoveBackToStart();
        }

        Vector3 target = isMovedIn ? moveToTargetPosition : moveBackPosition;
        transform.position = Vector3.Lerp(transform.position, target, rate * Time.deltaTime);
    }

    /// <summary>
    /// Heads for moveToTargetPosition, and back after the given seconds; with -1, or no time, it
    /// stays there.
    /// </summary>
    public void MoveIn(float seconds = -1)
    {
        isMovedIn = true;
        moveBackTime = seconds < 0 ? -1 : Time.time + seconds;
    }

    public void MoveInToNewPosition(Vector3 position, float seconds)
    {
        moveToTargetPosition = position;
        MoveIn(seconds);
    }

    public void MoveBackToStart()
    {
        isMovedIn = false;
        moveBackTime = -1;
    }
}
