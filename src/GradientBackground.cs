using UnityEngine;

/// <summary>
/// Background behind the scene, on the main camera, in three bands: children 0 (top), 1 (centre)
/// and 2 (bottom), each coloured through its renderer's material. The colours the bands have in
/// Awake are the start colours.
/// </summary>
public class GradientBackground : MonoBehaviour
{
    static GradientBackground instance;

    Color[] startColors = new Color[3];

    void Awake()
    {
        instance = this;
        for (int i = 0; i < startColors.Length; i++)
        {
            startColors[i] = transform.GetChild(i).GetComponent<Renderer>().material.color;
        }
    }

    public static void UpdateColors(Color top, Color centre, Color bottom)
    {
        instance.SetColors(top, centre, bottom);
    }

    public void RevertToStartColors()
    {
        SetColors(startColors[0], startColors[1], startColors[2]);
    }

    void SetColors(Color top, Color centre, Color bottom)
    {
        transform.GetChild(0).GetComponent<Renderer>().material.color = top;
        transform.GetChild(1).GetComponent<Renderer>().material.color = centre;
        transform.GetChild(2).GetComponent<Renderer>().material.color = bottom;
    }
}
