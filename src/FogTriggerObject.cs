/*
 * Swaps the global fog settings while the main camera is at or below this object's height, and
 * puts the earlier settings back once it rises above. Update uses isFogTriggerActive to detect
 * crossings, so assigning and restoring happen once per crossing, not every frame. While the fog
 * is applied, an optional volume fog object is hidden and the gradient background is tinted with
 * the fog color.
 */
using UnityEngine;

public class FogTriggerObject : MonoBehaviour {
	public enum FogTriggerType
	{
		InCollider,
		Below,
		Above
	}
	
	#region Public members
	public FogTriggerType fogTriggerType = FogTriggerType.Below;
	public GameObject volumeFogObject;
	public Color fogColor = Color.gray;
	public FogMode fogMode = FogMode.Linear;
	public float fogDensity = 0.02f;
	public float linearFogStart = 10f;
	public float linearFogEnd = 100f;
	#endregion
	
	#region Private members
	bool priorFogEnabled;
	Color priorFogColor;
	FogMode priorFogMode;
	float priorFogDensity;
	float priorLinearFogStart;
	float priorLinearFogEnd;	
	/// <summary>
	/// This is true between an assign and its matching restore, so the snapshot taken on entry is
	/// not overwritten while the fog is applied.
	/// </summary>
	bool isFogTriggerActive;
	#endregion
	
	void AssignFogSettings()
	{
		// The snapshot has to be taken before RenderSettings is overwritten, or restoring would
		// bring back this trigger's own values.
		RecordPriorFogSettings();
		RenderSettings.fog = true;
		RenderSettings.fogColor = fogColor;
		RenderSettings.fogMode = fogMode;
		RenderSettings.fogDensity = fogDensity;
		RenderSettings.fogStartDistance = linearFogStart;
		RenderSettings.fogEndDistance = linearFogEnd;
		if(volumeFogObject)
			volumeFogObject.SetActive(false);
		
		// The static UpdateColors tints all three gradient colors. RestorePriorFogSettings reverts
		// them through the instance on the main camera.
		GradientBackground.UpdateColors(fogColor,fogColor,fogColor);
	}
	
	void RecordPriorFogSettings()
	{
		priorFogEnabled = RenderSettings.fog;
		priorFogColor = RenderSettings.fogColor;
		priorFogMode = RenderSettings.fogMode;
		priorFogDensity = RenderSettings.fogDensity;
		priorLinearFogStart = RenderSettings.fogStartDistance;
		priorLinearFogEnd = RenderSettings.fogEndDistance;
	}
	
	void RestorePriorFogSettings()
	{
		RenderSettings.fog = priorFogEnabled;
		RenderSettings.fogColor = priorFogColor;
		RenderSettings.fogMode = priorFogMode;
		RenderSettings.fogDensity = priorFogDensity;
		RenderSettings.fogStartDistance = priorLinearFogStart;
		RenderSettings.fogEndDistance = priorLinearFogEnd;
		if(volumeFogObject)
			volumeFogObject.SetActive(true);
		
		Camera.main.gameObject.GetComponent<GradientBackground>().RevertToStartColors();
	}
	
	void Update() {
		if(fogTriggerType==FogTriggerType.Below)
		{
			// A camera exactly at this object's height counts as below.
			if(Camera.main.transform.position.y<=transform.position.y)
			{
				if(!isFogTriggerActive)
				{
					isFogTriggerActive=true;
					AssignFogSettings();
				}
			}
			else
			{				
				if(isFogTriggerActive)
				{
					isFogTriggerActive=false;
					RestorePriorFogSettings();
				}
			}
		}
	}
}
