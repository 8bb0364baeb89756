using UnityEngine;

/// <summary>
/// The enemy's territory: a box with this object's position and scale.
/// </summary>
public class TerritoryMarker : MonoBehaviour
{
	public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
}
