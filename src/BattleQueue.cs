/*
 * Tracks one soldier type's reserve for battle: a unit count, a timed one-add-at-a-time cycle, and
 * a 3D button whose count text, icon, training bar and train button it refreshes. Update advances
 * the add timer by CapGameManager.elapsedTime, counting the frame twice after DoTurboAdd. When the
 * timer reaches addDuration it adds Store.storeTrainingGlobalMultiplier units, clamped to
 * MaxAmount. Player training state lives in BattleManager, looked up by queueIndex; this class
 * only draws it and forwards held presses. Queues round-trip as dash-separated text lines closed
 * by ENDLIST, written by SerializeQueues and read by DeserializeQueues, and the methods that
 * change state call CapGameManager.ScheduleSave.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleQueue : MonoBehaviour
{
    /// <summary>
    /// Cap on totalAmount, applied only when a timed add completes; debug key changes and
    /// deserialized values are not clamped.
    /// </summary>
    private const int MaxAmount = 9999;

    /// <summary>
    /// Shared by every queue and loaded lazily on the first CreateBattleQueueButton call.
    /// </summary>
    private static GameObject queueButtonPrefab = null;

    public GameObject prefab;
    /// <summary>
    /// Index into BattleManager's per-soldier state and trainingTimeModifierArray;
    /// DeserializeQueues sets it to the queue's position in the returned array.
    /// </summary>
    public int queueIndex;
    public ObscuredInt totalAmount;
    public ButtonIn3D button;
    /// <summary>
    /// Units currently out on the field; amountRemaining subtracts it, and SerializeQueues can
    /// deduct it from the saved total.
    /// </summary>
    public ObscuredInt amountDeployed = 0;

    public int amountRemaining
    {
        // Example: totalAmount 12 with amountDeployed 5 gives 7, the number UpdateButtonAmount
        // shows.
        get { return totalAmount - amountDeployed; }
    }

    public bool isUnlocked { get; private set; }
    public bool isAdding { get; private set; }
    public bool isTurboAdding { get; private set; }

    public double baseAddDuration { get; private set; }

    public double addDuration
    {
        // Example: the default base of 10 seconds with a modifier of 0.5 gives 5 seconds per add.
        get { return baseAddDuration * BattleManager.playerModifiers.trainingTimeModifierArray[queueIndex]; }
    }

    public double elapsedAddTime { get; private set; }

    public double remainingAddTime
    {
        get { return addDuration - elapsedAddTime; }
    }

    public bool isPlayer { get; private set; }

    public int autoTrainLimit;
    public int autoDeployAmount;

    // Static reference for the turbo bar material.
    // Saves referencing from resources every attempt and speeds things up!
    private static Material turboBarMat;
    /// <summary>
    /// Material the bar had before the turbo material replaced it, put back once turbo training
    /// stops; null until the first swap.
    /// </summary>
    private Material originalBarMat;

    /// <summary>
    /// Defaults every queue to a 10 second add, locked, idle and showing the BarbarianSoldier
    /// prefab; DeserializeQueues overwrites the prefab and saved fields after AddComponent has run
    /// this.
    /// </summary>
    public void Awake()
    {
        baseAddDuration = 10.0;
        isAdding = false;
        isUnlocked = false;

        prefab = Soldier.LoadPrefab("BarbarianSoldier").gameObject;
        isTurboAdding = false;

        // Load the turbo bar material once and store it.
        if (turboBarMat == null)
        {
            turboBarMat = Resources.Load("TurboBar") as Material;
        }
    }

    /// <summary>
    /// Soldier model shown as a badge on the button, created only once the queue is unlocked and a
    /// button exists.
    /// </summary>
    public GameObject icon;

    public void Update()
    {
        // Covers a queue unlocked after its button was built, since CreateBattleQueueButton only
        // makes the icon if already unlocked.
        if (isUnlocked && button && icon == null)
        {
            icon = (GameObject)GameObject.Instantiate(prefab);
            icon.GetComponent<Soldier>().MakeIcon(button.transform, false);
        }

        if (button)
        {
            // Debug: adjust the unit count with the right mouse button.
            if (CapGameManager.instance && CapGameManager.instance.debugKeys && button.IsMouseOver() && Input.GetMouseButtonDown(1))
            {
                if (Input.GetKey(KeyCode.RightShift))
                {
                    // Right Shift with right click adds one; a plain right click removes one, but
                    // only while amountRemaining is above zero.
                    ++totalAmount;
                }
                else if (amountRemaining > 0)
                {
                    --totalAmount;
                }
            }

            // Child 3 is the energy bar and child 4 the train button; UpdateButtonAmount uses
            // child 0 for the count text.
            EnergyBar bar = button.transform.GetChild(3).GetComponent<EnergyBar>();
            ButtonIn3D trainButton = button.transform.GetChild(4).GetComponent<ButtonIn3D>(); // Button to do manual training.


            // If trained/unlocked allow training.
            if (isPlayer && BattleManager.instance.IsSoldierUnlocked(queueIndex))
            {
                trainButton.gameObject.SetActive(true);

                // If training, set fill amount.
                if (BattleManager.instance.IsTrainingSoldier(queueIndex))
                {
                    bar.gameObject.SetActive(true);
                    bar.percentageToDraw = (float)BattleManager.instance.GetSoldierTrainingPercentage(queueIndex);
                    bar.UpdateTextureCoords();
                }
                else // Not training.
                {
                    bar.percentageToDraw = 0;
                    bar.UpdateTextureCoords();
                    bar.gameObject.SetActive(false);
                }


                // Colour the train button based on whether or not the soldier is currently training and whether the player can afford to train the soldier.
                if (BattleManager.instance.CanAffordTrainSoldier(queueIndex) && !BattleManager.instance.IsTrainingSoldier(queueIndex))
                {
                    // Bright tint only when training can start now, meaning it is affordable and
                    // nothing is training; otherwise a dim, mostly transparent grey.
                    trainButton.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.6f, 0.5f, 0.3f, 1f)); // Yellow colour.
                }
                else
                {
                    trainButton.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0.3f, 0.3f, 0.3f, 0.25f));
                }

                // IsHeld is polled every frame, so holding the button starts training and, once
                // BattleManager reports it running, each later held frame requests turbo instead.
                if (trainButton.IsHeld())
                {
                    // Regular train
                    if (!BattleManager.instance.IsTrainingSoldier(queueIndex))
                    {
                        BattleManager.instance.TrainSoldier(queueIndex);
                    }
                    // Turbo train
                    else
                    {
                        BattleManager.instance.TurboTrainSoldier(queueIndex);
                    }
                }
            }
            else
            {
                bar.gameObject.SetActive(false);
                trainButton.gameObject.SetActive(false);
            }

            // Turbo training.
            if (isPlayer && BattleManager.instance.IsTurboTrainingSoldier(queueIndex))
            {
                // Unity names an instanced material with an " (Instance)" suffix, so it is
                // stripped before comparing; the swap runs once per turbo period, not every frame.
                if (bar.GetComponent<Renderer>().material.name.Replace(" (Instance)", string.Empty) != turboBarMat.name)
                {
                    // Saved so the branch below can restore it when turbo ends.
                    originalBarMat = bar.GetComponent<Renderer>().material;
                    bar.GetComponent<Renderer>().material = turboBarMat;
                    bar.UpdateTextureCoords();
                }
            }
            else if (originalBarMat != null && bar.GetComponent<Renderer>().material.name.Replace(" (Instance)", string.Empty) != originalBarMat.name)
            {
                // Runs only while the names differ, so the original is put back once after turbo
                // ends.
                bar.GetComponent<Renderer>().material = originalBarMat;
                bar.UpdateTextureCoords();
            }
        }

        // Add units over time.
        if (isAdding)
        {
            // The timer only runs while isAdding; AddUnit starts it and completion below stops it,
            // so one add is in flight at a time.
            elapsedAddTime += CapGameManager.elapsedTime;

            if (isTurboAdding)
            {
                // A turbo request counts this frame's time twice and then clears, so DoTurboAdd
                // must be called every frame for sustained double speed.
                elapsedAddTime += CapGameManager.elapsedTime;
                isTurboAdding = false;
            }

            // Example: an addDuration of 10 with 0.5 second frames completes on the 20th frame, or
            // the 10th if turbo was requested each frame.
            if (elapsedAddTime >= addDuration)
            {
                // Factor in the store unit training multiplier when adding units.
                totalAmount += Store.storeTrainingGlobalMultiplier;

                // Clamp to the maximum value and save ourselves from precision issues.
                if (totalAmount > MaxAmount)
                {
                    totalAmount = MaxAmount;
                }

                // Time past addDuration is dropped rather than carried into the next add.
                elapsedAddTime = 0;
                isAdding = false;
            }
        }
    }

    public void DoTurboAdd()
    {
        isTurboAdding = true;
    }

    /// <summary>
    /// Builds the button from the shared prefab and points its input at the camera named UICamera;
    /// isPlayer decides whether Update shows training controls.
    /// </summary>
    public void CreateBattleQueueButton(bool isPlayer)
    {
        if (queueButtonPrefab == null)
        {
            queueButtonPrefab = Resources.Load("BattleQueueButton") as GameObject;
        }

        GameObject buttonObject = (GameObject)GameObject.Instantiate(queueButtonPrefab);
        button = buttonObject.GetComponent<ButtonIn3D>();
        button.inputCamera = (GameObject.Find("UICamera")).GetComponent<Camera>();

        if (isUnlocked && icon == null)
        {
            icon = (GameObject)GameObject.Instantiate(prefab);
            icon.GetComponent<Soldier>().MakeIcon(button.transform, false);
        }

        this.isPlayer = isPlayer;
    }

    public void RemoveBattleQueueButton()
    {
        if (button)
        {
            Destroy(button.gameObject);
        }

        // Cleared even when nothing was destroyed, so Update and UpdateButtonAmount skip all
        // button work afterwards.
        button = null;
    }

    public void UpdateButtonAmount()
    {
        if (button)
        {
            // Shows the reserve left, not the total.
            button.transform.GetChild(0).GetComponent<TextMesh>().text = "" + amountRemaining;
        }
    }

    public void ClearAllUnits()
    {
        // Only the count is cleared; amountDeployed and any running add are left as they are.
        totalAmount = 0;
        CapGameManager.ScheduleSave();
    }

    public void AddUnit(bool doDebugInstantAdd = false)
    {
        // A call while an add is running is ignored, so repeated calls neither restart the timer
        // nor queue extra units.
        if (!isAdding)
        {
            elapsedAddTime = 0;

            if (doDebugInstantAdd)
            {
                // Far past any normal addDuration, so the next Update completes the add at once.
                elapsedAddTime = 99999999;
            }

            isAdding = true;
            CapGameManager.ScheduleSave();
        }
    }

    public void RemoveDeployedUnit()
    {
        // Lowers both counts together, so amountRemaining is unchanged when a deployed unit is
        // removed.
        --totalAmount;
        --amountDeployed;
        CapGameManager.ScheduleSave();
    }

    public void Unlock()
    {
        if (!isUnlocked)
        {
            isUnlocked = true;
            CapGameManager.ScheduleSave();
        }
    }

    /// <summary>
    /// Reads from index, creating one GameObject per non-empty line until a line containing
    /// ENDLIST, and leaves index just past it for the caller. Fields split on '-' are prefab name,
    /// unlocked, total, adding and elapsed time, then an optional auto-train limit and auto-deploy
    /// amount.
    /// </summary>
    public static BattleQueue[] DeserializeQueues(string[] lines, ref int index, bool addDeployed = false)
    {
        List<BattleQueue> queues = new List<BattleQueue>();

        while (index < lines.Length)
        {
            if (lines[index].Contains("ENDLIST"))
            {
                ++index;
                return queues.ToArray();
            }

            // Do not deserialize empty lines, which can occur during UI editing.
            if (lines[index] != "\n" && lines[index] != string.Empty)
            {
                string[] components = lines[index].Split(new string[] { "-" }, StringSplitOptions.RemoveEmptyEntries);

                GameObject queueObject = new GameObject("BattleQueue");
                BattleQueue queue = queueObject.AddComponent<BattleQueue>();
                queue.prefab = Soldier.LoadPrefab(components[0]).gameObject;

                // A bad field logs an error and stops parsing that line, but the queue keeps the
                // values already read plus Awake's defaults and is still added.
                try
                {
                    queue.isUnlocked = bool.Parse(components[1]);
                    queue.totalAmount = int.Parse(components[2]);
                    queue.isAdding = bool.Parse(components[3]);
                    queue.elapsedAddTime = double.Parse(components[4]);

                    // Lines with only five fields leave these at zero.
                    if (components.Length >= 6)
                    {
                        queue.autoTrainLimit = int.Parse(components[5]);
                    }

                    if (components.Length >= 7)
                    {
                        queue.autoDeployAmount = int.Parse(components[6]);
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogError("BattleQueue deserialize '" + lines[index] + "'" + "exception: " + e.Message);
                }

                queues.Add(queue);
                // Counts only non-empty lines, so the index matches the position in the returned
                // array.
                queue.queueIndex = queues.IndexOf(queue);
                ++index;
            }
            else
            {
                ++index;
            }
        }

        // Running out of lines still returns what was read, with index equal to lines.Length.
        Debug.LogError("ERROR: DeserializeBattleQueues reached EOF.   Should have found 'ENDLIST' terminator.");
        return queues.ToArray();
    }

    /// <summary>
    /// Writes the title line, then one line per queue in the field order DeserializeQueues reads,
    /// then ENDLIST.
    /// </summary>
    public static string SerializeQueues(BattleQueue[] queues, string title = "ENEMIES", bool deductDeployed = false)
    {
        string output = title + "\n";

        foreach (BattleQueue queue in queues)
        {
            string info = queue.prefab.name;

            // Each empty field is replaced with a default and logged, so every line keeps all
            // seven fields and stays parseable.
            if (info == string.Empty)
            {
                info = "GoblinSoldier";
                Debug.LogError("SerializeQueues: invalid queue.prefab.name!");
            }

            output += info;
            output += "-";
            info = queue.isUnlocked.ToString();

            if (info == string.Empty)
            {
                info = "True";
                Debug.LogError("SerializeQueues: invalid queue.isUnlocked!");
            }

            output += info;
            output += "-";
            int total = queue.totalAmount;

            // Deducting deployed units saves only those still in reserve, so deployed units are
            // not counted twice on reload. A reserve is never below zero.
            if(deductDeployed)
            {
                // Example: a total of 20 with 25 deployed saves 0; 20 with 5 deployed saves 15.
                total = Mathf.Max(0, total - (int)queue.amountDeployed);
            }

            info = total.ToString();

            if (info == string.Empty)
            {
                info = "0";
                Debug.LogError("SerializeQueues: invalid queue.totalAmount!");
            }

            output += info;
            output += "-";
            info = queue.isAdding.ToString();

            if (info == string.Empty)
            {
                info = "False";
                Debug.LogError("SerializeQueues: invalid queue.isAdding!");
            }

            output += info;
            output += "-";
            info = queue.elapsedAddTime.ToString();

            if (info == string.Empty)
            {
                info = "0";
                Debug.LogError("SerializeQueues: invalid queue.elapsedAddTime!");
            }

            output += info;
            output += "-";
            info = queue.autoTrainLimit.ToString();

            if (info == string.Empty)
            {
                info = "0";
                Debug.LogError("SerializeQueues: invalid queue.autoTrainLimit!");
            }

            output += info;
            output += "-";
            info = queue.autoDeployAmount.ToString();

            if (info == string.Empty)
            {
                info = "0";
                Debug.LogError("SerializeQueues: invalid queue.autoDeployAmount!");
            }

            output += info;
            output += "\n";
        }

        // Terminator DeserializeQueues finds with Contains.
        output += "ENDLIST\n";

        return output;
    }
}
