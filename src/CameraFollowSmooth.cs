using UnityEngine;

/// <summary>
/// Follows a target each Late or Fixed update, using one of four placement modes, then keeps above
/// terrain, out of the avoid band and the height of obstructions.
/// </summary>
public class CameraFollowSmooth : MonoBehaviour
{
    /// <summary>
    /// Since inspector drop-down doesn't support enums with negative values we need manual mapping
    /// </summary>
    public enum UpdateTiming 
    {
        Fixed = 0,
        Late = 1,
    }

    public enum FollowMode
    {
        OpenRotation = 0,
        BiasX = 1,
        BiasZ = 2,
        TargetAngle = 3,
    }


    public Transform target;
    public float targetAngle;

    /// <summary>
    /// the camera should be updated here to respect the way our game works the best.
    /// Fixed Update is used for many critical game mechanics, like ball forces, and
    /// putting the camera here forces it to be more delayed, which can make weird lag when
    /// bouncing the ball.
    /// The delay is more easily disguised in background Update().
    /// Use LateUpdate():
    ///  - only view or camera code is affected by the change - for instance camera smoothing during
    ///    normal update is ok
    /// Use FixedUpdate():
    ///  - any image effects or critical game mechanics.
    /// </summary>
    public UpdateTiming updateTiming = UpdateTiming.Late;
    public float distanceFromTarget = 10f;
    public float heightFromTarget = 5f;
    public Vector3 lookAtOffset;
    public bool makeLookAtOffsetForwardVectorRelative = false;
    public Vector3 positionOffset;
    public bool makePositionOffsetForwardVectorRelative = false;
    public bool moveUpWhenTargetObstructed = false;
    public float movementDamping = 2.0f;
    public float rotationDamping = 3.0f;

    /// <summary>
    /// Makes sure that the camera doesn't end up at height exactly at the "avoidHeight" level (if avoidRange is not 0).
    /// If it gets below, it is set to the avoidHeight - avoidRange. 
    /// If it gets above, it becomes the avoidHeight + avoidRange.
    /// </summary>
    public float avoidHeight = 0f;

    /// <summary>
    /// height size of the range to avoid around the "avoidHeight" (ignored when 0).
    /// </summary>
    public float avoidRange = 0f;

    /// <summary>
    /// The methodology of how to make the camera follow the action. Beware that OpenRotation allows the user to detach from every game mechanics
    /// by rotating the camera away so in most cases should be used with a new camera or better said with a free-roaming camera, 
    /// or used in non-critical gameplay (menus etc.).
    /// </summary>
    public FollowMode followMode = FollowMode.OpenRotation;

	public Terrain terrainToKeepAbove;
	private float obstructionOffset = 0;
    private float obstructionOffsetMax = 20f;

	void LateUpdate()
	{
		if (updateTiming == UpdateTiming.Late)
		{
            UpdatePositionAndRotation();
		}
	}

    void FixedUpdate()
    {
        if (updateTiming == UpdateTiming.Fixed) 
        {
            UpdatePositionAndRotation();
        }
    }

	bool isTargetObstructed
	{
		get 
		{
			// Tests from the camera's current position, not from its next one.
			return isTargetObstructedWithCameraAtPostition(transform.position);
		}
	}


	bool isTargetObstructedWithCameraAtPostition(Vector3 position)
	{
		bool targetVisible = false;
		RaycastHit hitInfo;
        Vector3 lookPosition = target.position;

        // HARD CODED HACK FIX TO AVOID HITTING WALLS WITH THE CAMERA - IF THE LOOK AT OBJECT IS THERE, AIM FOR IT INSTEAD!
        Transform camTarg = target.gameObject.transform.FindChild("CameraTarget");
        if (camTarg)
        {
            lookPosition = camTarg.position;
        }

		// The ray reaches one unit past the look point; the target counts as visible only if the
		// first thing hit belongs to the target's root, or has a ColliderNotify pointing at it.
		// Hitting nothing also counts as obstructed.
		if (Physics.Raycast (position, lookPosition - position, out hitInfo, (lookPosition - position).magnitude + 1)) 
		{
			ColliderNotify colliderNotify = hitInfo.collider.GetComponent<ColliderNotify>();

			if (hitInfo.collider.transform.root == target.root)
			{
				targetVisible = true;
			}
			else if (colliderNotify && colliderNotify.objectToNotify.transform.root == target.root)
			{
				targetVisible = true;
			}
		}

		return !targetVisible;
	}

    void UpdatePositionAndRotation()
    {
        Vector3 finalPosition = Vector3.zero;

        if (!target)
            return;

        float finalHeight = target.position.y + heightFromTarget + positionOffset.y;
        if (avoidRange != 0 && finalHeight >= (avoidHeight - avoidRange) && finalHeight <= (avoidHeight + avoidRange))
        {
            // With height 0 and range 4, -1.9 snaps to -4 and 1.9 snaps to 4.
            if (finalHeight > avoidHeight)
            {
                finalHeight = avoidHeight + avoidRange;
            }
            else
            {
                finalHeight = avoidHeight - avoidRange;
            }
        }

        float wantedHeight = finalHeight;

        if (followMode == FollowMode.TargetAngle)
        {
            // Wraps the angle into [0, 360), for example -30 becomes 330.
            targetAngle %= 360;

            if (targetAngle < 0)
            {
                targetAngle += 360;
            }

            Quaternion rotation = Quaternion.Euler(0, targetAngle, 0);
            Vector3 position = target.position - (rotation * Vector3.forward * distanceFromTarget);
            position += positionOffset;

            position.y = wantedHeight;
            finalPosition = Vector3.Lerp(transform.position, position, movementDamping * Time.deltaTime);

            finalPosition = MoveUpForObstructions(finalPosition, wantedHeight);
        }
        else if (followMode == FollowMode.OpenRotation)
        {
            float wantedAngle = target.eulerAngles.y;

            float currentAngle = Mathf.LerpAngle(transform.eulerAngles.y, wantedAngle, rotationDamping * Time.deltaTime);
            Quaternion rotation = Quaternion.Euler(0, currentAngle, 0);
            Vector3 position = target.position - (rotation * Vector3.forward * distanceFromTarget);
            position += positionOffset;

            position.y = wantedHeight;
            // OpenRotation smooths position with rotationDamping, where the other modes use
            // movementDamping.
            finalPosition = Vector3.Lerp(transform.position, position, rotationDamping * Time.deltaTime);

            finalPosition = MoveUpForObstructions(finalPosition, wantedHeight);
        }
        else if (followMode == FollowMode.BiasX)
        { // keep the camera and target on the same Z plane.  don't rotate on this axis.  move only on X and Y
            // The camera stays distanceFromTarget behind the target along -Z.
            float newZ = target.position.z - distanceFromTarget + positionOffset.z;
            float newX = target.position.x + positionOffset.x;
            finalPosition = new Vector3(newX, wantedHeight, newZ);
            finalPosition = Vector3.Lerp(transform.position, finalPosition, movementDamping * Time.deltaTime);

            finalPosition = MoveUpForObstructions(finalPosition, wantedHeight);
        }
        else if (followMode == FollowMode.BiasZ)
        {
            float wantedZ = target.position.z + positionOffset.z;

            float zPos = Mathf.Lerp(transform.position.z, wantedZ, rotationDamping * Time.deltaTime);
            float wantedX = target.position.x - distanceFromTarget + positionOffset.x;

            float xPos = Mathf.Lerp(transform.position.x, wantedX, rotationDamping * Time.deltaTime);
            finalPosition = new Vector3(xPos, wantedHeight, zPos);

            finalPosition = MoveUpForObstructions(finalPosition, wantedHeight);
        }

        if (terrainToKeepAbove)
        {
            float terrainHeightPlusOne = terrainToKeepAbove.SampleHeight(finalPosition) + 1;
            if (terrainHeightPlusOne > finalPosition.y)
            {
                finalPosition.y = terrainHeightPlusOne;
            }
        }

        transform.position = finalPosition;


        if (avoidRange != 0)
        {
            // After smoothing, a height that falls back into the avoid band is reset to
            // finalHeight, which ignores the obstruction offset.
            if (transform.position.y >= (avoidHeight - avoidRange) && transform.position.y <= (avoidHeight + avoidRange))
            {
                Vector3 newPos = transform.position;
                newPos.y = finalHeight;
                transform.position = newPos;
            }
        }

        Vector3 finalLookAtOffset = lookAtOffset;
        if (makeLookAtOffsetForwardVectorRelative)
        {
            Vector3 trueForward = target.forward;
            trueForward.y = 0;
            Vector3 trueRight = target.right;
            trueRight.y = 0;

            // x along the flattened right, y straight up and z along the flattened forward.
            finalLookAtOffset = lookAtOffset.x * trueRight + lookAtOffset.y * Vector3.up;
            finalLookAtOffset += lookAtOffset.z * trueForward;
        }

        Quaternion lookRotation = Quaternion.LookRotation((target.position + finalLookAtOffset) - transform.position);
        transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, rotationDamping * Time.deltaTime);
    }

    /// <summary>
    /// The offset climbs by deltaTime per update, about 1 unit per second, while blocked, capped
    /// near obstructionOffsetMax + targetHeight; it drops only when one unit lower is also clear,
    /// which avoids bouncing.
    /// </summary>
    Vector3 MoveUpForObstructions(Vector3 targetPosition, float targetHeight)
    {
        if (!moveUpWhenTargetObstructed)
        {
            return targetPosition;
        }

        Vector3 newTargetPosition = targetPosition;

        if (isTargetObstructedWithCameraAtPostition(targetPosition + new Vector3(0, obstructionOffset, 0)))
        {
            if (obstructionOffset < obstructionOffsetMax + targetHeight)
            {
                obstructionOffset += Time.deltaTime;
            }
        }
        else if (obstructionOffset > 0 && !isTargetObstructedWithCameraAtPostition(targetPosition + new Vector3(0, obstructionOffset - 1, 0)))
        {
            obstructionOffset -= Time.deltaTime;
        }

        newTargetPosition += new Vector3(0, obstructionOffset, 0);

        return newTargetPosition;
    }
}
