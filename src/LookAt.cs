using UnityEngine;

/// <summary>
/// Turns its transform to face target every frame, after the frame's movement. A TextMesh turns
/// its back to the target instead, since text reads the right way round from behind its forward.
/// </summary>
public class LookAt : MonoBehaviour
{
    public Transform target;

    TextMesh textMesh;

    void Awake()
    {
        textMesh = GetComponent<TextMesh>();
    }

    void LateUpdate()
    {
        if (textMesh)
        {
            transform.rotation = Quaternion.LookRotation(transform.position - target.position);
        }
        else
        {
            transform.LookAt(target);
        }
    }
}
