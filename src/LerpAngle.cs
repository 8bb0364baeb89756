using UnityEngine;

/// <summary>
/// Eases its transform's euler angles toward eulerTarget every frame, each axis the short way
/// round.
/// </summary>
public class LerpAngle : MonoBehaviour
{
    public Vector3 eulerTarget;

    /// <summary>
    /// Each frame makes rate * Time.deltaTime of the remaining turn, as MoveTo does with distance.
    /// </summary>
    const float rate = 5;

    void Update()
    {
        Vector3 euler = transform.eulerAngles;
        float t = rate * Time.deltaTime;
        euler.x = Mathf.LerpAngle(euler.x, eulerTarget.x, t);
        euler.y = Mathf.LerpAngle(euler.y, eulerTarget.y, t);
        euler.z = Mathf.LerpAngle(euler.z, eulerTarget.z, t);
        transform.eulerAngles = euler;
    }
}
