using UnityEngine;

/// <summary>
/// Tutorial progress of the player, kept on the CapGameManager object and saved with the game.
/// </summary>
public class Tutorials : MonoBehaviour
{
	public int currentTutorial { get; set; }
}
