/*
 * Swaps every renderer under a target object to targetMaterial and later restores the material
 * each one had, which is kept per renderer in originalMaterials between the add and remove calls.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gives the enemy's objects the enemy material, and the player's their own back.
/// </summary>
public class MaterialSwitcher : MonoBehaviour
{
	public Material targetMaterial;

	Dictionary<Renderer, Material> originalMaterials = new Dictionary<Renderer, Material>();

	public void AddTargetObject(GameObject target)
	{
		foreach (Renderer renderer in AltaNix.Utilities.FindChildrenOfType<Renderer>(target)) {
			// A renderer that was already swapped keeps its first saved material, and one that was
			// never added is skipped on removal.
			if (!originalMaterials.ContainsKey(renderer)) {
				originalMaterials[renderer] = renderer.sharedMaterial;
				renderer.material = targetMaterial;
			}
		}
	}

	public void RemoveTargetObject(GameObject target)
	{
		foreach (Renderer renderer in AltaNix.Utilities.FindChildrenOfType<Renderer>(target)) {
			Material original;
			if (originalMaterials.TryGetValue(renderer, out original)) {
				renderer.material = original;
				originalMaterials.Remove(renderer);
			}
		}
	}
}
