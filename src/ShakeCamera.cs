/*
 * Shakes the main camera vertically in 14 moves 0.05 s apart, flipping direction each move and
 * halving the size after every pair; each pair cancels, so the camera ends where it started.
 */
using UnityEngine;
using System.Collections;


public class ShakeCamera : MonoBehaviour {
	
	public void DoCameraShake()
	{
		StartCoroutine(DoShake());
	}
	
	private IEnumerator DoShake()
	{
	    float currentAmount = 0.3f;
        for (int i = 0; i < 14; i++ )
		{
			currentAmount = -currentAmount;
			Camera.main.transform.position += new Vector3(0,currentAmount,0);
			yield return new WaitForSeconds(.05f);
            if (i % 2 == 1)
                currentAmount /= 2;
		}		
	}
}
