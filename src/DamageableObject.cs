using UnityEngine;
using System.Linq;

/// <summary>
/// Class representing an object that can be damaged.
/// </summary>
public class DamageableObject : MonoBehaviour
{
    /// <summary>
    /// Far in the past, so a fresh object reads as never recently damaged.
    /// </summary>
    private const float lastDamageStartTime = -999999.0f;

    public const float BattleTowerDamageModifier = 0.05f;

    // Health bar over this object.
    public GameObject meter;
    public Vector3 meterOffset;

    [HideInInspector]
    public string displayName;
    [HideInInspector]
    public string description;
    [HideInInspector]
    public double cost;

    public double baseMaxHealthPoints = 10.0;

    protected Camera uiCamera;

    public double healthPoints { get; protected set; }

    // Color last applied to healthbar.
    private Color lastColor = Color.black;

    // Health value last shown on the meter.
    private double lastMeterHealthPoints;


    public virtual double maxHealthPoints
    {
        get { return baseMaxHealthPoints; }
    }

    public bool isPlayer
    {
        get { return tag == "Player"; }
    }

    public BattleManager battle { get; private set; }

    public float lastDamagedTime { get; private set; }

    public bool isDead { get; protected set; }

	//-------------------------------------------------------------------------
    protected virtual void Awake()
    {
        battle = FindObjectOfType<BattleManager>();
        uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

        healthPoints = maxHealthPoints;

        // Clone the health bar prefab onto this object.
        meter = Instantiate(meter);
        meter.SetActive(false);

        lastDamagedTime = lastDamageStartTime;
	}

	//-------------------------------------------------------------------------
    private void OnDestroy()
    {
        if (meter) Destroy(meter);
    }

    private void OnDisable()
    {
        if (meter) meter.SetActive(false);
    }

    private void OnEnable()
    {
        if (meter) UpdateMeter();
    }

    /// <summary>
    /// Sets both current and base maximum; isDead is only cleared for a positive value and never
    /// set here.
    /// </summary>
    public void ResetHealth(float newMaximum)
    {
        healthPoints = baseMaxHealthPoints = newMaximum;
        if (healthPoints > 0) isDead = false;
    }

    /// <summary>
    /// Deactivates this DamageableObject.
    /// </summary>
    public virtual void DoDeath(bool doTeamTransfer = true)
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// NOTE: damage is multiplied by BattleTowerDamageModifier for BattleTowers
    /// </summary>
    public void ApplyDamage(double damage, bool saveUpdate = true)
    {
        lastDamagedTime = Time.time;

        BattleTower battleTower = GetComponent<BattleTower>();
        // Towers take only 5% of incoming damage, e.g. 100 damage removes 5 health points.
        if (battleTower)     // We do this here because several things apply damage to a BattleTower.
        {
            // Ignore damage from competitor settlements that are no longer the highest settlement in the region.
            if (battleTower.isSettlement && !battleTower.settlement.isHighestActive) return;

            healthPoints -= damage * BattleTowerDamageModifier;     // Same as "/ (1 / BattleTowerDamageModifier)"

            // Only tower health schedules a save; other objects are not persisted here.
            if (saveUpdate)
            {
                CapGameManager.ScheduleSave();
            }
        }
        else
        {
            healthPoints -= damage;
        }

        // clamp the ranges
        if (healthPoints <= 0)
        {
            healthPoints = 0;
            // DoDeath runs on every hit that leaves health at or below zero, not just the first.
            DoDeath();
        }

        if (healthPoints > maxHealthPoints)
        {
            healthPoints = maxHealthPoints;
        }
    }

	//-------------------------------------------------------------------------
    protected void UpdateMeter() 
    {
        // The meter is only placed while a battle manager and main camera exist; otherwise it
        // keeps its last state.
        if (battle && ViewManager.instance && ViewManager.instance.mainCamera)
        {
            if (isDead)
            {
                if (meter.activeSelf) meter.SetActive(false);
                return;
            }
            Bounds bounds = GetComponent<Collider>().bounds;

            Vector3 top = transform.position;
            top.y = bounds.max.y;       // height of the top of the object, so the meter hovers above
            top += meterOffset;         // any additional offset set in the editor

            meter.transform.position = AltaNix.Utilities.TranslatePointBetweenCameras(
                    top,
                    ViewManager.instance.mainCamera,
                    uiCamera);
            meter.transform.eulerAngles = Vector3.zero;

            EnergyBar energyBar = meter.transform.GetChild(0).GetComponent<EnergyBar>();

            // Update the percentage meter on anything whose meter value changed since last update.
            if (lastMeterHealthPoints != healthPoints)
            {
                lastMeterHealthPoints = healthPoints;

                // Always show a little bit of meter, so it doesn't disappear when at 0.
                energyBar.percentageToDraw = BattleTowerDamageModifier + (float)((healthPoints / maxHealthPoints) * (1.0f - BattleTowerDamageModifier));
            }

            SetEnergyBarColorByTeam(energyBar);

            if (CapGameManager.instance && CapGameManager.instance.debugKeys)
            {
                ButtonIn3D tapListener = meter.transform.GetChild(0).GetComponent<ButtonIn3D>();

                if (tapListener != null && tapListener.IsTapped(false))
                {
                    // Debug tap changes health by an eighth of max; for towers the amount is
                    // divided by the modifier so the net change is still an eighth.
                    double amount = maxHealthPoints / 8.0;

                    // Subtract if holding down Left Shift
                    if (Input.GetKey(KeyCode.LeftShift))
                    {
                        amount = -amount;
                    }
                    if (GetComponent<BattleTower>())
                    {
                        ApplyDamage(amount / BattleTowerDamageModifier);
                    }
                    else
                    {
                        ApplyDamage(amount);
                    }
                }
            }

            if (!meter.activeSelf) meter.SetActive(true);
        }
    }

    public void SetEnergyBarColorByTeam(EnergyBar energyBar)
    {
        if (isPlayer)
        {
            Color color = new Color(0.4f, 0.3f, 1.0f, 1.0f);
            // Caching the last color avoids setting the material every frame.
            if (lastColor != color)
            {
                lastColor = color;
                energyBar.gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", color);
            }
        }
        else
        {
            Color color = Color.red;
            if (lastColor != color)
            {
                lastColor = color;
                energyBar.gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", color);
            }
        }
    }

    public void SetEnergyBarColorByDamage(EnergyBar energyBar)
    {
        // Thresholds below 0.45 red, below 0.65 orange, else green, compared against the drawn
        // value including the 0.05 floor.
        if (energyBar.percentageToDraw < 0.45f)
        {
            energyBar.gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", Color.red);
        }
        else if (energyBar.percentageToDraw < 0.65f)
        {
            energyBar.gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(1, 0.3f, 0.0f, 1.0f));
        }
        else
        {
            energyBar.gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", Color.green);
        }
    }
}
