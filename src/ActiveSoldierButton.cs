/*
 * Shows the soldier assigned to a 3D button. AssignSoldier stores the soldier and builds an icon
 * copy of it. Update then runs each frame: once the soldier is gone it clears the target and icon;
 * otherwise it shows the first child's bar, sets its fill from the soldier's health share and
 * colors it by team.
 */
using UnityEngine;

[RequireComponent(typeof(ButtonIn3D))]
public class ActiveSoldierButton : MonoBehaviour
{
    public ButtonIn3D withdrawButton;
    public GameObject icon;

    public ButtonIn3D button { get { return GetComponent<ButtonIn3D>(); } }
    public Soldier targetSoldier { get; private set; }

	// Use this for initialization
	void Start ()
    {
        // Child 0 holds the bar, so it stays hidden until Update finds a live target.
        transform.GetChild(0).gameObject.SetActive(false);
	}

    public void AssignSoldier(Soldier soldier)
    {
        targetSoldier = soldier;
        if (soldier)
        {
            if (icon)
            {
                Destroy(icon);
            }
            // The icon is a copy of the soldier's whole game object, turned into an icon under
            // this transform; any earlier icon is destroyed first so copies don't pile up.
            icon = (GameObject) Instantiate(soldier.gameObject);
            icon.GetComponent<Soldier>().MakeIcon(transform, false);
        }
    }
    // Update is called once per frame
	void Update ()
    {
        //PRUNE INVALID TARGETS_________------
        if (targetSoldier == null || targetSoldier.gameObject == null)
        {
            // Unity's null check also catches destroyed soldiers, so a dead target hides the bar
            // and removes its icon.
            transform.GetChild(0).gameObject.SetActive(false);
            targetSoldier = null;
            Destroy(icon);
            icon = null;
            return;
        }

        //UPDATE BAR __------
        transform.GetChild(0).gameObject.SetActive(true);
        // The bar takes the health share as a float; for example 30 of 120 health draws 0.25.
        transform.GetChild(0).GetChild(1).gameObject.GetComponent<EnergyBar>().percentageToDraw = 
            (float) (targetSoldier.healthPoints / targetSoldier.maxHealthPoints);
        targetSoldier.SetEnergyBarColorByTeam( transform.GetChild (0).GetChild (1).gameObject.GetComponent<EnergyBar> () );

    }
}
